/*
 * Direct message between users. It has status constants, a creation time kept as a string and
 * parsed on demand, and a helper that builds the JSON body for sending a message.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.EduWebservice {

    [Serializable]
    public class UserMessage {

        public const string STATUS_NEW = "new";
        public const string STATUS_READ = "read";
        public const string STATUS_DELETED = "deleted";
        /// <summary>
        /// This limit is not checked anywhere in this class.
        /// </summary>
        public const int MAX_CHARACTERS = 200;

        public string _id;
        public string toUserId;
        public string fromUserId;
        public string fromUsername;
        public string message;
        public string status;
        public string createdAt;

        /// <summary>
        /// If createdAt does not parse, the current time is used and written back into createdAt,
        /// so later reads parse that value instead of moving to a new current time.
        /// </summary>
        public DateTime CreatedAtDateTime {
            get {
                if (!DateTime.TryParse(createdAt, out var dateTime)) {
                    dateTime = DateTime.Now;
                    createdAt = dateTime.ToString();
                }
                return dateTime;
            }
        }

        /// <summary>
        /// _id and createdAt are left unset in this body.
        /// </summary>
        public static string Json(string toUserId, string fromUserId, string fromUsername, string message, string status) {
            var model = new UserMessage {
                toUserId = toUserId,
                fromUserId = fromUserId,
                fromUsername = fromUsername,
                message = message,
                status = status
            };
            
            return JsonUtility.ToJson(model);
        }

    }

}
