/*
 * Builds the classroom selection step for an educator. One ClassroomSelectItem per classroom is
 * instantiated into the content area, or a notice is shown when the educator has none. Selecting
 * an item outlines only that item and enables the Next button. Next, or the Enter key, passes the
 * selected item to the listener. Init builds the items and wires the buttons, and OnDisable
 * removes the wiring.
 */
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
    public class ClassroomSelectPanel : MonoBehaviour
    {
        [SerializeField] private UIInteractable _dismissButton = default;
        [SerializeField] private UIInteractable _backButton = default;

        [SerializeField] private RectTransform _contentRect = default;
        [SerializeField] private GridLayoutGroup _grid = default;
        [SerializeField] private GameObject _classroomSelectItemPrefab = default;

        [SerializeField] private UIInteractable _nextButton = default;
        [SerializeField] private CanvasGroup _buttonGroup = default;

        [SerializeField] private GameObject _noClassesNotification = default;

        private ClassroomSelectItem[] _items;
        private ClassroomSelectItem _currentlySelected;
        private IClassroomSelectListener _controller;

        public void Init(IClassroomSelectListener listener, User educator)
        {
            _controller = listener;
            _noClassesNotification.SetActive(false);
            SetupStudentSelectItems(educator);
            FadeSubmitButton(0.2f, false);
            InitInteractions();
        }

        private void InitInteractions()
        {
            _dismissButton.OnClick += _controller.OnClassroomSelectPanelDismiss;
            _backButton.OnClick += _controller.OnClassroomSelectPanelBack;
            _nextButton.OnClick += HandleNextButtonPressed;
        }

        private void OnDisable()
        {
            _dismissButton.OnClick -= _controller.OnClassroomSelectPanelDismiss;
            _backButton.OnClick -= _controller.OnClassroomSelectPanelBack;
            _nextButton.OnClick -= HandleNextButtonPressed;
        }

        private void Update()
        {
            if (!_buttonGroup.interactable)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                HandleNextButtonPressed();
            }
        }

        private void SetupStudentSelectItems(User educator)
        {
            // With no classrooms the notice is shown and _items is not created, so there are no
            // items to select.
            if (educator.classrooms == null || educator.classrooms.Length == 0)
            {
                _noClassesNotification.SetActive(true);
                return;
            }

            _noClassesNotification.SetActive(false);
            _items = new ClassroomSelectItem[educator.classrooms.Length];

            for (int i = 0; i < educator.classrooms.Length; i++)
            {
                Classroom classroom = educator.classrooms[i];
                GameObject clone = Instantiate(_classroomSelectItemPrefab);
                RectTransform t = clone.transform as RectTransform;
                // After parenting, scale and local position are reset so the clone sits at unit
                // scale at the content rect's origin.
                t.SetParent(_contentRect);
                t.localScale = Vector3.one;
                t.localPosition = Vector3.zero;
                ClassroomSelectItem studentSelectItem = clone.GetComponent<ClassroomSelectItem>();
                // Each item gets the panel's listener, so item clicks go straight to that listener
                // rather than to this panel.
                studentSelectItem.Init(_controller, i, classroom);
                _items[i] = studentSelectItem;
            }

            RectUtilities.AdjustHeight(_grid, educator.classrooms.Length); 
        }

        public void SetClassroomSelection(ClassroomSelectItem item)
        {
            // Every item is deselected first so that only the chosen one keeps its outline.
            for (int i = 0; i < _items.Length; i++)
            {
                _items[i].DeActivate();
            }

            _currentlySelected = item;
            _currentlySelected.Activate();
            FadeSubmitButton(1f, true);
        }

        private void HandleNextButtonPressed()
        {
            // Passes whichever item was selected last. Enter reaches this method only after a
            // selection has enabled the button.
            _controller.OnClassroomSelectNextClicked(_currentlySelected);
        }

        public void FadeSubmitButton(float alpha, bool isReadyForInput)
        {
            _buttonGroup.DOFade(alpha, 0.2f).OnComplete(() => {
                _buttonGroup.blocksRaycasts = isReadyForInput;
                _buttonGroup.interactable = isReadyForInput;
            });
        }
    }
}
