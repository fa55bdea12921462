/*
 * Student picker for a classroom: Init instantiates one grid item per student and listens for item
 * activation, which sets the current item and reveals the next button. Arrow keys move the
 * selection through the list as a grid, and Enter or the next button asks the data service for the
 * chosen student's security status before opening password entry through the login controller.
 * Items and their listeners are torn down on disable and on each Init.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels
{
	public class EduUserSelectController : MonoBehaviour, IHandleServerError
	{
		public UIButton nextButton;
		public UnityEngine.UI.GridLayoutGroup studentGridLayoutGroup;
		public RectTransform studentGridLayoutGroupRect;
		[SerializeField] private GameObject _studentScrollItemPrefab;
		public Classroom currentClassroom;
		public List<EduUserGridLayoutItem> userItems { get; private set; } = new List<EduUserGridLayoutItem>();
		public EduUserGridLayoutItem currentUserItem { get; set; }
		public EduLoginController controller { get; set; }
		public NotificationCenter Notifications => SingletonComponent<NotificationCenter>.Instance;

		private void OnEnable()
		{
			nextButton.OnClick += HandleNextButtonPressed;
		}

		private void OnDisable()
		{
			nextButton.OnClick -= HandleNextButtonPressed;
            CleanUpUserItems();
		}

        /// <summary>
        /// Arrow keys are checked before the null check so they can select the first item when
        /// nothing is active; Enter is ignored until an item is current. Only one key is handled
        /// per frame.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                HandleArrowPressed(Direction.Left);
                return;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                HandleArrowPressed(Direction.Right);
                return;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                HandleArrowPressed(Direction.Down);
                return;
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                HandleArrowPressed(Direction.Up);
                return;
            }
            if (currentUserItem == null)
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                HandleNextButtonPressed();
            }
            return;
        }
        private void HandleArrowPressed(Direction direction)
        {
            if (userItems == null || userItems.Count == 0)
            {
                return;
            }
            if (currentUserItem == null)
            {
                userItems[0].Activate();
                return;
            }

            // Navigation treats the list as four columns: from index 5, Up gives 1 and Down gives
            // 9. Left and Right step through the flat list, so Right from the end of a row reaches
            // the start of the next.
            var indexOfCurrentUserItem = currentUserItem.siblingIndex;
            var indexOfTargetUserItem = 0;
            switch (direction)
            {
                case Direction.Left:
                    indexOfTargetUserItem = indexOfCurrentUserItem - 1;
                    break;
                case Direction.Up:
                    indexOfTargetUserItem = indexOfCurrentUserItem - 4;
                    break;
                case Direction.Right:
                    indexOfTargetUserItem = indexOfCurrentUserItem + 1;
                    break;
                case Direction.Down:
                    indexOfTargetUserItem = indexOfCurrentUserItem + 4;
                    break;
                default:
                    break;
            }
            // Targets outside the list, such as Up from index 2 giving -2, leave the selection
            // unchanged.
            if (indexOfTargetUserItem >= 0 && indexOfTargetUserItem <= userItems.Count - 1)
            {
                userItems[indexOfTargetUserItem].Activate();
            }
        }

		public void Init(Classroom classroom)
		{
			currentClassroom = classroom;
			currentUserItem = null;
			// Clearing first keeps a repeat Init from leaving the previous classroom's items and
			// listeners behind.
			CleanUpUserItems();

			for (int i = 0; i < classroom.students.Length; i++)
			{
				var user = classroom.students[i];
				var tempGameObject = Instantiate(_studentScrollItemPrefab);
				var tempItemRect = tempGameObject.transform as RectTransform;
				// SetParent keeps the world transform by default, so scale and local position are
				// reset afterwards for the layout group to place the item.
				tempItemRect.SetParent(studentGridLayoutGroup.transform);
				tempItemRect.localScale = Vector3.one;
				tempItemRect.localPosition = Vector3.zero;

				var item = tempGameObject.GetComponent<EduUserGridLayoutItem>();
				item.Init(this, i, user);
				item.OnActivate += OnActivate;
				item.OnDeactivate += OnDeactivate;
				userItems.Add(item);
			}

            // Sizes the grid from the student count once all items exist.
            RectUtilities.AdjustHeight(studentGridLayoutGroup, classroom.students.Length);
		}

        private void CleanUpUserItems()
        {
            // Hiding the button here means no stale selection can be confirmed while the grid is
            // empty.
            ToggleButton(false);

            if (userItems != null)
            {
                foreach (var item in userItems)
                {
                    item.OnActivate -= OnActivate;
                    item.OnDeactivate -= OnDeactivate;
                    Destroy(item.gameObject);
                }

                userItems.Clear();
            }
        }

		public void HandleNextButtonPressed()
		{
            // Needs a current item; Update guards Enter, and the button is hidden without one.
            controller.user = currentUserItem.student.AsUser();

            // The request is asynchronous; a null response opens nothing, while an error shows a
            // notification. The badge below is updated at once, before either callback runs.
            ServicesManager.Instance.DataService.GetUserSecurityStatus(
                currentUserItem.student._id, 
                securityStatusResponse => 
                {
                    if (securityStatusResponse != null)
                    {
                        // An outdated app status is passed on as educatorForced to the password
                        // screen.
                        var educatorForced = securityStatusResponse.status.app == SecurityStatus.OUTDATED;
                        controller.ShowEduPasswordEntry(educatorForced);
                    }
                    return;
                }, 
                error =>
                {
                    HandleServerErrorWithMessage(error, "There was a problem loading your user data. Please try again or restart the app if the problem continues");
                    return;
                }
            );

            SingletonComponent<EduAccountBadge>.Instance.SetName(currentUserItem.student.username);
            SingletonComponent<EduAccountBadge>.Instance.SetClassName(currentClassroom.classname);
        }

        private void OnActivate(EduUserGridLayoutItem item)
        {
            currentUserItem = item;
            ToggleButton(true);
        }

		private void OnDeactivate(EduUserGridLayoutItem item)
		{
			currentUserItem = null;
			ToggleButton(false);
		}

        private void ToggleButton(bool on)
        {
            // Hides by zero scale rather than deactivating, so the button object stays active.
            if(on)
            {
				nextButton.transform.localScale = Vector3.one;
            }
            else
            {
				nextButton.transform.localScale = Vector3.zero;
            }
        }

        // IHandleServerError

        public void HandleServerError(ServerError error)
        {
            // Both error handlers forward to the shared notification center.
            Notifications.DefaultServerErrorHandler(error);
        }

        public void HandleServerErrorWithMessage(ServerError error, string message)
        {
            Notifications.DefaultServerErrorHandlerWithMessage(error, message);
        }

    }
}
