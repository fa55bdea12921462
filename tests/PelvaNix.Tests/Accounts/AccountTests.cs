// The account jobs on Home's screens against the server stand-in: registering with an activation
// code, avatar, account details, logout and forgot password, classroom messages (on the older Home),
// and the error-reporting path.
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Bloxels.Login;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;
using static PelvaNix.Tests.Accounts.HomeScene;

namespace PelvaNix.Tests.Accounts
{
    public sealed class AccountTests : HomeFixture
    {
        [Fact]
        public void RegisteringWithAnActivationCodeCreatesTheAccountAndLogsIn()
        {
            var server = StartServer();
            // The user "taken" holds the email that is registered with below, so the first
            // register attempt clashes on email, not on username.
            server.AddUser("taken", "maker@example.com", "secret-pass");
            // The code is stored in upper case and both tries below type it in lower case. The
            // test expects the wrong code to fail for being unknown and the right one to match
            // whatever its case.
            server.SetActivationCode("CNS-2024-0001-ACCT", daysValidAfterActivation: 365);
            var home = OpenHome();

            Click(home.Intro, "_signupButton");
            var help = home.Panel<HelpPanel>();
            Click(help, "_tryCodeButton");
            Type(help, "_codeInput", "cns-0000-0000-acct");
            Engine.Step(20);
            Click(help, "_codeSubmit");
            // RunUntil's result is asserted, so a message that never appears fails the test here
            // rather than at the text check below.
            Assert.True(RunUntil(() => Get<TextMeshProUGUI>(help, "_errorMessage").text != ""));
            Assert.Equal("Unknown activation code", Get<TextMeshProUGUI>(help, "_errorMessage").text);

            Type(help, "_codeInput", "cns-2024-0001-acct");
            Engine.Step(20);
            Click(help, "_codeSubmit");
            // A valid code moves Home to the register panel, so the wait is on the controller's
            // current panel carrying a RegisterPanel.
            Assert.True(RunUntil(() => home.Controller.CurrentPanel?.GetComponent<RegisterPanel>() != null));
            var register = home.Panel<RegisterPanel>();
            Type(register, "_emailField", "maker@example.com");
            Type(register, "_usernameField", "maker");
            Type(register, "_passwordField", "secret-pass");
            Type(register, "_passwordFieldAgain", "secret-pass");
            Engine.Step(20);
            Click(register, "_button");
            Assert.True(RunUntil(() => Get<TextMeshProUGUI>(register, "_errorMessage").text != ""));
            // The username "maker" differs from "taken", so this refusal comes from the email
            // alone, and only the email is changed before the retry.
            Assert.Equal("A user with this email or username exists", Get<TextMeshProUGUI>(register, "_errorMessage").text);
            Type(register, "_emailField", "maker@example.net");
            Engine.Step(20);
            Click(register, "_button");

            Assert.True(RunUntil(() => home.Controller.LoginComplete));
            // Single also fails if registering made two users named maker.
            var user = server.Store.All("user").Single(u => (string)u["username"] == "maker");
            // The code is kept in the case set on the server, not in the lower case that was
            // typed.
            Assert.Equal("CNS-2024-0001-ACCT", (string)user["activationCodes"][0]);
            Assert.Equal(UserSessionPrefs.UserRole.Consumer, UserSessionPrefs.Role);
            Assert.Equal((string)user["_id"], UserSessionPrefs.ActiveUser._id);
            // Opening the badge's menu fills its username label, which is checked against the new
            // account.
            Click(Object.FindObjectOfType<HomeAccountBadge>(), "_interactionReceiver");
            Assert.Equal("maker", EduUserMenu.Instance.usernameLabel.text);
        }

        [Fact]
        public void AUserSavesAnAvatarChangesTheAccountLogsOutAndAsksForANewPassword()
        {
            var server = StartServer();
            string makerId = LoggedInBefore(server);
            // 169 colours fill a 13 by 13 frame. Index 84 is 6 × 13 + 6, the middle cell and the
            // only one set to red, so the checks below recognise the avatar by that cell alone.
            var colours = new byte[169];
            colours[84] = (byte)BlockColor.Red;
            string hero = JsonUtility.ToJson(new Frame(colours, Frame.DefaultPaletteLookup, 13, 13, 0.5f, 0.5f));
            // The character's owner is the logged-in user, which puts it among the library
            // characters offered as avatars.
            server.Add("character", "{\"owner\":\"" + makerId + "\",\"title\":\"Hero\",\"states\":[{\"frames\":[" + hero + "]}]}");
            var home = OpenHome();

            // The user menu opens on the avatars: the characters of the user's library.
            var badge = Object.FindObjectOfType<HomeAccountBadge>();
            Click(badge, "_interactionReceiver");
            SelectableAvatar avatar = null;
            Assert.True(RunUntil(() => (avatar = Object.FindObjectOfType<SelectableAvatar>()) != null));
            Click(avatar);
            // The check runs first on the local user and then on the server's stored user, so
            // saving the avatar has to reach both.
            Assert.True(RunUntil(() => UserSessionPrefs.ActiveUser.avatar.blockColors[84] == (byte)BlockColor.Red));
            Assert.Equal((int)BlockColor.Red, (int)server.Store.Find("user", makerId)["avatar"]["blockColors"][84]);

            var menu = EduUserMenu.Instance;
            Click(menu.accountInfoButton);
            Type(menu, "_accountInfoUsernameInput", "maker2");
            Type(menu, "_accountInfoEmailInput", "maker2@example.com");
            Click(menu.submitAccountInfoButton);
            UINotificationAlert done = null;
            // The account change is confirmed by a notification alert. The wait picks the alert
            // that has an "Okay!" text, and the test clicks its interactable before the checks.
            Assert.True(RunUntil(() => (done = Object.FindObjectsOfType<UINotificationAlert>().FirstOrDefault(alert => alert.GetComponentsInChildren<TextMeshProUGUI>().Any(text => text.text == "Okay!"))) != null));
            Click(Get<UIInteractable>(done, "_interactable"));
            // The new username must reach the server, the new email the local user, and the
            // username the badge label.
            Assert.Equal("maker2", (string)server.Store.Find("user", makerId)["username"]);
            Assert.Equal("maker2@example.com", UserSessionPrefs.ActiveUser.email);
            Assert.Equal("maker2", badge.usernameText.text);

            Click(badge, "_interactionReceiver");
            Click(menu.logoutButton);
            Click(menu.confirmLogoutButton);
            Assert.True(RunUntil(() => UserSessionPrefs.ActiveUser == null));
            // RunUntil only waited for the local logout, so the check on the server's sessions
            // comes after ten more frames.
            Engine.Step(10);
            Assert.False(server.Store.Sessions.ContainsKey(makerId));
            Assert.Equal(UserSessionPrefs.UserRole.None, UserSessionPrefs.Role);
            // Exactly one ExplicitLogout analytics event is expected.
            Assert.Single(Analytics.events, e => e.name == "ExplicitLogout");

            home.ChooseLogin("_personalLoginButton");
            Click(home.Panel<EmailLoginPanel>(), "_forgotPasswordButton");
            var forgot = home.Panel<ForgotPasswordPanel>();
            Type(forgot, "_emailField", "maker2@example.com");
            Engine.Step(20);
            Click(forgot, "_button");
            Assert.True(RunUntil(() => Get<GameObject>(forgot, "_successContainer").activeSelf));
            // The email typed is the one the account was changed to earlier, and the success text
            // must name it.
            Assert.Contains("maker2@example.com", Get<TextMeshProUGUI>(forgot, "_successText").text);
        }

        [Fact]
        public void AStudentsNewClassroomMessagesShowOneAtATimeAndAreMarkedRead()
        {
            var server = StartServer();
            // Cy is a student with no email, and the subscription below is set on the classroom's
            // id, not on cy's.
            string cyId = server.AddUser("cy", "", "1234", "student");
            string classroomId = server.AddClassroom("CLS123", "Art", cyId);
            server.SetSubscription(classroomId, isExpired: false, daysRemaining: 30);
            // Two new messages come from the same teacher, and the test expects them to show in
            // the order they were added.
            string first = server.AddMessage(cyId, "teacher-1", "Ms Lee", "Great castle!");
            string second = server.AddMessage(cyId, "teacher-1", "Ms Lee", "Add a door.");
            // A student who logged in on an earlier start, on the older Home: the newer one plays a
            // game behind its screens, which pauses the message service.
            StoreSession(UserSessionPrefs.UserRole.Student, new User { _id = cyId, username = "cy" }, server.OpenSession(cyId));
            // The classroom saved in prefs is the server's own record read back through JSON, so
            // both sides hold the same classroom.
            UserSessionPrefs.SerializeClassroom(JsonUtility.FromJson<Classroom>(server.Store.Classroom("CLS123").ToJsonString()));
            OpenHome(older: true);

            UIMessageNotification popup = null;
            Assert.True(RunUntil(() => (popup = Object.FindObjectOfType<UIMessageNotification>()) != null));
            // The splash counts the unread messages, 2 here, inside red markup.
            Assert.Equal("You have <color=red>2</color> new messages!", Get<TextMeshProUGUI>(popup, "_splashMessageBody").text);
            Click(popup, "_splashButtonOK");
            var body = Get<TextMeshProUGUI>(popup, "_messageBody");
            // Each message body starts with the student's username and a blank line.
            Assert.True(RunUntil(() => body.text == "cy,\n\nGreat castle!"));
            // A message is marked read once it is shown, so the first is read while the second,
            // not yet shown, stays new.
            Assert.True(RunUntil(() => (string)server.Store.Find("message", first)["status"] == "read"));
            Assert.Equal("new", (string)server.Store.Find("message", second)["status"]);
            Engine.Step(30);
            Click(popup, "_buttonMessageOK");
            Assert.True(RunUntil(() => body.text == "cy,\n\nAdd a door."));
            Assert.Equal("read", (string)server.Store.Find("message", second)["status"]);
            Engine.Step(30);
            Click(popup, "_buttonMessageOK");
            Engine.Step(2);
            // Assert.Null would test the reference. The == operator goes through Unity's Object
            // equality, which counts a destroyed object as null, so this checks that the popup was
            // destroyed after the last message.
            Assert.True(popup == null);
        }

        [Fact]
        public void AnExceptionLogsOutShowsTheErrorPopupAndSendsAReportToTheServer()
        {
            var server = StartServer();
            LoggedInBefore(server);
            var home = OpenHome();
            // The stored session makes Home log in as it opens, with no screens to pass.
            Assert.True(home.Controller.LoginComplete);

            // An exception no code catches, as Unity's player loop logs it.
            Debug.LogException(new System.InvalidOperationException("Avatar buffer overrun"));

            // Exactly one report is expected, so the single exception must not be reported twice.
            Assert.True(RunUntil(() => server.ErrorReports().Length > 0));
            var report = server.ErrorReports().Single();
            Assert.Contains("Avatar buffer overrun", (string)report["subject"]);
            // The body has two spaces after the colon, and maker is the user that LoggedInBefore
            // adds.
            Assert.Contains("Reporting Username:  maker", (string)report["body"]);
            var popup = Object.FindObjectOfType<PopupException>();
            // The popup shows the same id that ExceptionHandler keeps.
            Assert.Contains("Error ID : " + ExceptionHandler.ExceptionId, Get<TextMeshProUGUI>(popup, "_exceptionId").text);
            Assert.Null(UserSessionPrefs.ActiveUser);
            Assert.Equal(UserSessionPrefs.UserRole.None, UserSessionPrefs.Role);
            // Besides logging the user out, the error path sets the time scale to 0.
            Assert.Equal(0f, Time.timeScale);
        }

        /// <summary>
        /// A user (maker, with a subscription) who logged in on an earlier start: the app has been
        /// opened and the session is stored.
        /// </summary>
        static string LoggedInBefore(ServerStandIn.WebServer server)
        {
            string makerId = server.AddUser("maker", "maker@example.com", "secret-pass");
            server.SetSubscription(makerId, isExpired: false, daysRemaining: 30);
            // This marks the app as opened before, so Home starts as it would on a later start.
            PrefsManager.instance.HasOpenedApp = true;
            // The local user is the server's record read back through JSON, so its id and fields
            // match the server's.
            var user = JsonUtility.FromJson<User>(server.Store.Find("user", makerId).ToJsonString());
            // The session comes from the server itself, so the stored login matches a session the
            // server holds.
            StoreSession(UserSessionPrefs.UserRole.Consumer, user, server.OpenSession(makerId));
            return makerId;
        }
    }
}
