/*
 * Builds one color tool per inspector config entry, keys each by the block color it reports, and
 * moves a selection indicator onto whichever tool is picked. Initialize stores the listener and
 * creates the tools only once. The last config entry becomes the eraser, and selecting the eraser
 * hides the indicator.
 */
using System.Collections.Generic;
using SubjectNerd.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.Editor2
{
   public sealed class HotBarColorTools : MonoBehaviour
   {
      // Controller
      private IGameBlockColorToolsListener _controller;

      // Inspector
      [SerializeField] private RectTransform _selectionIndicator;
      [SerializeField] private Transform _toolContainer;
      [SerializeField] private GameObject _toolPrefab;
      [SerializeField, Reorderable] private GameBlockColorTool.Config[] _toolConfigData;

      // State
      private bool _toolsInitialized;

      // Runtime
      public Dictionary<BlockColor, GameBlockColorTool> Colors { get; private set; }

      // Init
      public void Initialize(IGameBlockColorToolsListener controller)
      {
         _controller = controller;
         InitializeTools();
      }

      private void InitializeTools()
      {
         if (_toolsInitialized) return;
         _toolsInitialized = true;

         Colors = new Dictionary<BlockColor, GameBlockColorTool>();

         for (int i = 0; i < _toolConfigData.Length; i++)
         {
            var config = _toolConfigData[i];
            var colorTool = Instantiate(_toolPrefab, _toolContainer).GetComponent<GameBlockColorTool>();
            colorTool.Initialize(_controller, config, 0);
            // Add throws if two configs yield the same BlockColor, so each entry must map to a
            // distinct color.
            Colors.Add(colorTool.BlockColor, colorTool);

            // The final entry becomes the eraser whatever its color; with a single config, that
            // one tool is the eraser.
            if (i == _toolConfigData.Length - 1)
               colorTool.SetAsEraser();
         }
      }

      // User Actions
      public void HandleSelection(GameBlockColorTool tool)
      {
         // The indicator moves even for the eraser but is shown only for other tools. A
         // non-RectTransform here makes the cast null and throws.
         _selectionIndicator.anchoredPosition = (tool.transform as RectTransform).anchoredPosition;
         _selectionIndicator.gameObject.SetActive(!tool.IsEraser);

         tool.HandleSelected();
      }

      public void Show() { gameObject.SetActive(true); }

      public void Hide() { gameObject.SetActive(false); }
   }
}
