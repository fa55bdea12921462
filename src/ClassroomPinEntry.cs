/*
 * Moves keyboard focus across a row of single-character PIN fields. Typing in a slot advances to
 * the next slot, clearing or deleting steps back, and the arrow handlers step left or right. Every
 * lookup subtracts one from a slot's sibling index to get its pinSlots position, so each slot's
 * sibling index must be one more than its list position.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class ClassroomPinEntry : MonoBehaviour
{
	// Instance
	public List<TMP_InputField> pinSlots;
	[HideInInspector]
	public TMP_InputField activePinSlot;
	public TMP_InputField pinEntryField;

	private void CopyFromClipboard(string clipboard)
	{
		var characters = clipboard.ToCharArray();
		// Character i goes into slot i, so the string must be no longer than pinSlots.
		for (var i = 0; i < characters.Length; i++)
		{
			pinSlots[i].text = characters[i].ToString();
		}
	}

	public void HandleSlotValueChanged(TMP_InputField pinSlot)
	{
		// Example: sibling index 3 is list slot 2. If it is cleared, pinSlots[1] gets focus; if it
		// is filled, pinSlots[3] does.
		var slotIndex = pinSlot.transform.GetSiblingIndex();

		//If it just got cleared, make the previous active.
		if (string.IsNullOrEmpty(pinSlot.text))
		{
			if (slotIndex > 1)
				ActivatePinSlot(pinSlots[slotIndex - 2]);
		}
		else
		{
			//We must be at the end.
			if (slotIndex == pinSlots.Count)
			{
				pinSlot.DeactivateInputField();
				activePinSlot = pinSlot;
				return;
			}

			ActivatePinSlot(pinSlots[slotIndex]);
		}
	}

	public void ActivatePinSlot(TMP_InputField pinSlot)
	{
		pinSlot.ActivateInputField();
		activePinSlot = pinSlot;
	}

	public void HandleDelete()
	{
		var slotIndex = activePinSlot.transform.GetSiblingIndex();
		// A filled last slot keeps focus on delete instead of stepping back.
		if (slotIndex == pinSlots.Count)
		{
			if (!string.IsNullOrEmpty(pinSlots[pinSlots.Count - 1].text))
			{
				ActivatePinSlot(pinSlots[pinSlots.Count - 1]);
				return;
			}
		}

		if (string.IsNullOrEmpty(activePinSlot.text) && slotIndex > 1)
		{
			ActivatePinSlot(pinSlots[slotIndex - 2]);
		}		
	}

	private void HandleLeftArrowPressed()
	{
		var slotIndex = activePinSlot.transform.GetSiblingIndex();
		if (slotIndex > 1)
			ActivatePinSlot(pinSlots[slotIndex - 2]);
	}

	private void HandleRightArrowPressed()
	{
		var slotIndex = activePinSlot.transform.GetSiblingIndex();
		if (slotIndex < pinSlots.Count)
			ActivatePinSlot(pinSlots[slotIndex]);
	}
}
