/*
 * Collects up to TAG_LIMIT search tags. Typed text is checked and turned into a SearchTag object
 * under the grid, and _allTags mirrors those objects in creation order. The add button and the
 * return, comma and space key bindings all lead to the same checks. Selecting a tag switches the
 * menu into a delete mode, where cancel and delete buttons replace the complete button.
 * HandleTagSelected and HandleTagDeselected drive the switch into and out of that mode, and every
 * exit goes through ShowInitialUI. GetTags turns tag objects into plain strings.
 */
using System.Collections.Generic;
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare {

  [RequireComponent(typeof(KeyBindingComponent))]
  public sealed class SearchTagsMenu : StepMenu {
    [SerializeField]
    private KeyBindingComponent _returnKeyBinding;
    [SerializeField]
    private KeyBindingComponent _commaKeyBinding;
    [SerializeField]
    private KeyBindingComponent _spaceKeyBinding;
    [SerializeField]
    private UIInteractable _addTagButton;
    [SerializeField]
    private TMP_InputField _addTagInputField;
    [SerializeField]
    private SearchTag _tagPrefab;
    [SerializeField]
    private GridLayoutGroup _tagsGridLayoutGroup;
    [SerializeField]
    private UIInteractable _cancelButton;
    [SerializeField]
    private UIInteractable _deleteButton;
    [SerializeField]
    private TextMeshProUGUI _errorMessage;
    /// <summary>
    /// Capacity is preset to TAG_LIMIT. HandleDeletePressed replaces this list with a new one
    /// rather than editing it in place.
    /// </summary>
    private List<SearchTag> _allTags = new List<SearchTag>(TAG_LIMIT);
    private const string CANNOT_BE_BLANK_MESSAGE = "Tag cannot be blank";
    private const string ALREADY_EXISTS_MESSAGE = "Tag already exists";
    private const string TAG_LIMIT_REACHED_MESSAGE = "Tag limit already met";
    private bool _isDeleting;
    private const int TAG_LIMIT = 12;

    protected override void OnEnable() {
      base.OnEnable();
      _addTagButton.OnClick += HandleAddTagButtonPressed;
      _cancelButton.OnClick += HandleCancelPressed;
      _deleteButton.OnClick += HandleDeletePressed;
    }

    protected override void OnDisable() {
      base.OnDisable();
      _addTagButton.OnClick -= HandleAddTagButtonPressed;
      _cancelButton.OnClick -= HandleCancelPressed;
      _deleteButton.OnClick -= HandleDeletePressed;
      RemoveErrorMessage();
    }

    private void Start() {
      _returnKeyBinding.Init(HandleKeyboardConfirm);
      _commaKeyBinding.Init(HandleKeyboardConfirm);
      _spaceKeyBinding.Init(HandleKeyboardConfirm);
    }

    private void HandleAddTagButtonPressed() {
      // Checks run in the order blank, limit, duplicate, and the first failure shows its message
      // and adds nothing. Only null or empty text counts as blank, so text made of spaces passes.
      if (string.IsNullOrEmpty(_addTagInputField.text)) {
        ShowErrorMessage(CANNOT_BE_BLANK_MESSAGE);
        return;
      }

      if (_allTags.Count >= TAG_LIMIT) {
        ShowErrorMessage(TAG_LIMIT_REACHED_MESSAGE);
        return;
      }

      foreach (SearchTag tag in _allTags) {
        // Exact, case-sensitive match, so "Cat" and "cat" can both exist.
        if (_addTagInputField.text == tag.TagString) {
          ShowErrorMessage(ALREADY_EXISTS_MESSAGE);
          return;
        }
      }

      CreateTag(_addTagInputField.text);
    }

    private void CreateTag(string tagString) {
      SearchTag createdTag = Instantiate(_tagPrefab, _tagsGridLayoutGroup.transform);
      createdTag.Init(this, tagString);
      _allTags.Add(createdTag);
      // Clearing the field and any error here readies the input for the next tag.
      _addTagInputField.text = "";
      RemoveErrorMessage();
    }

    public void HandleTagSelected() {
      // Switches the UI only on the first selection; further selections while already deleting
      // leave it unchanged.
      if (!_isDeleting) ShowUIForDeleting();
    }

    /// <summary>
    /// Returns to the initial UI only when no other tag is still selected.
    /// </summary>
    public void HandleTagDeselected() {
      foreach (SearchTag searchTag in _allTags) {
        if (searchTag.IsSelected) return;
      }

      ShowInitialUI();
    }

    private void HandleCancelPressed() {
      foreach (SearchTag searchTag in _allTags) {
        if (searchTag.IsSelected) {
          searchTag.MarkAsDeselected();
        }
      }

      ShowInitialUI();
    }

    private void HandleDeletePressed() {
      List<SearchTag> tagsToKeep = new List<SearchTag>();

      // Selected tags are destroyed and the rest are kept in their original order. For example,
      // tags A, B, C with B selected leaves A, C.
      foreach (SearchTag searchTag in _allTags) {
        if (searchTag.IsSelected) {
          Destroy(searchTag.gameObject);
        } else {
          tagsToKeep.Add(searchTag);
        }
      }
      _allTags = tagsToKeep;

      ShowInitialUI();
    }

    private void ShowInitialUI() {
      completeButton.gameObject.SetActive(true);
      _cancelButton.gameObject.SetActive(false);
      _deleteButton.gameObject.SetActive(false);
      RemoveErrorMessage();
      _isDeleting = false;
    }

    private void ShowUIForDeleting() {
      completeButton.gameObject.SetActive(false);
      _cancelButton.gameObject.SetActive(true);
      _deleteButton.gameObject.SetActive(true);
      RemoveErrorMessage();
      _isDeleting = true;
    }

    private void ShowErrorMessage(string errorMessage) {
      _errorMessage.SetText(errorMessage, true);
    }

    private void RemoveErrorMessage() {
      _errorMessage.SetText(string.Empty, true);
    }

    public string[]GetTags(List<SearchTag> searchTags) {
      // Returns null, not an empty array, for a null or empty list. The no-argument overload
      // instead returns an empty array when there are no tags.
      if (searchTags == null || searchTags.Count == 0) {
        return null;
      }

      int n = searchTags.Count;
      string[] tags = new string[n];

      for (int i = 0; i < n; i++) {
        tags[i] = searchTags[i].TagString;
      }

      return tags;
    }

    public string[] GetTags() { // Return all existing tags
      int n = _allTags.Count;
      string[] tags = new string[n];

      for (int i = 0; i < n; i++) {
        tags[i] = _allTags[i].TagString;
      }
      return tags;
    }

    /// <summary>
    /// Runs the same checks as the add button, then refocuses the field so typing can continue.
    /// </summary>
    private void HandleKeyboardConfirm() {
      HandleAddTagButtonPressed();
      _addTagInputField.Select();
      _addTagInputField.ActivateInputField();
    }
  }

}
