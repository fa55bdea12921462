/*
 * Builds error reports as JSON and posts them to Front's incoming-messages endpoint. Both
 * SendToFront overloads format a message with BuildMessage and return the coroutine from
 * PostRequest, which does nothing until a MonoBehaviour starts it, as ExceptionHandler does. The
 * sender handle joins the error text with an MD5 hex digest of the stack trace.
 */
using PelvaNix.Bloxels.EduWebservice;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace PelvaNix.Bloxels.ErrorReporting
{
    public class FrontInterface
    {
        /// <summary>
        /// JsonUtility writes these field names as the JSON keys, so renaming a field changes the
        /// request body.
        /// </summary>
        [System.Serializable]
        private class FrontMessage
        {
            public string subject;
            public string body;
            public FrontSender sender;
        }

        [System.Serializable]
        private class FrontSender
        {
            public string name;
            public string handle;
        }

        /// <summary>
        /// Every call to GetMd5Hash uses this one static MD5 instance.
        /// </summary>
        static MD5 md5Hash = MD5.Create();
        private const string url = "https://api2.frontapp.com/channels/YOUR_CHANNEL_ID/incoming_messages";
        private const string front_key = "YOUR_FRONT_API_TOKEN";
        private static string BuildMessage(User user, HealthResponse healthResponse, string subject, string refGameId, string errorMessage, string stackTrace)
        {
            var sender = new FrontSender();
            // A null user fills all three user fields with "Not Logged In", and a null health
            // response gives "No health response".
            var resolvedUsername = (user == null) ? "Not Logged In" : user.username;
            var resolvedUserId = (user == null) ? "Not Logged In" : user._id;
            var resolvedEmail = (user == null) ? "Not Logged In" : user.email;
            var resolvedHealth = (healthResponse == null) ? "No health response" : healthResponse.message;

            sender.name = errorMessage;
            // The same error text and the same stack trace always give the same handle, so one
            // failure reported from several devices arrives from a single sender.
            sender.handle = errorMessage + GetMd5Hash(stackTrace);

            var frontMessage = new FrontMessage();
            frontMessage.subject = subject;
            frontMessage.sender = sender;
            // The body lists the error ID, user details, game ID, health result, device details,
            // app version, platform, reachability, active scene, message and stack trace, with a
            // blank line between entries.
            frontMessage.body = "Error ID: " + ExceptionHandler.ExceptionId.ToString() + "\n\n" + "Reporting Username:  " + resolvedUsername + "\n\n" + "Reporting Email:  " + resolvedEmail + "\n\n" + "Reporting UserId:  " + resolvedUserId + "\n\n" + "Reference Game Id:  " + refGameId + "\n\n" + "Health Ping:  " + resolvedHealth + "\n\n" + "Device Model:  " + SystemInfo.deviceModel + "\n\n" + "Device Name:  " + SystemInfo.deviceName + "\n\n" + "Device Type:  " + SystemInfo.deviceType.ToString() + "\n\n" + "App Version:  " + AppStateManager.Version + "\n\n" + "Platform:  " + Application.platform.ToString() + "\n\n" + "Internet Reachability:  " + Application.internetReachability.ToString() + "\n\n" + "Current Scene:  " + SceneManager.GetActiveScene().name + "\n\n" + "Error Message:  " + errorMessage + "\n\n" + "Stack Trace:\n" + stackTrace;

            return JsonUtility.ToJson(frontMessage);
        }

        public static IEnumerator SendToFront(User user, HealthResponse healthResponse, string subject, string refGameId, string errorMessage, string stackTrace)
        {
            var bodyJsonString = BuildMessage(user, healthResponse, subject, refGameId, errorMessage, stackTrace);
            return PostRequest(bodyJsonString);
        }

        public static IEnumerator SendToFront(User user, string refGameId, string subject, string message)
        {
            // The preemptive report passes no health response and an empty stack trace, so its
            // handle is the message followed by the MD5 digest of an empty string.
            var bodyJsonString = BuildMessage(user, null, subject, refGameId, message, string.Empty);
            return PostRequest(bodyJsonString);
        }

        private static IEnumerator PostRequest(string bodyJsonString)
        {
            UnityWebRequest www = new UnityWebRequest(url, "POST");

            byte[] jsonToSend = new System.Text.UTF8Encoding().GetBytes(bodyJsonString);
            www.uploadHandler = new UploadHandlerRaw(jsonToSend);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");
            www.SetRequestHeader("Authorization", "Bearer " + front_key);

            // The request is sent, and the coroutine ends without reading the result or the
            // response body.
            yield return www.SendWebRequest();
        }

        private static string GetMd5Hash(string input)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(UTF8Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so the 16-byte MD5 result gives a
                // 32-character string.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
    }
}
