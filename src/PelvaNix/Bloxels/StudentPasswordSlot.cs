/*
 * One slot of a student's password entry: clicking it tells the controller its index, and a value
 * of 1 to 9 sets a matching background color and label, after which the controller checks whether
 * every slot is filled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PelvaNix.Bloxels
{
    public class StudentPasswordSlot : MonoBehaviour
    {
        [HideInInspector] public int value = 0;
        public Image bg;
        public Image outline;
        public TextMeshProUGUI valueText;

        private UIButton _selfButton;
        [SerializeField] private EduPasswordEntryController _controller;

        void Awake()
        {
            _selfButton = GetComponent<UIButton>();
        }

        // Start is called before the first frame update
        void Start()
        {
            // Subscribing in Start relies on Awake having fetched the button first.
            value = 0;
            _selfButton.OnClick += HandleClick;
        }

        public void HandleClick()
        {
            // The index comes from the controller's Slots array, giving -1 if this slot is not in
            // it.
            _controller.OnInputFieldSelect(System.Array.IndexOf(_controller.Slots, this));
        }

        public void Reset()
        {
            // Zero marks an empty slot; unlike EstablishNewValue, this does not ask the controller
            // to re-check.
            value = 0;
            bg.color = UIColorBank.blackLight;
            valueText.text = "";
        }

        public void EstablishNewValue(int newValue)
        {

            value = newValue;

            if (newValue == 1)
            {
                bg.color = UIColorBank.blueMedium;
            }
            else if (newValue == 2)
            {
                bg.color = UIColorBank.redMedium;
            }
            else if (newValue == 3)
            {
                bg.color = UIColorBank.purpleMedium;
            }
            else if (newValue == 4)
            {
                bg.color = UIColorBank.pinkMedium;
            }
            else if (newValue == 5)
            {
                bg.color = UIColorBank.orangeMedium;
            }
            else if (newValue == 6)
            {
                bg.color = UIColorBank.yellowMedium;
            }
            else if (newValue == 7)
            {
                bg.color = UIColorBank.greenMedium;
            }
            else if (newValue == 8)
            {
                bg.color = UIColorBank.whiteDark;
            }
            else if (newValue == 9)
            {
                bg.color = UIColorBank.blackMedium;
            }
            else
            {
                // An out-of-range value is still stored and shown, the background keeps its old
                // color, and the controller check still runs.
                Debug.LogError("Value must be 1 thru 9!");
            }

            valueText.text = value.ToString();

            _controller.CheckIfSlotsAreFull();
        }

        public void ShowOutline()
        {
            // The outline is shown and hidden by scale, not by enabling the image.
            outline.transform.localScale = Vector3.one;
        }

        public void HideOutline()
        {
            outline.transform.localScale = Vector3.zero;
        }
    }
}
