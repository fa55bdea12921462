/*
 * Builds and toggles a set of game-color tools that sit on the color register bays of a
 * ColorToolsController. BuildForEditor, run in the editor, puts an icon image and a GameColorTool
 * on each bay and leaves everything disabled. At run time Awake gathers those tools, and enabling
 * or disabling this component flips the controller's picker and switches every tool on or off.
 * Tools report themselves through SetActiveTool when their bay activates, and SetSpriteForTool
 * changes a tool's icon by block color.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools {
    [RequireComponent(typeof(ColorToolsController))]
    public class GameColorTools : MonoBehaviour {
        [SerializeField]
        GameToolConfigOptions _configOptions;

        [SerializeField]
        Vector2 _iconSize;

        [SerializeField]
        [HideInInspector]
        GameColorTool[] _gameColorTools;

        public GameColorTool activeTool {
            get; private set;
        }

        private ColorToolsController _baseController;

        // Editor Only
        public void BuildForEditor() {

            this.gameObject.SetActive(true);

            _baseController = GetComponent<ColorToolsController>();
            ColorRegisterBay[] colorBays = _baseController.register.GetComponentsInChildren<ColorRegisterBay>();
            _gameColorTools = new GameColorTool[colorBays.Length];

            for (int i = 0; i < colorBays.Length; i++) {
                ColorRegisterBay bay = colorBays[i];

                // remove existing game tool if it exists
                string toolIconPath = "Tool Image";
                // Running the build again first removes the icon child and tool added last time,
                // so bays do not collect duplicates.
                if (bay.transform.Find(toolIconPath) != null) {
                    DestroyImmediate(bay.GetComponent<GameColorTool>());
                    DestroyImmediate(bay.transform.Find(toolIconPath).gameObject);
                }

                GameObject iconGO = new GameObject("Tool Image");
                iconGO.transform.SetParent(bay.transform);

                RectTransform imgRect = iconGO.AddComponent<RectTransform>();
                // Created at zero scale so the icon stays hidden until its tool is enabled and
                // GameColorTool.OnEnable sets the scale to one.
                imgRect.localScale = Vector3.zero;
                imgRect.localPosition = Vector3.zero;

                Image iconImage = iconGO.AddComponent<Image>();
                iconImage.SetNativeSize();
                imgRect.anchoredPosition = new Vector2(0, 0);
                imgRect.sizeDelta = _iconSize;

                GameColorTool colorTool = bay.gameObject.AddComponent<GameColorTool>();
                // Bay i takes its icon from lookup key i + 1, so the pairing rests on bay order,
                // not on the bay's blockColorId. SetSpriteForTool undoes the same offset.
                colorTool.Init(this, iconImage, _configOptions.spriteLookup[i + 1][0], _configOptions.iconColorLookup[i + 1]);
                colorTool.enabled = false;
                _gameColorTools[i] = colorTool;
            }

            // Turn it off
            this.enabled = false;
            this.gameObject.SetActive(false);

            Debug.Log("<color=cyan>Built tools and turned off scripts and objects as needed</color>");
        }

        private void Awake() {
            _baseController = GetComponent<ColorToolsController>();
            // includeInactive also finds tools on inactive child objects, since the build leaves
            // things switched off.
            _gameColorTools = GetComponentsInChildren<GameColorTool>(true);
        }

        private void OnEnable() {
            // TogglePicker flips state, so each enable must be matched by a disable to keep the
            // picker in step.
            _baseController.TogglePicker();

            for (int i = 0; i < _gameColorTools.Length; i++) {
                _gameColorTools[i].enabled = true;
            }
        }

        private void OnDisable() {
            _baseController.TogglePicker();

            for (int i = 0; i < _gameColorTools.Length; i++) {
                _gameColorTools[i].enabled = false;
            }
        }

        public void SetActiveTool(GameColorTool tool) {
            activeTool = tool;
        }

        public void SetSpriteForTool(byte blockColor, Sprite sprite) {
            // Block colors start at 1, so block color 3 reaches _gameColorTools[2], the tool built
            // from lookup key 3. The block color must be at least 1 and no more than the tool
            // count.
            _gameColorTools[blockColor - 1].SetIcon(sprite);
        }
    }
}
