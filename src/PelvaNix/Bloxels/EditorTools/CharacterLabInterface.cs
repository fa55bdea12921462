/*
 * Declares two listener contracts for the character lab. The slim one covers stat and effect
 * adjustments plus character selection, and the full one also exposes the lab's containers,
 * panels, buttons, stage and title.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.EditorTools.CharacterTools;

namespace PelvaNix.Bloxels.EditorTools
{
	public interface ICharacterLabSlimListener 
	{
		void OnCharacterSelectButtonClicked();
		/// <summary>
		/// Speed, size and health arrive as floats, while effects, jump power and attack style
		/// arrive as ints.
		/// </summary>
		void OnLabSpeedAdjusted(float val);
		void OnLabSizeAdjusted(float val);
		void OnLabHealthAdjusted(float val);
		void OnLabDeathFX(int val);
		void OnLabJumpPower(int val);
		void OnLabJumpFX(int val);
		void OnLabAttackStyle(int val);
		void OnLabAttackFX(int val);
		void OnQuickSelect(PelvaNix.Bloxels.DataStructures.CharacterConfig configData);
	}

	public interface ICharacterLabListener
	{
		RectTransform PrimaryBodyContainer { get; }
		RectTransform PrimaryFooterContainer { get; }
		RectTransform SecondaryBodyContainer { get; }
		RectTransform SecondaryFooterContainer { get; }

		CharacterLabOptionsPanel CharacterLabOptionsPanel { get; }
		CharacterLabActivateButton CharacterLabActivateButton { get; }
		CharacterEditorActivateButton CharacterEditorActivateButton { get; }
		CharacterLabTestButton CharacterLabTestButton { get; }
		CharacterLabStage CharacterLabStage { get; }
		EditorTitle CharacterLabTitle { get; }

		void ShowCharacterLab(bool shouldShow);
		void OnCharacterLabActivate();
		void OnCharacterEditorActivate();
		void OnCharacterLabTest();
		void OnCharacterLabTitleChange(string title);
		/// <summary>
		/// These nine handlers share their signatures with ICharacterLabSlimListener but are
		/// declared separately, so a class implementing both satisfies both with one method each.
		/// </summary>
		void OnLabSpeedAdjusted(float val);
		void OnLabSizeAdjusted(float val);
		void OnLabHealthAdjusted(float val);
		void OnLabDeathFX(int val);
		void OnLabJumpPower(int val);
		void OnLabJumpFX(int val);
		void OnLabAttackStyle(int val);
		void OnLabAttackFX(int val);
	}
}
