/*
 * Places four arrow transforms at the midpoints of the edges of a width by height box centered on
 * this object, for example width 4 and height 2 put up at (0, 1), right at (2, 0), down at (0, -1)
 * and left at (-2, 0).
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class PositionMoverDeadZone : MonoBehaviour
    {
        [SerializeField] Transform _upArrow = default;
        [SerializeField] Transform _rightArrow = default;
        [SerializeField] Transform _downArrow = default;
        [SerializeField] Transform _leftArrow = default;

        public void Initialize(float width, float height)
        {
            float halfWidth = width * 0.5f;
            float halfHeight = height * 0.5f;

            _upArrow.localPosition = new Vector3(0, halfHeight);
            _rightArrow.localPosition = new Vector3(halfWidth, 0);
            _downArrow.localPosition = new Vector3(0, -halfHeight);
            _leftArrow.localPosition = new Vector3(-halfWidth, 0);
        }
    }
}
