// The logins on Home's screens, newer (Login/Controller's panels) and older (EduLoginController's),
// against the server stand-in: a teacher's email and password and classroom, a student's class code,
// name and PIN.
using System.Linq;
using System.Text.Json.Nodes;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Login;
using TMPro;
using UnityEngine;
using Xunit;
using static PelvaNix.Tests.Accounts.HomeScene;

namespace PelvaNix.Tests.Accounts
{
    public sealed class LoginTests : HomeFixture
    {
        [Fact]
        public void ATeacherLogsInWithEmailAndPasswordAndPicksAClassroom()
        {
            var server = StartServer();
            string teacherId = server.AddUser("teacher", "teacher@example.com", "right-pass", "educator");
            // The lock on the store keeps this edit of the user document from interleaving with
            // anything else that locks the same store.
            lock (server.Store)
            {
                // Each classroom document is deep-cloned because a JsonNode can belong to only one
                // parent, and the store already holds the originals.
                server.Store.Find("user", teacherId)["classrooms"] = new JsonArray(
                    server.Store.Classroom(server.AddClassroom("ABC123", "Art")).DeepClone(),
                    server.Store.Classroom(server.AddClassroom("XYZ789", "Maths")).DeepClone());
            }
            // An admin account shows the refusal of a role that is not an educator. The teacher's
            // wrong password, just after, shows the other error.
            server.AddUser("staff", "staff@example.com", "staff-pass", "admin");
            var home = OpenHome();

            home.ChooseLogin("_educatorLoginButton");
            var panel = home.SubmitEmailLogin("staff@example.com", "staff-pass");
            // RunUntil keeps stepping until the error text is non-empty. Assert.True fails if that
            // never happens.
            Assert.True(RunUntil(() => Get<TextMeshProUGUI>(panel, "_errorMessage").text != ""));
            Assert.Equal("This account type cannot log in here", Get<TextMeshProUGUI>(panel, "_errorMessage").text);

            home.SubmitEmailLogin("teacher@example.com", "wrong-pass");
            Assert.True(RunUntil(() => Get<TextMeshProUGUI>(panel, "_errorMessage").text != ""));
            Assert.Equal("Wrong login or password", Get<TextMeshProUGUI>(panel, "_errorMessage").text);

            home.SubmitEmailLogin("teacher@example.com", "right-pass");
            // CurrentPanel is null-checked because there may be no current panel while the login
            // request is still out.
            Assert.True(RunUntil(() => home.Controller.CurrentPanel?.GetComponent<ClassroomSelectPanel>() != null));
            var classrooms = home.Panel<ClassroomSelectPanel>();
            // Single throws unless exactly one item is named Maths, so it also checks that each
            // classroom is listed once.
            var maths = classrooms.GetComponentsInChildren<ClassroomSelectItem>().Single(item => item.Classroom.classname == "Maths");
            Click(maths, "_interactable");
            // Twenty frames are stepped between the pick and Next so the panel can take the
            // selection first.
            Engine.Step(20);
            Click(classrooms, "_nextButton");

            // LoginComplete is asserted with no wait, so clicking Next must finish the login in
            // that same call.
            Assert.True(home.Controller.LoginComplete);
            Assert.Equal(UserSessionPrefs.UserRole.Educator, UserSessionPrefs.Role);
            Assert.Equal(teacherId, UserSessionPrefs.ActiveUser._id);
            Assert.Equal("XYZ789", UserSessionPrefs.ClassCode);
            Assert.Equal(server.Store.Sessions[teacherId], PlayerPrefs.GetString(UserSessionPrefs.KEY_SECRET));
            // Contains is used because the classroom is stored serialized. Only its code is
            // matched.
            Assert.Contains("XYZ789", PlayerPrefs.GetString(UserSessionPrefs.KEY_CLASSROOM));
            Assert.Equal("teacher", Object.FindObjectOfType<HomeAccountBadge>().usernameText.text);
        }

        [Fact]
        public void OnTheOlderScreenATeacherLogsInAfterAWrongPasswordAndPicksAClassroom()
        {
            var server = StartServer();
            string teacherId = server.AddUser("teacher", "teacher@example.com", "right-pass", "educator");
            lock (server.Store)
            {
                server.Store.Find("user", teacherId)["classrooms"] = new JsonArray(server.Store.Classroom(server.AddClassroom("ABC123", "Art")).DeepClone());
            }
            server.AddUser("staff", "staff@example.com", "staff-pass", "admin");
            // This is set before the scene opens, so the older screen is built with the Chromebook
            // behaviour that the Enter step below uses.
            DeviceManager.isChromebook = true;
            var home = OpenHome(older: true);

            Click(home.EduLogin, "_educatorLoginButton");
            var login = home.EduLogin.eduTeacherLoginController;
            login.emailInput.text = "staff@example.com";
            login.passwordInput.text = "staff-pass";
            Click(login.nextButton);
            Assert.True(RunUntil(() => login.errorText.text != ""));
            Assert.Equal("This account type cannot log in here", login.errorText.text);
            // The refused admin login must leave no role and no stored secret behind.
            Assert.Equal(UserSessionPrefs.UserRole.None, UserSessionPrefs.Role);
            Assert.False(PlayerPrefs.HasKey(UserSessionPrefs.KEY_SECRET));

            login.emailInput.text = "teacher@example.com";
            login.passwordInput.text = "wrong-pass";
            Click(login.nextButton);
            Assert.True(RunUntil(() => login.errorText.text == "Wrong login or password"));
            // On a Chromebook, Enter in the password field sends one login.
            login.passwordInput.text = "right-pass";
            var requests = Object.FindObjectOfType<PelvaNix.Bloxels.EduWebservice.HttpRequestQueue>();
            // The queue is counted before Enter, so exactly one new request can be checked. For
            // example, 2 queued before means 3 after.
            int queued = requests.Count;
            // onSubmit is invoked directly, as pressing Enter in the field would raise it.
            login.passwordInput.onSubmit.Invoke(login.passwordInput.text);
            Assert.Equal(queued + 1, requests.Count);
            UIClassroomView art = null;
            // The assignment inside the lambda keeps the found view, so it can be clicked once the
            // classroom list shows.
            Assert.True(RunUntil(() => (art = Object.FindObjectOfType<UIClassroomView>()) != null));
            Click(art);

            Assert.Equal(UserSessionPrefs.UserRole.Educator, UserSessionPrefs.Role);
            Assert.Equal(teacherId, UserSessionPrefs.ActiveUser._id);
            Assert.Equal("ABC123", UserSessionPrefs.ClassCode);
            Assert.Equal("teacher", EduAccountBadge.Instance.usernameText.text);
            // A local scale of one shows the badge at full size after login.
            Assert.Equal(Vector3.one, EduAccountBadge.Instance.transform.localScale);
        }

        [Fact]
        public void AStudentEntersTheClassCodePicksTheirNameAndCreatesAPin()
        {
            var server = StartServer();
            // Ana has an empty password, so the PIN panel asks her to create one (checked by
            // "Create" below).
            string anaId = server.AddUser("ana", "", "", "student");
            // Bo has a PIN, and both students are in CLS123. The ids after the class name become
            // its members.
            server.AddClassroom("CLS123", "Art", server.AddUser("bo", "", "bo-pin", "student"), anaId);
            var home = OpenHome();

            home.ChooseLogin("_studentLoginButton");
            var codePanel = home.Panel<ClassCodePanel>();
            // NOPE12 matches no classroom code, which gives the "Not found" error.
            Type(codePanel, "_inputField", "NOPE12");
            Engine.Step(20);
            Click(codePanel, "_button");
            Assert.True(RunUntil(() => Get<TextMeshProUGUI>(codePanel, "_errorMessage").text != ""));
            Assert.Equal("Not found", Get<TextMeshProUGUI>(codePanel, "_errorMessage").text);

            Type(codePanel, "_inputField", "CLS123");
            Engine.Step(20);
            Click(codePanel, "_button");
            Assert.True(RunUntil(() => home.Controller.CurrentPanel?.GetComponent<StudentSelectPanel>() != null));
            var students = home.Panel<StudentSelectPanel>();
            Click(students.GetComponentsInChildren<StudentSelectItem>().Single(item => item.Student.username == "ana"), "_interactable");
            Engine.Step(20);
            Click(students, "_nextButton");
            Assert.True(RunUntil(() => home.Controller.CurrentPanel?.GetComponent<StudentPasswordPanel>() != null));
            var pinPanel = home.Panel<StudentPasswordPanel>();
            Assert.Contains("Create", Get<TextMeshProUGUI>(pinPanel, "_variableTextField").text);
            // Clicking the first slot gives the pad's presses somewhere to go.
            Click(Get<PinEntryInput[]>(pinPanel, "_inputFields")[0], "_interactable");
            var pad = pinPanel.GetComponentInChildren<NumberPad>();
            // These digits are saved as the PIN "3141", which is read back from the server's
            // passwords below.
            foreach (int digit in new[] { 3, 1, 4, 1 })
            {
                // The pad's buttons are read as 1 at index 0, so digit 3 clicks _buttons[2].
                Click(Get<UINumberButton[]>(pad, "_buttons")[digit - 1]);
            }
            Engine.Step(20);
            Click(pinPanel, "_nextButton");

            Assert.True(RunUntil(() => home.Controller.LoginComplete));
            Assert.Equal("3141", server.Store.Passwords[anaId]);
            Assert.Equal(UserSessionPrefs.UserRole.Student, UserSessionPrefs.Role);
            Assert.Equal(anaId, UserSessionPrefs.ActiveUser._id);
            Assert.Equal("CLS123", UserSessionPrefs.ClassCode);
            Assert.Equal("Art", Object.FindObjectOfType<HomeAccountBadge>().classroomNameText.text);
        }

        [Fact]
        public void OnTheOlderScreenAStudentTypesThePinOnThePadAndLogsOutTheirOtherSession()
        {
            var server = StartServer();
            string cyId = server.AddUser("cy", "", "1234", "student");
            server.AddClassroom("CLS123", "Art", cyId);
            // A session opened beforehand stands for cy being signed in elsewhere, which brings up
            // the log-out-others dialog.
            string otherSession = server.OpenSession(cyId);
            var home = OpenHome(older: true);

            var classPin = home.EduLogin.classPinEntryController;
            // The class code is written straight into the field's text instead of being typed.
            classPin.classroomPinEntry.pinEntryField.text = "CLS123";
            Click(classPin.nextButton);
            var pinEntry = home.EduLogin.eduPasswordEntryController;
            // This is a local function because the student is picked twice, before and after going
            // back.
            void PickCy()
            {
                EduUserGridLayoutItem cy = null;
                Assert.True(RunUntil(() => (cy = Object.FindObjectOfType<EduUserGridLayoutItem>()) != null));
                // Two frames are stepped so the found grid item can settle before its button is
                // clicked.
                Engine.Step(2);
                Click(cy.selfButton);
                Click(home.EduLogin.eduUserSelectController.nextButton);
                Assert.True(RunUntil(() => pinEntry.gameObject.activeInHierarchy));
                Engine.Step(2);
            }
            // Back to the class list and on again: the pad still types.
            PickCy();
            // The back button returns to the class list. The second PickCy checks that the pad
            // still types afterwards.
            Click(home.EduLogin.backButton);
            PickCy();

            // Each attempt clicks slot1 first, then the digits through the pad, then the private
            // nextButton.
            void EnterPin(params int[] digits)
            {
                Click(pinEntry.slot1);
                foreach (int digit in digits)
                {
                    Click(Get<UINumberButton[]>(pinEntry.numberPad, "_buttons")[digit - 1]);
                }
                Click(Get<UIButton>(pinEntry, "nextButton"));
            }
            EnterPin(1, 2, 3, 5);
            // 1235 differs from cy's 1234, so the screen shows "Invalid Password" and no session
            // is made.
            Assert.True(RunUntil(() => pinEntry.welcomePhrase.text == "Invalid Password"));
            EnterPin(1, 2, 3, 4);
            // logoutOthersDlg is a private field, so it is read through Get.
            var dialog = Get<UILogoutOthersDialog>(pinEntry, "logoutOthersDlg");
            Assert.True(RunUntil(() => dialog.gameObject.activeSelf));
            Click(dialog, "_continueButton");

            Assert.True(RunUntil(() => UserSessionPrefs.ActiveUser != null));
            Assert.Equal(UserSessionPrefs.UserRole.Student, UserSessionPrefs.Role);
            Assert.Equal(cyId, UserSessionPrefs.ActiveUser._id);
            // Continuing in the dialog replaces cy's earlier session on the server with a new
            // token.
            Assert.NotEqual(otherSession, server.Store.Sessions[cyId]);
            Assert.Equal("cy", EduAccountBadge.Instance.usernameText.text);
        }
    }
}
