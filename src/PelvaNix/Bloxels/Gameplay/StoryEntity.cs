/*
 * Story block that acts either as a text trigger or as an end flag, depending on the choice value
 * in its block config. Initialize, called from StoryBlockEntityData with the block's config,
 * checks its inputs and enables only the matching spawner. SetInteractable and ForceInteraction
 * read the choice again from the stored block data and affect only the spawner it selects.
 */
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Platformer2D;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class StoryEntity : StaticEntity, IBlockEntity
    {
        [SerializeField] private StoryBlockEntityData _data;
        [SerializeField] private EndFlagSpawner _endFlagSpawner;
        [SerializeField] private StoryTextSpawner _textSpawner;

        public BlockEntityData Data => _data;

        public void Initialize(ConfigData configData)
        {
            // Each missing piece is reported and ends setup, leaving both spawners' enabled states
            // as they were.
            if (configData == null) {
                ExceptionHandler.Instance.PreemptiveReport("StoryEntity was given null config data");
                return;
            }

            if (_endFlagSpawner == null) {
                ExceptionHandler.Instance.PreemptiveReport("StoryEntity has null end flag spawner");
                return;
            }

            if (_textSpawner == null) {
                ExceptionHandler.Instance.PreemptiveReport("StoryEntity has null text spawner");
                return;
            }

            // Choice values other than Text and EndFlag change neither spawner.
            switch ((StoryText.Choice)configData.choice) {
                case StoryText.Choice.Text:
                    _endFlagSpawner.enabled = false;
                    _textSpawner.enabled = true;
                    break;
                case StoryText.Choice.EndFlag:
                    _endFlagSpawner.enabled = true;
                    _textSpawner.enabled = false;
                    break;
            }
        }

        public void InitializeEntity(GameplayController controller)
        {

        }


        public void UninitializeEntity()
        {
            
        }

        public void SetInteractable(bool interactable)
        {
            // Toggles only the spawner the choice selects; the other keeps the state Initialize
            // gave it.
            switch ((StoryText.Choice)_data.block.configData.choice) {
                case StoryText.Choice.Text:
                    _textSpawner.enabled = interactable;
                    break;
                case StoryText.Choice.EndFlag:
                    _endFlagSpawner.enabled = interactable;
                    break;
            }
        }

        public void ForceInteraction(Collider2D other)
        {
            switch ((StoryText.Choice)_data.block.configData.choice) {
                case StoryText.Choice.Text:
                    // Passes the collider straight to the selected spawner's trigger handler,
                    // without a real contact.
                    _textSpawner.StoryTextSpawner_HandleTriggerEnter(other);
                    break;
                case StoryText.Choice.EndFlag:
                    _endFlagSpawner.EndFlagSpawner_HandleTriggerEnter(other);
                    break;
            }
        }
    }
}
