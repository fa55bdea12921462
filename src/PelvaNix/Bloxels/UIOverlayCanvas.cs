/*
 * Spawns popup prefabs as children of the singleton overlay canvas, playing a confirm sound first.
 */
using UnityEngine;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{
  public class UIOverlayCanvas : SingletonComponent<UIOverlayCanvas>
  {
    public GameObject Popup(Object prefab)
    {
      SoundManager.PlayOneShot(SoundManager.Instance.confirmB);

      var popup = Instantiate(prefab) as GameObject;
      popup.transform.SetParent(transform);
      popup.transform.localScale = Vector3.one;
      popup.transform.localPosition = Vector3.zero;

      var rt = popup.GetComponent<RectTransform>();
      // Zero anchored position and size delta make a prefab with stretched anchors fill the
      // canvas.
      rt.anchoredPosition = Vector2.zero;
      rt.sizeDelta = Vector2.zero;

      return popup;
    }
  }
}
