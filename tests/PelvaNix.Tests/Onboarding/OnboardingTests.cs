// The onboarding menus as a new user goes through them, the app opened with the server stand-in
// (the demo waits for its health ping).
using PelvaNix.Bloxels;
using PelvaNix.Tests.Start;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PelvaNix.Tests.UI.UiTestKit;

namespace PelvaNix.Tests.Onboarding
{
    /// <summary>
    /// Drives the onboarding scene the way a new user would: it starts the server, opens the app,
    /// waits for Home, then loads Onboarding and steps frames between simulated clicks. The slider
    /// pages are checked, then the welcome role choice and the teacher's maths gate in front of the
    /// hub link. The test ends by checking that the demo route and the login route leave
    /// differently, which shows up in the "hasSeenOnboarding" pref.
    /// </summary>
    public sealed class OnboardingTests : GameInitFixture
    {
        /// <summary>
        /// Calls the button's click handler directly, without stepping a frame, so any effect
        /// asserted right after a click happens within that handler.
        /// </summary>
        static void Click(Button button) => button.OnPointerClick(Pointer());

        /// <summary>
        /// The OnboardingScene wrapper is built only after the scene is reported loaded, so each
        /// visit needs a fresh one.
        /// </summary>
        static OnboardingScene GoToOnboarding()
        {
            BloxelsSceneManager.Instance.GoTo(SceneName.Onboarding);
            Assert.True(RunUntilScene(SceneName.Onboarding));
            return OnboardingScene.Build();
        }

        [Fact]
        public void MenusStepThroughThePagesGateTheHubLinkAndLeaveForTheDemoOrHome()
        {
            StartServer();
            Open();
            Assert.True(RunUntilScene(SceneName.Home));
            var scene = GoToOnboarding();
            Step(0.2f);

            // Five pages: "Imagine" first, with previous hidden; on the last page next is hidden
            // and story shows.
            Assert.Equal("Imagine", scene.pageTitle.text);
            Assert.False(scene.previous.gameObject.activeSelf);
            foreach (var title in new[] { "Build", "Capture", "Design", "Play & Share" })
            {
                Click(scene.next);
                Step(0.2f);
                Assert.Equal(title, scene.pageTitle.text);
            }
            Assert.True(scene.previous.gameObject.activeSelf);
            Assert.False(scene.next.gameObject.activeSelf);
            Assert.True(scene.story.gameObject.activeSelf);

            // Sign up swaps the slider for the welcome container at once, with no frame stepped.
            Click(scene.signUp);
            Assert.True(scene.welcomeContainer.activeSelf && !scene.sliderContainer.activeSelf);
            Assert.Equal("Which best describes you?", scene.welcomeTitle.text);
            Assert.True(scene.teacher.gameObject.activeSelf && scene.student.gameObject.activeSelf && scene.parent.gameObject.activeSelf);

            Click(scene.teacher);
            Assert.False(scene.teacher.gameObject.activeSelf);
            Step(0.1f);
            Click(scene.goToHub);
            Step(0.6f);
            var gate = scene.teacherGate;
            Assert.Equal(1f, gate.transform.localScale.y);
            // The gate asks "AxB=": the link stays covered until the product is typed.
            string[] factors = gate.mathProblemText.text.TrimEnd('=').Split('x');
            int answer = int.Parse(factors[0]) * int.Parse(factors[1]);
            // Each wrong entry keeps the blocker at full scale: empty, the product plus one (for
            // "3x4=", 13 instead of 12), and non-numeric text.
            foreach (var typed in new[] { "", (answer + 1).ToString(), "x" })
            {
                gate.answerInputField.text = typed;
                Step(0.6f);
                Assert.Equal(Vector3.one, scene.teacherGateBlocker.localScale);
            }
            gate.answerInputField.text = answer.ToString();
            Step(0.6f);
            Assert.Equal(Vector3.zero, scene.teacherGateBlocker.localScale);
            // The gate's button opens the hub login page and shrinks the gate back to zero height.
            gate.GetComponentInChildren<Button>().OnPointerClick(Pointer());
            Assert.Equal(OnboardingWelcomeMenuController.HUB_LOGIN_PAGE, Application.lastOpenedURL);
            Assert.Equal(0f, gate.transform.localScale.y);

            Click(scene.back);
            Assert.True(scene.sliderContainer.activeSelf && !scene.welcomeContainer.activeSelf);
            Click(scene.playDemo);
            Assert.True(RunUntilScene(SceneName.OnboardingGameplay));
            // Leaving for the demo does not set the pref; the login route below sets it to 1.
            Assert.False(PlayerPrefs.HasKey("hasSeenOnboarding"));

            Click(GoToOnboarding().logIn);
            Assert.True(RunUntilScene(SceneName.Home));
            Assert.Equal(1, PlayerPrefs.GetInt("hasSeenOnboarding"));
        }
    }
}
