/*
 * Fills a grid with one selectable item per classroom student, leaving out the signed-in user, and
 * tracks which students are selected for sharing. Init rebuilds the grid from scratch on each call
 * and destroys the earlier items. Each item's OnSelect event feeds HandleStudentSelect, which
 * updates the selection list and asks the share menu to refresh its send button.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;


public class CaptureUserSelectController : MonoBehaviour {

  public UnityEngine.UI.GridLayoutGroup studentGridLayoutGroup;
  public RectTransform studentGridLayoutGroupRect;
  [HideInInspector]
  public CaptureUserGridLayoutItem currentUserItem;
  [HideInInspector]
  public List<CaptureUserGridLayoutItem> userItems;
  [HideInInspector]
  public List<User> selectedItems;

  [SerializeField]
  private GameObject _studentScrollItemPrefab;

  [SerializeField]
  private PelvaNix.Bloxels.Capture.UI.MenuCaptureShare _menuCaptureShare;


  void OnEnable() {
  }

  void OnDisable() {
      // Detaches every item's handler when disabled; only Init attaches handlers, and it does so
      // just for newly created items.
      for (int i = 0; i < userItems.Count; i++) {
          userItems[i].OnSelect -= HandleStudentSelect;
      }
  }

  public void Init(Classroom classroom) {
      currentUserItem = null;

      if (userItems != null) {

          foreach (CaptureUserGridLayoutItem item in userItems) {
              GameObject.Destroy(item.gameObject);
          }
          userItems.Clear();
      }

        int i = 0;

		int numColors = ColorUtilities.blockColorArrayRGB.Length;

        foreach (var student in classroom.students) {
          // If no user is active, userID is null, so only a student whose id also equals null is
          // skipped.
          var userID = UserSessionPrefs.ActiveUser?._id;

          if(student._id == userID) {
            continue;
          }

					GameObject studentScrollItemObject = GameObject.Instantiate<GameObject>(_studentScrollItemPrefab);
					var rectTransform = studentScrollItemObject.transform as RectTransform;
					rectTransform.SetParent(studentGridLayoutGroup.transform);
					rectTransform.localScale = Vector3.one;
					rectTransform.localPosition = Vector3.zero;

					var item = studentScrollItemObject.GetComponent<CaptureUserGridLayoutItem>();
					// i counts only the items actually added, so item indices stay contiguous when
					// the active user is skipped.
					item.Init(this, i, student);
          item.OnSelect += HandleStudentSelect;
          userItems.Add(item);
          i += 1;

        }

        PelvaNix.Utilities.RectUtilities.AdjustHeight(studentGridLayoutGroup, classroom.students.Length);
  }

  void HandleStudentSelect(CaptureUserGridLayoutItem listItem) {
    if(listItem.Active) {
      selectedItems.Add(listItem.student.AsUser());
    } else {
      selectedItems.Remove(listItem.student.AsUser());
    }

    _menuCaptureShare.EstablishSendButtonVisibility(listItem);
  }
}
