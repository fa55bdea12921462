/*
 * On start, opens a webcam and feeds its live texture to the reflex pattern in the sibling
 * OLDTVFilter3 preset's tube filter.
 */
using UnityEngine;

public class CameraReflexNew : MonoBehaviour {

	OLDTVFilter3 _oldtvfilter;


	void Start () {
		_oldtvfilter = gameObject.GetComponent<OLDTVFilter3>();
		// The first device is the fallback; the first front-facing device overrides it.
		string deviceName = WebCamTexture.devices[0].name;
		foreach (WebCamDevice device in WebCamTexture.devices)
		{
			if (device.isFrontFacing) {
				deviceName = device.name;
				break;
			}
		}
		Debug.Log ("Using " + deviceName + " as webcam");
		var cam = new WebCamTexture(deviceName);
		this._oldtvfilter.preset.tubeFilter.reflexPattern = cam;
		cam.Play();

	}
}
