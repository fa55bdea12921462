/*
 * Static session state for the signed-in user, mirrored into PlayerPrefs. The static constructor
 * restores role, user, class code, classroom and secret key on first use of the class; the
 * Serialize methods update a field and its stored value together; the Has checks decide from the
 * role which keys a session needs; and Logout deletes the session keys and resets the fields.
 * Pending transaction IDs live under their own key, which Logout leaves in place.
 */
using UnityEngine;
using System.Collections.Generic;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;


namespace PelvaNix.Bloxels
{
    public static class UserSessionPrefs
    {
        /// <summary>
        /// Stored as its integer value, so reordering or inserting members changes the meaning of
        /// roles already saved.
        /// </summary>
        public enum UserRole
        {
            None,
            Educator,
            Student,
            Consumer,
            Guest,
            ConsumerTrial

        }
        public static UserRole Role = UserRole.None;
        public static User ActiveUser = null;
        public static User CachedUserForFrontMessage;

        public const string KEY_ROLE = "userrole";
        public const string KEY_USER = "user";
        public const string KEY_CLASSCODE = "classcode";
        public const string KEY_CLASSROOM = "classroom";
        public const string KEY_SECRET = "apikey";
        public const string KEY_TRANSACTION = "transaction";

        public const string GUEST_USERNAME = "Guest";
        public const string GUEST_EMAIL = "guest@guest-account.example";
        public const string GUEST_PW = "GUEST_PASSWORD_PLACEHOLDER";

        public static Classroom Classroom = null;
        public static Dictionary<string, Badge> BadgesForClassroom;
        public static string ClassCode = null;
        public static string SecretKey = null;

        public static bool IsGuest { get { return Role == UserRole.Guest; } }

        static UserSessionPrefs()
        {
            // A stored role of zero or more means a session was saved; the user is then rebuilt
            // from its JSON and a cached clone is kept.
            if (PlayerPrefs.HasKey(KEY_ROLE) && PlayerPrefs.GetInt(KEY_ROLE, -1) > -1)
            {
                Role = (UserRole)PlayerPrefs.GetInt(KEY_ROLE);
                ActiveUser = new User();
                JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(KEY_USER), ActiveUser);
                CachedUserForFrontMessage = ActiveUser.Clone();
            }
            ClassCode = TryGetKey(KEY_CLASSCODE);
            if (PlayerPrefs.HasKey(KEY_CLASSROOM) && !string.IsNullOrEmpty(PlayerPrefs.GetString(KEY_CLASSROOM)))
            {
                Classroom = new Classroom();
                JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(KEY_CLASSROOM), Classroom);
                // A saved class code wins; the classroom's own code fills in only when none was
                // stored.
                if (string.IsNullOrEmpty(ClassCode))
                {
                    ClassCode = Classroom.code;
                }
            }
            SecretKey = TryGetKey(KEY_SECRET);
        }

        /// <summary>
        /// Returns null for an absent key so callers can tell missing apart from empty.
        /// </summary>
        private static string TryGetKey(string key)
        {
            if (PlayerPrefs.HasKey(key))
            {
                return PlayerPrefs.GetString(key);
            }
            return null;
        }

        // Client callable apis -------------

        public static void SerializeUserSession(User user)
        {
            ActiveUser = user;
            PlayerPrefs.SetString(KEY_USER, JsonUtility.ToJson(ActiveUser));
            PlayerPrefs.Save();
            CachedUserForFrontMessage = ActiveUser.Clone();
            PrefsManager.LastKnownEmail = user.email;
        }

        public static void SerializeUserRole(UserRole role)
        {
            Role = role;
            // Save writes the prefs to disk immediately rather than waiting for application quit.
            PlayerPrefs.SetInt(KEY_ROLE, (int)Role);
            PlayerPrefs.Save();
        }

        public static void SerializeClassroom(Classroom classroom)
        {
            Classroom = classroom;
            // Writes the class code under its own key too, keeping ClassCode and the classroom in
            // step.
            SerializeClassCode(classroom.code);
            PlayerPrefs.SetString(KEY_CLASSROOM, JsonUtility.ToJson(classroom));
            PlayerPrefs.Save();
        }

        public static void SerializeClassCode(string code)
        {
            ClassCode = code;
            PlayerPrefs.SetString(KEY_CLASSCODE, ClassCode);
            PlayerPrefs.Save();
        }

        public static void SerializeSecretKey(string key)
        {
            SecretKey = key;
            PlayerPrefs.SetString(KEY_SECRET, key);
        }

        public static void SerializeAvatar(DataStructures.Frame frame)
        {
            // Needs an active user; the avatar is saved by rewriting the whole user record.
            ActiveUser.avatar = frame;
            SerializeUserSession(ActiveUser);
        }

        public static void SerializeTransaction(string transactionId)
        {
            PlayerPrefs.SetString(KEY_TRANSACTION, transactionId);
        }

        public static string GetTransactionID()
        {
            return TryGetKey(KEY_TRANSACTION);
        }

        /// <summary>
        /// A stored transaction ID marks one not yet completed; CompleteTransaction deletes it.
        /// </summary>
        public static bool ShouldCompleteTransaction()
        {
            return PlayerPrefs.HasKey(KEY_TRANSACTION);
        }

        public static void CompleteTransaction()
        {
            PlayerPrefs.DeleteKey(KEY_TRANSACTION);
        }

        public static AccountBadge GetAccountBadge()
        {
            if (!HasActiveSession())
            {
                return AccountBadge.InvalidAccountBadge;
            }

            // Classroom can be null even in an active session, since only a class code is
            // required.
            return new AccountBadge(Classroom?.classname, ActiveUser?.username, ActiveUser?.avatar);
        }

        public static bool HasActiveSession()
        {
            // Example: a Student with a secret key but no class code fails; a Guest needs neither
            // key nor code; a Consumer needs only the secret key.
            return ActiveUser != null && HasValidationKeysIfNeeded() && HasClassCodeIfNeeded();
        }

        public static bool HasActiveEduSession()
        {
            return HasActiveSession() && (Role == UserRole.Educator || Role == UserRole.Student);
        }

        public static bool HasValidationKeysIfNeeded()
        {
            return (Role == UserRole.Guest || Role == UserRole.None || !string.IsNullOrEmpty(SecretKey));
        }

        public static bool HasClassCodeIfNeeded()
        {
            return !((Role == UserRole.Educator || Role == UserRole.Student) && string.IsNullOrEmpty(ClassCode));
        }

        public static string GetTypeString()
        {
            string type = "all";
            // Educator gives "educator", Student "student" and ConsumerTrial "consumertrial";
            // None, Consumer and Guest give "all".
            if (Role != UserRole.None && Role != UserRole.Consumer && Role != UserRole.Guest)
            {
                type = Role.ToString().ToLower();
            }
            return type;
        }

        public static void Logout()
        {
            Debug.Log("Logout");
            PlayerPrefs.DeleteKey(KEY_ROLE);
            PlayerPrefs.DeleteKey(KEY_USER);
            PlayerPrefs.DeleteKey(KEY_CLASSROOM);
            PlayerPrefs.DeleteKey(KEY_CLASSCODE);
            PlayerPrefs.DeleteKey(KEY_SECRET);
            Role = UserRole.None;
            ActiveUser = null;
            ClassCode = null;
            Classroom = null;
            BadgesForClassroom = null;
            // Besides prefs and fields, logout also clears queued service jobs and shuts down the
            // message service.
            SingletonComponent<ServicesManager>.Instance.ClearJobs();
            SingletonComponent<ServicesManager>.Instance.MessageService.Shutdown();
        }
    }

}
