/*
 * Highlights one color picker sector by enlarging it, drawing it on top and showing its shadow,
 * and DeActivate reverses this.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
  [RequireComponent(typeof(Image), typeof(Shadow))]
  public class ColorSlice : MonoBehaviour
  {
    public Image Image { get; private set; }
    public RectTransform RectTransform { get; private set; }
    public Shadow Shadow { get; private set; }

    public void Initialize()
    {
      RectTransform = transform as RectTransform;
      Image = GetComponent<Image>();
      Shadow = GetComponent<Shadow>();
    }

    public void Activate()
    {
      // Activate fetches the components itself if Initialize never ran, but DeActivate relies on
      // Initialize or Activate having run first.
      if(RectTransform == null)
      {
        RectTransform = transform as RectTransform;
        Image = GetComponent<Image>();
        Shadow = GetComponent<Shadow>();
      }

      RectTransform.localScale = new Vector3(1.2f, 1.1f, 1.1f);
      // Being the last sibling makes the slice draw over its neighbours.
      RectTransform.SetAsLastSibling();
      Shadow.enabled = true;
    }

    public void DeActivate()
    {
      RectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
      Shadow.enabled = false;
    }
  }
}
