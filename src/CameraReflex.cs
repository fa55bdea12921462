/*
 * On start, opens a webcam and streams its live texture into the sibling OLDTVTube component's
 * reflex slot.
 */
using UnityEngine;

public class CameraReflex : MonoBehaviour
{
	OLDTVTube _oldtvtube;

	void Start ()
	{
		_oldtvtube = gameObject.GetComponent<OLDTVTube> ();
		// Defaults to the first listed device; the loop replaces it with the first front-facing
		// one found.
		string deviceName = WebCamTexture.devices [0].name;
		foreach (WebCamDevice device in WebCamTexture.devices) {
			if (device.isFrontFacing) {
				deviceName = device.name;
				break;
			}
		}
		Debug.Log ("Using " + deviceName + " as webcam");
		var cam = new WebCamTexture (deviceName);
		this._oldtvtube.reflex = cam;
		cam.Play ();
	}
}
