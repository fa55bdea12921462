/*
 * Declares an editor that raises an asset-changed event, can switch on its decoration tool and
 * accepts a decoration as quick art.
 */
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.Library;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities.Drawing;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IEditor
    {
        event HandleAssetChanged OnAssetChanged;
        void ActivateDecorationTool();
        void AddQuickArt(Decoration decoration);
    }
}
