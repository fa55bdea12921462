/*
 * Runs a five-page onboarding carousel. A page index selects the title and body text, the
 * show/hide groups for pages 0 and 1, and the state of the navigation buttons, page indicator
 * colour and story text. The active page is not tracked from button presses. Instead a repeating
 * poll reads the carousel's centre item and, when it changes, hides the old page's groups and
 * shows the new page. Update separately shows or hides the gameboard from the fourth item's screen
 * position.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelvaNix.Utilities;
using PelvaNix.Bloxels;

public class OnboardingSliderMenuController : MonoBehaviour
{
    [SerializeField] private UIHideable[] _page0Hideables = default;
    [SerializeField] private UIHideable[] _page1Hideables = default;
    [SerializeField] private UIHideable _gameboard = default;
    [SerializeField] private TextMeshProUGUI _title = default;
    [SerializeField] private TextMeshProUGUI _body = default;
	[SerializeField] private CarouselScroller _carousel;
	[SerializeField] private PageIndicator pageIndicator;
	[SerializeField] private Button previousButton;
	[SerializeField] private Button nextButton;
	[SerializeField] private CarouselScrollItem _fourthCarouselItem;
	[SerializeField] private PelvaNix.Bloxels.Gameplay.StoryTextDisplay storyTextDisplay;

	// Private vars
	private UIHideable[][] _allHideables;
    private string[] _pageTitles;
    private string[] _pageBodies;
	private int _previousIndex, _activeIndex;
	private float _screenCenterX;

	// Constants
	private const string _marsGameStoryText = "Earth is the third planet from the sun and the fifth largest in the solar system.";

	private void Awake()
    {
        _pageTitles = new string[5]; 
        _pageTitles[0] = "Imagine";
        _pageTitles[1] = "Build";
        _pageTitles[2] = "Capture";
        _pageTitles[3] = "Design";
        _pageTitles[4] = "Play & Share";

        _pageBodies = new string[5];
        _pageBodies[0] = "It all starts with an idea. What's your hero's story? What game will you build?";
        _pageBodies[1] = "Create characters, art, and more with the physical Bloxels board and blocks.";
        _pageBodies[2] = "Bring your physical creations into the app and instantly bring them to life.";
        _pageBodies[3] = "Build and configure everything about your game with art, animation, and storytelling.";

        // Page 4's body depends on role: educators and students get the classroom text, and
        // everyone else gets the public text.
        if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Educator || UserSessionPrefs.Role == UserSessionPrefs.UserRole.Student)
            _pageBodies[4] = "Share your games with the class, and collaborate on projects through the class library.";
        else
            _pageBodies[4] = "Share your games to world and play other builder's games in the Bloxels Arcade.";

        // Only pages 0 and 1 have hideable groups, so HideUIForPage and ShowUIForPage skip any
        // index of 2 or more.
        _allHideables = new UIHideable[2][];
        _allHideables[0] = _page0Hideables;
        _allHideables[1] = _page1Hideables;

        // Screen.width / 2 is integer division done before the conversion to float, so a width of
        // 1025 gives 512.
        _screenCenterX = Screen.width / 2;
    }   

    private void Start()
    {
		_previousIndex = 0;
		_activeIndex = 0;
        ShowUIForPage(_activeIndex);
        previousButton.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        previousButton.onClick.AddListener(MoveToPreviousSlide);
        nextButton.onClick.AddListener(MoveToNextSlide);
        // The method is looked up by its name string, so renaming EstablishRelevantUI breaks the
        // polling. It first runs at once, then every 0.15 seconds until OnDisable cancels it.
        InvokeRepeating("EstablishRelevantUI", 0, 0.15f);

    }

    private void OnDisable()
    {
        previousButton.onClick.RemoveListener(MoveToPreviousSlide);
        nextButton.onClick.RemoveListener(MoveToNextSlide);
        CancelInvoke("EstablishRelevantUI");
    }

    private void Update()
    {
        // Scale is used here rather than Hide or Show. The gameboard is full size while the fourth
        // item is right of the screen centre, and is scaled to zero once the item reaches or
        // passes the centre.
        if(_fourthCarouselItem.transform.position.x > _screenCenterX)
        {
            _gameboard.transform.localScale = Vector3.one;
        }
        else
        {
            _gameboard.transform.localScale = Vector3.zero;
        }
    }

    private void MoveToNextSlide()
    {
        // Only requests the move. _activeIndex changes when the next poll sees the new centre
        // item.
        if (_activeIndex < _carousel.buttonLength - 1)
            _carousel.GoToButton(_activeIndex + 1);
    }

    private void MoveToPreviousSlide()
    {
        if (_activeIndex > 0)
            _carousel.GoToButton(_activeIndex - 1);
    }

	private void EstablishRelevantUI()
	{
		var newIndex = _carousel.GetCenterItemIndex(); 

		// Example: moving from page 1 to page 2 hides page 1's groups and writes page 2's text.
		// HandleMiscUI has no case for 2, so the buttons and indicator stay as they were set for
		// page 1.
		if (newIndex != _activeIndex)
        {
			_previousIndex = _activeIndex;
			_activeIndex = newIndex;
			HideUIForPage(_previousIndex);
            ShowUIForPage(_activeIndex);
            HandleMiscUI(_activeIndex);
        }
	}

    private void HideUIForPage(int index)
    {
        if (index < _allHideables.Length)
        {
            foreach (UIHideable h in _allHideables[index])
            {
                h.Hide();
            }   
        }
    }

    private void ShowUIForPage(int index)
    {
        // Index must be 0 to 4, the range of both text arrays.
        _title.text = _pageTitles[index];
        _body.text = _pageBodies[index];

        if (index < _allHideables.Length)
        {
            foreach (UIHideable h in _allHideables[index])
            {
                h.Show();
            }
        }
    }

    private void HandleMiscUI(int activeIndex)
    {
        if(activeIndex == 0)
        {
            _gameboard.Hide();
            pageIndicator.FadeToColor(UIColorBank.blueMedium);
            previousButton.gameObject.SetActive(false);
        }
        else if (activeIndex == 1)
        {
            _gameboard.Show();
            pageIndicator.FadeToColor(UIColorBank.whiteLight);
            previousButton.gameObject.SetActive(true);
        }
        else if(activeIndex == 3)
        {
            pageIndicator.FadeToColor(UIColorBank.whiteLight);
            nextButton.gameObject.SetActive(true);
            storyTextDisplay.Deactivate();
        }
        else if(activeIndex == 4)
        {
            nextButton.gameObject.SetActive(false);
            storyTextDisplay.ActivateForOnboardingMenu(_marsGameStoryText);
        }
    }
}
