// The Onboarding scene as its saved objects would hold it, built in code once the scene is active:
// the main camera, the slider menu (a five-item carousel, page titles, page indicator, previous and
// next, the story bubble, log in, sign up and the demo button) and the welcome menu (role buttons,
// back, and the teacher's and parent's age gates, each a sum, an answer field, a blocker and a link).
using System.Collections.Generic;
using PelvaNix.Bloxels.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static PelvaNix.Tests.SceneKit;
using static PelvaNix.Tests.UI.UiTestKit;

namespace PelvaNix.Tests.Onboarding
{
    /// <summary>
    /// Builds the Onboarding scene in code and returns the pieces a test needs to drive it. A
    /// camera is made first, then a "Canvas" root that starts inactive, so every controller,
    /// carousel and age gate can be given its fields by name before any of them wakes. The slider
    /// menu and welcome menu controllers are given the same carousel and the same login, sign-up
    /// and demo buttons, which is how the two menus are linked. Activating the root at the end
    /// wakes the whole tree at once.
    /// </summary>
    internal sealed class OnboardingScene
    {
        public GameObject welcomeContainer, sliderContainer;
        public TextMeshProUGUI welcomeTitle, pageTitle;
        public Button next, previous, logIn, signUp, playDemo, teacher, student, parent, goToHub, back;
        public EduAgeGate teacherGate;
        /// <summary>
        /// Only the teacher gate's blocker is kept, so tests can check it; the parent gate's
        /// blocker is thrown away.
        /// </summary>
        public Transform teacherGateBlocker;
        public StoryTextDisplay story;

        public static OnboardingScene Build()
        {
            // The MainCamera tag is what lets Camera.main find this camera.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();

            var scene = new OnboardingScene();
            // Inactive while its fields are set, as a scene's objects are before Awake.
            var root = UiObject("Canvas", null, false);
            scene.sliderContainer = UiObject("SliderMenu", root.transform);
            // The welcome menu is built inactive; its controller is given this container to turn
            // on.
            scene.welcomeContainer = UiObject("WelcomeMenu", root.transform, false);
            var slider = scene.sliderContainer.transform;
            var welcome = scene.welcomeContainer.transform;

            var carouselObject = UiObject("Carousel", slider);
            var panel = UiObject("Panel", carouselObject.transform).GetComponent<RectTransform>();
            var items = new List<CarouselScrollItem>();
            // Five items are made because items[3] is passed below as the fourth carousel item, so
            // this count cannot drop below four.
            for (int i = 0; i < 5; i++) items.Add(UiObject("Item" + i, panel).AddComponent<CarouselScrollItem>());
            var carousel = Add<CarouselScroller>(carouselObject, ("scrollPanel", panel), ("_carouselItems", items),
                ("centerToCompare", UiObject("Center", carouselObject.transform).GetComponent<RectTransform>()), ("scrollRect", carouselObject.AddComponent<ScrollRect>()));

            // The story bubble starts inactive; the slider controller holds it as
            // storyTextDisplay.
            var storyObject = UiObject("StoryText", slider, false);
            scene.story = Add<StoryTextDisplay>(storyObject, ("_text", Text(storyObject.transform, "Text")));
            // The indicator gets one fill image and an empty outline list rather than none, so
            // both lists exist when it reads them.
            var indicator = Add<PageIndicator>(UiObject("PageIndicator", slider),
                ("_fillImages", new List<Image> { UiObject("Fill", slider).AddComponent<Image>() }), ("_outlineImages", new List<Image>()));
            scene.pageTitle = Text(slider, "Title");
            scene.previous = Button(slider, "Previous");
            scene.next = Button(slider, "Next");
            // The slider controller gets the same previous and next buttons, page title and story
            // display that the test drives through the returned fields.
            Add<OnboardingSliderMenuController>(UiObject("SliderController", slider),
                ("_page0Hideables", new[] { Hideable(slider, "Page0Art") }), ("_page1Hideables", new[] { Hideable(slider, "Page1Art") }),
                ("_gameboard", Hideable(slider, "Gameboard")), ("_title", scene.pageTitle), ("_body", Text(slider, "Body")), ("_carousel", carousel),
                ("pageIndicator", indicator), ("previousButton", scene.previous), ("nextButton", scene.next), ("_fourthCarouselItem", items[3]),
                ("storyTextDisplay", scene.story));
            scene.logIn = Button(slider, "LogIn");
            scene.signUp = Button(slider, "SignUp");
            scene.playDemo = Button(slider, "PlayDemo");

            scene.welcomeTitle = Text(welcome, "Title");
            scene.teacher = Button(welcome, "Teacher");
            scene.student = Button(welcome, "Student");
            scene.parent = Button(welcome, "Parent");
            scene.goToHub = Button(welcome, "GoToHub");
            scene.back = Button(welcome, "Back");
            scene.teacherGate = AgeGate(welcome, "TeacherAgeGate", out scene.teacherGateBlocker);
            // This controller sits on the root itself, so it wakes in the same step that activates
            // the tree.
            Add<OnboardingWelcomeMenuController>(root, ("_welcomeMenuContainer", scene.welcomeContainer), ("_sliderMenuContainer", scene.sliderContainer),
                ("_imATeacherButton", scene.teacher), ("_imAStudentButton", scene.student), ("_imAParentButton", scene.parent),
                ("_goToHubButton", scene.goToHub), ("_okStudentButton", Button(welcome, "OkStudent")), ("_goToCoolDadPageButton", Button(welcome, "ParentPage")),
                ("_playDemoButton", scene.playDemo), ("_backButton", scene.back), ("_sliderLoginButton", scene.logIn), ("_sliderSignUpButton", scene.signUp),
                ("_title", scene.welcomeTitle), ("_teacherAgeGate", scene.teacherGate), ("_parentAgeGate", AgeGate(welcome, "ParentAgeGate", out _)),
                ("carousel", carousel));

            // Activated only after every field is set, because components in an inactive hierarchy
            // do not wake until it becomes active.
            root.SetActive(true);
            return scene;
        }

        static TextMeshProUGUI Text(Transform parent, string name) => UiObject(name, parent).AddComponent<TextMeshProUGUI>();

        static Button Button(Transform parent, string name) => UiObject(name, parent).AddComponent<Button>();

        static UIHideable Hideable(Transform parent, string name) => UiObject(name, parent).AddComponent<UIHideable>();

        /// <summary>
        /// Each gate is built inactive with a raycast blocker, an answer field and a link button.
        /// The blocker and link are set by field name, while the problem text and answer field are
        /// public fields set directly on the returned component.
        /// </summary>
        static EduAgeGate AgeGate(Transform parent, string name, out Transform blocker)
        {
            var gate = UiObject(name, parent, false);
            blocker = UiObject("RaycastBlocker", gate.transform).transform;
            var answer = UiObject("Answer", gate.transform).AddComponent<TMP_InputField>();
            var ageGate = Add<EduAgeGate>(gate, ("_raycastBlocker", blocker), ("urlButton", Button(gate.transform, "Link")));
            ageGate.mathProblemText = Text(gate.transform, "Problem");
            ageGate.answerInputField = answer;
            return ageGate;
        }
    }
}
