/*
 * Coordinates the color register, the column color picker and the editor state. Selecting a
 * register bay runs a ChangeColorRegisterCommand whose callback, SetRegisterBay, sets the tool
 * color from the bay, switches to block color mode outside background mode, moves both indicators
 * and, unless game color tools are on, aligns the picker palette with the bay's color. Picking in
 * the column recolors the current bay, and releasing the pointer registers a PaletteChangeCommand
 * with the editor state. Asset, eraser and move tools deactivate the register while remembering
 * the last bay, and the nested Initializer reacts to content loads.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.DataStructures;
using static PelvaNix.Bloxels.EditorTools.ColorRegister;

namespace PelvaNix.Bloxels.EditorTools
{
    public class ColorToolsController : MonoBehaviour
    {
        public delegate void HandleColorToolVisibility(bool isVisible);
        public event HandleColorToolVisibility OnColorToolVisibility;

        [SerializeField] private RectTransform _pickerRect;
        [SerializeField] private RectTransform _registerRect;
        [SerializeField] private RectTransform _registerIndicatorRect;
        [SerializeField] private ColumnColorPicker _columnPicker;
        [SerializeField] private ColumnPaletteController _paletteController;
        /// <summary>
        /// Vertical distance between neighbouring bays, used by MoveRegisterIndicator to place the
        /// indicator.
        /// </summary>
        [SerializeField] private float _indicatorStep = 60f;

        /// <summary>
        /// Picker position captured on pointer down, used as the before value of the undoable
        /// palette change.
        /// </summary>
        private byte _cachedPaletteIndex;
        /// <summary>
        /// Filled when the register is deactivated, so SetLastUsedRegisterBay and
        /// AdjustPaletteColor have a bay while _currentRegisterBay is null.
        /// </summary>
        private ColorRegisterBay _lastUsedRegisterBay;
        private ColorRegisterBay _currentRegisterBay;
        private EditorState _editorState;
        private Switch _pickerVisibility;
        private Initializer _editorInitializer;

        public ColorRegister register;
        public GameColorTools gameColorTools;
        public GameConfigToolController gameConfigTools;

        private void Awake()
        {
            // Created here because OnEnable uses it and may run again after each disable.
            _editorInitializer = new Initializer(this);
            gameColorTools.enabled = false;
            gameConfigTools.enabled = false;
            _pickerVisibility = Switch.ON;
            _pickerRect.gameObject.SetActive(true);
            _editorState = EditorState.Instance;
        }

        private void OnEnable()
        {
            // Starts from whichever bay the register has active.
            _currentRegisterBay = register.activeBay;
            // The current state is applied before subscribing, so later loads come only through
            // the Initializer's events.
            _editorInitializer.InitFromEditorState(EditorState.Instance);
            _editorInitializer.Subscribe();

            register.OnRegisterSelected += HandleRegisterBay;

            _columnPicker.OnColorSelected += HandleColumnColorChange;
            _columnPicker.OnPointerDown += HandleColumnPointerDown;
            _columnPicker.OnPointerUp += HandleColumnPointerUp;

            _editorState.OnToolModeChanged += HandleToolSelect;
        }

        private void OnDisable()
        {
            _editorInitializer.Unsubscribe();

            register.OnRegisterSelected -= HandleRegisterBay;

            _columnPicker.OnColorSelected -= HandleColumnColorChange;
            _columnPicker.OnPointerDown -= HandleColumnPointerDown;
            _columnPicker.OnPointerUp -= HandleColumnPointerUp;

            _editorState.OnToolModeChanged -= HandleToolSelect;
        }

        public void TogglePicker()
        {
            if (_pickerVisibility == Switch.ON)
            {
                HidePicker();
            }
            else
            {
                ShowPicker();
            }
        }

        private void ShowPicker()
        {
            _pickerVisibility = Switch.ON;
            _registerIndicatorRect.localScale = Vector3.one;
            _pickerRect.gameObject.SetActive(true);
        }

        private void HidePicker()
        {
            _pickerVisibility = Switch.OFF;
            _registerIndicatorRect.localScale = Vector3.zero;
            _pickerRect.gameObject.SetActive(false);
        }

        /// <summary>
        /// The tool color is always set; in background mode the method returns before the tool mode
        /// is changed.
        /// </summary>
        private void SetColorRegAndMode(byte color)
        {
            MoveRegisterIndicator();
            _editorState.SetToolColor(color);

            if (_editorState.CurrentMode == EditorState.Mode.Background)
            {
                return;
            }

            _editorState.SetToolMode(EditorState.ToolMode.BlockColor);
        }

        public void ShowIndicator()
        {
            _registerIndicatorRect.localScale = Vector3.one;
        }

        public void HideIndicator()
        {
            _registerIndicatorRect.localScale = Vector3.zero;
        }

        public void DeActivateRegister()
        {
            gameConfigTools.HideFlyout();
            HideIndicator();
            register.DeActivate();
            // A second call while nothing is current keeps the bay already remembered instead of
            // storing null.
            if (_currentRegisterBay != null)
            {
                _lastUsedRegisterBay = _currentRegisterBay;
            }
            _currentRegisterBay = null;
        }

        public byte SetLastUsedRegisterBay()
        {
            // With no remembered bay the current one is used; if both are null, SetRegisterBay
            // gets null and dereferences it.
            if (_lastUsedRegisterBay == null)
            {
                _lastUsedRegisterBay = _currentRegisterBay;
            }

            SetRegisterBay(_lastUsedRegisterBay);
            // The result is the bay's block color id, so bay 3 gives 4.
            return _lastUsedRegisterBay.blockColorId;
        }

        public void SetRegisterBay(ColorRegisterBay bay)
        {
            _currentRegisterBay = bay;
            // SetColorRegAndMode also moves the indicator, so MoveRegisterIndicator runs twice on
            // this path.
            SetColorRegAndMode((byte)(_currentRegisterBay.bayId + Constants.INT_ONE));
            MoveRegisterIndicator();

            // While game color tools are enabled the picker palette is left as it is.
            if (gameColorTools.enabled)
            {
                return;
            }

            AdjustPickerPalette();
        }

        private void HandleToolSelect(EditorState.ToolMode mode)
        {
            switch (mode)
            {
                case EditorState.ToolMode.Asset:
                case EditorState.ToolMode.Eraser:
                case EditorState.ToolMode.Move:
                    // Any other tool mode leaves the register and current bay untouched.
                    DeActivateRegister();
                    break;

                default:
                    break;
            }
        }

        private void HandleRegisterBay(ColorRegisterBay bay)
        {
            // Unlike HandleColumnPointerUp, this command is executed but not passed to
            // RegisterCommand.
            ICommand command = new ChangeColorRegisterCommand(SetRegisterBay, _currentRegisterBay, bay);
            command.Execute();
        }

        private void HandleColumnPointerDown(byte cachedIndex)
        {
            // ColumnColorPicker raises this with its PositionIndex, so the value is a picker
            // position taken before any drag.
            _cachedPaletteIndex = cachedIndex;
        }

        private void HandleColumnPointerUp(byte trueIndex)
        {
            // Both values are picker positions, the one cached at pointer down and the one at
            // release; executing calls SelectColor with the release position before the command is
            // registered.
            ICommand command = new PaletteChangeCommand(_columnPicker.SelectColor, _cachedPaletteIndex, trueIndex);
            command.Execute();
            _editorState.RegisterCommand(command);
        }

        private void HandleColumnColorChange(IColorPicker picker)
        {
            AdjustPaletteColor(picker.PaletteIndex);
        }

        private void AdjustPaletteColor(byte trueIndex)
        {
            // With game color tools enabled, column picks never reach the register bays.
            if (gameColorTools.enabled)
            {
                return;
            }

            // After DeActivateRegister the last-used bay takes over again, so picking a color
            // reactivates it.
            _currentRegisterBay = _currentRegisterBay ?? _lastUsedRegisterBay;
            // SetColor raises OnColorChange, and the register writes it into the current palette
            // only if this bay is also the register's active bay.
            _currentRegisterBay.SetColor(trueIndex);
            SetColorRegAndMode((byte)(_currentRegisterBay.bayId + Constants.INT_ONE));
            _editorState.SetPaletteChoiceForCurrentBlockTool(trueIndex);
        }

        private void TryTogglePicker(ColorRegisterBay bay)
        {
            // Clicking the current bay toggles the picker; any other bay only becomes current
            // without moving indicators.
            if (bay == _currentRegisterBay)
            {
                TogglePicker();
            }
            else
            {
                _currentRegisterBay = bay;
            }
        }

        private void MoveRegisterIndicator()
        {
            if (!gameColorTools.enabled)
            {
                ShowIndicator();
            }

            // Each bay id adds one _indicatorStep plus an 8-unit offset, scaled by
            // Constants.NEG_ONE; bay 2 with the default step of 60 gives 128 before that scale.
            float newPos = ((_indicatorStep * _currentRegisterBay.bayId) + 8f) * Constants.NEG_ONE;
            _registerIndicatorRect.anchoredPosition = new Vector2(_registerIndicatorRect.anchoredPosition.x, newPos);
            register.MoveIndicator(_currentRegisterBay);
        }

        private void AdjustPickerPalette()
        {
            _paletteController.SetPaletteFromColor(_currentRegisterBay.paletteIndex);
        }

        public int GetOffsetColorIndexFromBay(int blockColor)
        {
            // The block color minus Constants.INT_ONE selects the bay, and that bay's master
            // palette index is returned.
            return register.colorRegisterBays[blockColor - Constants.INT_ONE].paletteIndex;
        }

        public BlockColor GetCurrentBayIdAsBlockColor()
        {
            return (BlockColor)(byte)(_currentRegisterBay.bayId + Constants.INT_ONE);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            // Listeners are told after the object's active state has changed.
            OnColorToolVisibility?.Invoke(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            OnColorToolVisibility?.Invoke(false);
        }

        /// <summary>
        /// Reacts to editor content loads: backgrounds and games refill the bays from a palette,
        /// decorations and characters only reapply the active bay, and every case enables the game
        /// color and config tools only in game mode.
        /// </summary>
        private sealed class Initializer : EditorStateInitializer<ColorToolsController>
        {
            public Initializer(ColorToolsController container)
                : base(container)
            {
            }

            public override void Subscribe()
            {
                editorState.OnBackgroundLoaded += InitForBackground;
                editorState.OnDecorationLoaded += InitForDecoration;
                editorState.OnCharacterLoaded += InitForCharacter;
                editorState.OnGameLoaded += InitForGame;
            }

            public override void Unsubscribe()
            {
                editorState.OnBackgroundLoaded -= InitForBackground;
                editorState.OnDecorationLoaded -= InitForDecoration;
                editorState.OnCharacterLoaded -= InitForCharacter;
                editorState.OnGameLoaded -= InitForGame;
            }

            public override void InitForBackground(Background background)
            {
                byte[] palette = background.PaletteLookup;
                container.register.PopulateBays(palette);
                // Reselecting the same bay reruns the indicator, activation and
                // OnRegisterSelected, which, once subscribed, reaches SetRegisterBay and reapplies
                // the tool color.
                container.register.SetActiveBay(container.register.activeBay);

                container.gameColorTools.enabled = editorState.CurrentMode == EditorState.Mode.Game;
                container.gameConfigTools.enabled = editorState.CurrentMode == EditorState.Mode.Game;
            }

            public override void InitForDecoration(Decoration decoration)
            {
                container.register.SetActiveBay(container.register.activeBay);
                container.gameColorTools.enabled = editorState.CurrentMode == EditorState.Mode.Game;
                container.gameConfigTools.enabled = editorState.CurrentMode == EditorState.Mode.Game;
            }

            public override void InitForCharacter(Character character)
            {
                container.register.SetActiveBay(container.register.activeBay);
                container.gameColorTools.enabled = editorState.CurrentMode == EditorState.Mode.Game;
                container.gameConfigTools.enabled = editorState.CurrentMode == EditorState.Mode.Game;
            }

            public override void InitForGame(Game game)
            {
                // Games use the default frame palette and always start on the first bay.
                byte[] palette = Frame.DefaultPaletteLookup;
                container.register.PopulateBays(palette);
                container.register.SetActiveBay(0);

                container.gameColorTools.enabled = editorState.CurrentMode == EditorState.Mode.Game;
                container.gameConfigTools.enabled = editorState.CurrentMode == EditorState.Mode.Game;
            }
        }
    }
}
