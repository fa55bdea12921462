/*
 * Shows a block's asset through UIDecoration on a grid, placing itself at its integer local
 * coordinate times its own size. It keeps that first position so BackToOriginalPositon can tween
 * back to it with DOTween. Initialize must come before the other calls, since it caches the
 * RectTransform they use.
 */
using UnityEngine;
using PelvaNix.Utilities;
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix;

namespace PelvaNix.Bloxels.EditorTools {
  /// <summary>
  /// Ensures the GetComponent call in Initialize finds a UIDecoration.
  /// </summary>
  [RequireComponent(typeof(UIDecoration))]
  public class UIBlockMove : MonoBehaviour {

    public IntPoint2D Origin {
      get { return _origin; }
    }

    public Block Block {
      get { return _block; }
    }

    #region Declarations
    private RectTransform _rect;
    private UIDecoration _uiDecoration;
    private IntPoint2D _origin;
    private Block _block;

    private Tweener _anchorTween;

    private Vector2 _originPosition;
    #endregion

    #region Convenience Functions

    /// <summary>
    /// Size is set before positioning because positions are coordinate times sizeDelta, e.g. (2, 3)
    /// at size (40, 40) gives (80, 120). A Character shows its first state; any other asset type
    /// throws.
    /// </summary>
    public void Initialize(Block blockData, IntPoint2D localCoordinate, Vector2 size, IntPoint2D origin) {
      _rect = transform as RectTransform;
      _uiDecoration = GetComponent<UIDecoration>();
      _block = blockData;
      _origin = origin;
      _rect.sizeDelta = size;
      if (_block.Asset is Decoration) {
        _uiDecoration.Initialize(_block.Asset as Decoration, true);
      }
      else if (_block.Asset is Character) {
        _uiDecoration.Initialize((_block.Asset as Character).States[0], true);
      }
      else {
        throw new System.NotImplementedException("Asset type not implemented: " + _block.Asset.GetType().Name);
      }
      _originPosition = new Vector2(localCoordinate.x * _rect.sizeDelta.x, localCoordinate.y * _rect.sizeDelta.y);
      Move(localCoordinate);
    }

    /// <summary>
    /// Eases back to the stored position over 0.3 seconds and returns the tween so callers can
    /// chain on it.
    /// </summary>
    public Tweener BackToOriginalPositon() {
      _anchorTween = _rect.DOAnchorPos(_originPosition, 0.3f, false).SetEase(Ease.InOutQuad);
      return _anchorTween;
    }

    /// <summary>
    /// Snaps straight to the cell, with no tween.
    /// </summary>
    public void Move(IntPoint2D localCoordinate) {
      Vector2 anchorPosition = new Vector2(localCoordinate.x * _rect.sizeDelta.x, localCoordinate.y * _rect.sizeDelta.y);
      _rect.anchoredPosition = anchorPosition;
    }
    #endregion

  }
}
