using UnityEngine;

namespace PelvaNix.Utilities.UI
{
    /// <summary>
    /// A UI background of tiles that drift at a constant velocity; a tile that leaves the
    /// container's rect on one side comes back on the other, so the pattern scrolls without end.
    /// </summary>
    public class ScrollingBackground : MonoBehaviour
    {
        [SerializeField] protected RectTransform container;
        [SerializeField] protected RectTransform[] tiles;
        [SerializeField] protected Vector2 velocity = new Vector2(-20f, 0f);

        protected virtual void Update()
        {
            Rect bounds = container.rect;
            foreach (RectTransform tile in tiles)
            {
                Vector2 position = tile.anchoredPosition + velocity * UnityEngine.Time.deltaTime;
                position.x = Wrap(position.x, bounds.xMin, bounds.width);
                position.y = Wrap(position.y, bounds.yMin, bounds.height);
                tile.anchoredPosition = position;
            }
        }

        private static float Wrap(float value, float min, float length)
        {
            return length > 0 ? min + Mathf.Repeat(value - min, length) : value;
        }
    }
}
