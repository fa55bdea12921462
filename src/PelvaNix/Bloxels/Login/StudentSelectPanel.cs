/*
 * Builds one StudentSelectItem card per classroom student inside a grid and lets the user pick one
 * before moving on. Init fills the grid or shows a no-students notice, dims the next button, and
 * wires the dismiss, back and next buttons. Picking a card outlines only that card and fades the
 * next button in; the next button or the Enter key then hands the chosen card to the listener.
 */
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
    public class StudentSelectPanel : MonoBehaviour
    {
        [SerializeField]
        private UIInteractable _dismissButton = default;

        [SerializeField]
        private UIInteractable _backButton = default;

        [SerializeField]
        private RectTransform _contentRect = default;

        [SerializeField]
        private GridLayoutGroup _grid = default;

        [SerializeField]
        private GameObject _studentSelectPrefab = default;

        [SerializeField]
        private UIInteractable _nextButton = default;

        [SerializeField]
        private CanvasGroup _buttonGroup = default;

        [SerializeField]
        private GameObject _noStudentsNotification = default;

        private StudentSelectItem[] _items;

        private StudentSelectItem _currentlySelected;
        private IStudentSelectListener _controller;

        public void Init(IStudentSelectListener listener, Classroom classroom)
        {
            _controller = listener;
            _noStudentsNotification.SetActive(false);

            SetupStudentSelectItems(classroom);
            FadeSubmitButton(0.2f, false);

            InitInteractions();
        }

        private void InitInteractions()
        {
            _dismissButton.OnClick += _controller.OnStudentSelectPanelDismiss;
            _backButton.OnClick += _controller.OnStudentSelectPanelBack;
            _nextButton.OnClick += HandleNextButtonPressed;
        }

        private void OnDisable()
        {
            _dismissButton.OnClick -= _controller.OnStudentSelectPanelDismiss;
            _backButton.OnClick -= _controller.OnStudentSelectPanelBack;
            _nextButton.OnClick -= HandleNextButtonPressed;
        }

        private void Update()
        {
            // Enter counts only while the button group is interactable, which FadeSubmitButton
            // turns on only at the end of its fade after a selection.
            if (!_buttonGroup.interactable) return;

            var enterKeyPressed = (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return));
            if (enterKeyPressed) HandleNextButtonPressed();
        }

        private void SetupStudentSelectItems(Classroom classroom)
        {
            // A null or empty student list shows the notice and creates no cards or item array.
            if (classroom.students == null || classroom.students.Length == 0)
            {
                _noStudentsNotification.SetActive(true);
                return;
            }

            _noStudentsNotification.SetActive(false);
            _items = new StudentSelectItem[classroom.students.Length];

            for (int i = 0; i < classroom.students.Length; i++)
            {
                var student = classroom.students[i];
                var card = Instantiate(_studentSelectPrefab);
                var studentRect = card.transform as RectTransform;
                // SetParent keeps the world transform by default, so scale and local position are
                // reset for the new parent; the grid layout then places the card.
                studentRect.SetParent(_contentRect);
                studentRect.localScale = Vector3.one;
                studentRect.localPosition = Vector3.zero;

                var selectItem = card.GetComponent<StudentSelectItem>();
                // Each card gets the same listener and its index in the student array.
                selectItem.Init(_controller, i, student);

                _items[i] = selectItem;
            }

            // Called once after all cards exist, with the student count.
            _grid.AdjustHeight(classroom.students.Length);
        }

        public void SetStudentSelection(StudentSelectItem item)
        {
            // All cards are cleared first, so exactly one outline shows after a selection.
            for (int i = 0; i < _items.Length; i++) _items[i].DeActivate();

            _currentlySelected = item;
            _currentlySelected.Activate();
            FadeSubmitButton(1f, true);
        }

        private void HandleNextButtonPressed()
        {
            _controller.OnStudentSelectNextClicked(_currentlySelected);
        }

        public void FadeSubmitButton(float alpha, bool isReadyForInput)
        {
            _buttonGroup.DOFade(alpha, 0.2f)
            .OnComplete(() =>
            {
                _buttonGroup.blocksRaycasts = isReadyForInput;
                _buttonGroup.interactable = isReadyForInput;
            });
        }
    }
}
