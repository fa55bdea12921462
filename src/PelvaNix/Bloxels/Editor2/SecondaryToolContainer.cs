/*
 * Groups the hold, click-to-select and single-use secondary tools set up in the inspector and
 * wires every one of them to one controller. It can also select a tool by type, going through the
 * same click path a real pointer click would take.
 */
using UnityEngine;
using DG.Tweening;

using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class SecondaryToolContainer : MonoBehaviour
    {
        [SerializeField] SecondaryToolActiveHold[] _holdTools = default;
        [SerializeField] SecondaryToolClickToSelect[] _clickToSelectTools = default;
        [SerializeField] SecondaryToolClickSingleUse[] _clickSingleUseTools = default;

        /// <summary>
        /// One listener serves all three kinds, so ISecondaryToolsListener has to be usable as each
        /// of the three listener interfaces.
        /// </summary>
        public void Initialize(ISecondaryToolsListener controller)
        {
            foreach(var tool in _holdTools)
                tool.Initialize(controller);
            
            foreach(var tool in _clickToSelectTools)
                tool.Initialize(controller);

            foreach(var tool in _clickSingleUseTools)
                tool.Initialize(controller);
        }

        /// <summary>
        /// Only the first tool whose Type matches is clicked; when none matches nothing happens.
        /// </summary>
        public void Select(SecondaryTool.SelectType type)
        {
            foreach(var tool in _clickToSelectTools)
            {
                if(tool.Type == type)
                {
                    // Null is passed because the click handler does not read the event data.
                    tool.OnPointerClick(null);

                    return;
                }
            }
        }
    }
}
