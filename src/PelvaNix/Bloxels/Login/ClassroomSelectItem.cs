/*
 * One clickable classroom entry. It shows the class name and student count, reports clicks to its
 * listener, and marks selection with its outline.
 */
using PelvaNix.Bloxels.EduWebservice;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
    public class ClassroomSelectItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _classnameLabel = default;
        [SerializeField] private TextMeshProUGUI _studentCountLabel = default;
        [SerializeField] private UIInteractable _interactable = default;
        [SerializeField] private Image _outline = default;
        [SerializeField] private Image _fill = default;

        private int _siblingIndex;
        private IClassroomSelectListener _controller;
        public Classroom Classroom { get; private set; }

        public void Init(IClassroomSelectListener listener, int index, Classroom classroom)
        {
            _controller = listener;
            _siblingIndex = index;
            Classroom = classroom;
            // Exactly one student reads "1 Student"; zero or several use the plural, as in "0
            // Students" or "3 Students".
            var suffix = Classroom.students.Length != 1 ? "Students" : "Student";

            _classnameLabel.SetText(Classroom.classname, true);
            _studentCountLabel.SetText(Classroom.students.Length.ToString() + " " + suffix, true);
            // The click handler added here is removed in OnDisable, and each item starts
            // deselected.
            _interactable.OnClick += HandleClick;
            DeActivate();
        }

        private void OnDisable()
        {
            _interactable.OnClick -= HandleClick;
        }

        private void HandleClick()
        {
            // The item passes itself so the listener knows which classroom was clicked.
            _controller.OnClassroomSelected(this);
        }

        public void Activate()
        {
            _outline.enabled = true;
        }

        public void DeActivate()
        {
            _outline.enabled = false;
        }
    }
}
