/*
 * Drives the background-editing screen. Show and Hide swap it with the pixel paint board and
 * switch the overlay tools on or off. Create asks the AssetManager singleton to register a new
 * Background and passes the resulting metadata back. LoadEditor stretches the editor container
 * over its parent and then shows the quick-art panel. Awake publishes the first instance as a
 * static Instance and caches whatever EditorState.Instance holds at that moment.
 */
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using System;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.UI;
using PelvaNix.Utilities;
using UnityEngine.UI;

public class BackgroundCanvas : UIMoveable
{
    #region Class Members

    private EditorState _editor;
    /// <summary>
    /// Set by the first BackgroundCanvas to wake; later instances leave it unchanged.
    /// </summary>
    public static BackgroundCanvas Instance;

    [SerializeField] private GameObject _backgroundEditorContainer;
    [SerializeField] QuickArtPanel _quickArtPanel;
    [SerializeField] CanvasGroup _overlayToolsGroup;
    [SerializeField] UIVisibilityEffect _colorToolsVisibility;
    
    #endregion

    #region MonoBehaviour Methods

    protected override void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        _editor = EditorState.Instance;
    }

    #endregion

    #region Visibility Methods

    public void Show()
    {
        base.Show();
        PixelEditorPaintBoard.Instance.Hide();
                
        // Alpha 1 together with blocksRaycasts true makes the overlay tools both visible and
        // clickable; Hide reverses both.
        _overlayToolsGroup.alpha = 1;
        _overlayToolsGroup.blocksRaycasts = true;
        _colorToolsVisibility.Show();
    }

    public void Hide()
    {
        base.Hide();
        _quickArtPanel.Hide();
        // EnableEditor reactivates the container, so the editor reappears only after LoadEditor
        // runs again.
        _backgroundEditorContainer.SetActive(false);
                
        _overlayToolsGroup.alpha = 0;
        _overlayToolsGroup.blocksRaycasts = false;
    }

    #endregion

    #region Creation / Editing

    public void Create(Action<IAssetMetaData> callback = null)
    {
        Background newBackground = new Background();
        // The callback is optional: with null the asset is still created and its metadata is
        // simply dropped.
        SingletonComponent<AssetManager>.Instance.Create(newBackground, (meta) =>
        {
            callback?.Invoke(meta);
        });
    }

    public void LoadEditor()
    {
        EnableEditor();
        _quickArtPanel.Show();
    }

    #endregion

    #region Editor Methods

    private void EnableEditor()
    {        
        // Anchors spanning 0 to 1 with zero offsets make the container fill its parent exactly,
        // whatever layout it had before.
        var editorTransform = _backgroundEditorContainer.transform as RectTransform;
        editorTransform.localPosition = Vector3.zero;
        editorTransform.localScale = Vector3.one;             
        editorTransform.anchorMin = Vector2.zero;
        editorTransform.anchorMax = Vector2.one;                      
        editorTransform.offsetMin = Vector2.zero;
        editorTransform.offsetMax = Vector2.zero;

        _backgroundEditorContainer.SetActive(true);
    }
    
    #endregion
}
