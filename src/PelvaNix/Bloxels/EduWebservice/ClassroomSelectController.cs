/*
 * Builds a grid of classroom views from a teacher's classrooms and relays a selection in any of
 * them as one OnClassSelect event. Initialize destroys the grid's existing children, instantiates
 * one prefab per classroom and resizes the grid for that count. Enabling and disabling the
 * component attaches and detaches the handler on the views held in the list at that moment.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace PelvaNix.Bloxels.EduWebservice
{
    public class ClassroomSelectController : MonoBehaviour
    {
        public delegate void HandleClassSelect(Classroom classroom);
        public event HandleClassSelect OnClassSelect;

        [HideInInspector]
        public EduLoginController controller;

        [SerializeField]
        private RectTransform _rect;

        [SerializeField]
        private ScrollRect _scroller;

        [SerializeField]
        private GridLayoutGroup _gridLayout;

        [SerializeField]
        private GameObject _viewPrefab;

        private List<UIClassroomView> _views = new List<UIClassroomView>();

        private void OnEnable()
        {
            // Pairs with OnDisable, which removes the same handler from each listed view.
            foreach(var view in _views)
            {
                view.OnClassroomSelect += HandleClassroomSelect;
            }
        }

        private void OnDisable()
        {
            foreach (var view in _views)
            {
                view.OnClassroomSelect -= HandleClassroomSelect;
            }
        }

        private void Clear()
        {
            Transform grid = _gridLayout.transform;
            // Walks from the last child down so each removal leaves the indices still to visit
            // unchanged.
            for (int i = grid.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(grid.GetChild(i).gameObject);
            }
            _views.Clear();
        }

        public void Initialize(User teacher)
        {
            Clear();
            var classrooms = teacher.classrooms;
            var len = classrooms.Length;
            
            for (int i = 0; i < classrooms.Length; i++)
            {
                _views.Add(CreateView(classrooms[i]));
            }
            // Sizes the grid for len cells; with zero classrooms the grid is emptied and sized for
            // none.
            PelvaNix.Utilities.RectUtilities.AdjustHeight(_gridLayout, len);
        }

        private UIClassroomView CreateView(Classroom classroom)
        {
            var go = GameObject.Instantiate(_viewPrefab, _gridLayout.transform);
            // Forces unit scale whatever scale the prefab stores.
            go.transform.localScale = Vector3.one;
            var view = go.GetComponent<UIClassroomView>();
            view.Initialize(classroom);
            return view;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void HandleClassroomSelect(Classroom classroom)
        {
            // With no listener attached the selection is dropped.
            if (OnClassSelect != null)
            {
                OnClassSelect(classroom);
            }
        }
    }
}
