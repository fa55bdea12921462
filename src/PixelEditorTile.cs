using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One cell of the paint board: shows either a blank or a solid sprite, and passes single-touch
/// pointer events on through its own events.
/// </summary>
public class PixelEditorTile : MonoBehaviour, 
                               IPointerEnterHandler, 
                               IPointerExitHandler,
                               IPointerClickHandler, 
                               IDragHandler, 
                               IBeginDragHandler, 
                               IEndDragHandler
{
    /// <summary>
    /// Index into the board's tiles and color arrays, set by the board when it builds the tiles.
    /// </summary>
    public int locationIndex;

    [HideInInspector]
    public BlockColor currentColor; 

    [SerializeField] private Image _image;
    [SerializeField] private Sprite _blank;
    [SerializeField] private Sprite _solid;

    public event HandleOnPointerClick OnTilePointerClick;
    public event HandleOnDrag OnTileDrag;
    public event HandleOnBeginDrag OnTileBeginDrag;
    public event HandleOnEndDrag OnTileEndDrag;
    public event HandleOnPointerEnter OnTilePointerEnter;
    public event HandleOnPointerExit OnTilePointerExit;
    // Delegates
    public delegate void HandleOnPointerClick(PixelEditorTile tile);
    public delegate void HandleOnDrag(PixelEditorTile tile);
    public delegate void HandleOnBeginDrag(PixelEditorTile tile);
    public delegate void HandleOnEndDrag(PixelEditorTile tile);
    public delegate void HandleOnPointerEnter(PixelEditorTile tile);
    public delegate void HandleOnPointerExit(PixelEditorTile tile);

    private void Awake()
    {
        currentColor = BlockColor.Blank;

        if (_image == null)
        {
            // Falls back to the first child's Image when none is assigned; a tile with no child
            // throws here.
            _image = transform.GetChild(0).GetComponent<Image>();
        }
    }

    private void OnEnable()
    {
        // Every enable shows the tile as blank again, whatever currentColor holds.
        ChangeColor(ColorUtilities.blockRGB[BlockColor.Blank]);
    }

    public void ChangeColor(Color color)
    {
        // The exact blank color swaps to the blank sprite with a white tint; any other color uses
        // the solid sprite tinted with that color.
        if (color == ColorUtilities.blankUnityColor)
        {
            _image.sprite = _blank;
            _image.color = Color.white;
        }
        else
        {
            _image.sprite = _solid;
            _image.color = color;
        }
    }

    // Delegate Wrappers

    public void OnPointerClick(PointerEventData pEvent)
    {
        // if more than one touch is detected, return without triggering anything
        if (Input.touchCount > 1)
        {
            // Ignoring multi-touch keeps gestures like pinching from painting cells.
            return;
        }

        OnTilePointerClick?.Invoke(this);
    }

    public void OnDrag(PointerEventData pEvent)
    {
        // if more than one touch is detected, return without triggering anything
        if (Input.touchCount > 1)
        {
            return;
        }

        OnTileDrag?.Invoke(this);
    }

    public void OnBeginDrag(PointerEventData pEvent)
    {
        // if more than one touch is detected, return without triggering anything
        if (Input.touchCount > 1)
        {
            return;
        }

        OnTileBeginDrag?.Invoke(this);
    }

    public void OnEndDrag(PointerEventData pEvent)
    {
        // if more than one touch is detected, return without triggering anything
        if (Input.touchCount > 1)
        {
            return;
        }

        OnTileEndDrag?.Invoke(this);
    }

    public void OnPointerEnter(PointerEventData pEvent)
    {
        // if more than one touch is detected, return without triggering anything
        if (Input.touchCount > 1)
        {
            return;
        }

        OnTilePointerEnter?.Invoke(this);
    }

    public void OnPointerExit(PointerEventData pEvent)
    {
        // if more than one touch is detected, return without triggering anything
        if (Input.touchCount > 1)
        {
            return;
        }

        OnTilePointerExit?.Invoke(this);
    }
}
