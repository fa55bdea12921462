/*
 * Raises OnSelect with its asset when clicked; with no subscribers, a click does nothing.
 */
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIAssetSelect : MonoBehaviour, IPointerClickHandler
{
	[HideInInspector] public Asset asset;

	public delegate void HandleSelect(Asset asset);
	public event HandleSelect OnSelect;

	public void OnPointerClick(PointerEventData eventData)
	{
		OnSelect?.Invoke(asset);
	}
}
