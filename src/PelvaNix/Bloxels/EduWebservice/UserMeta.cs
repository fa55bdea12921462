/*
 * Short public profile of a user, which can be turned into a partial User.
 */
using System;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EduWebservice {

    [Serializable]
    public class UserMeta : ServerModel {
        public string username;
        public string status;
        public Frame avatar;
        /// <summary>
        /// Copies only the id, username, status and avatar; timestamps and all other User fields
        /// stay at their defaults.
        /// </summary>
        public User AsUser() {
            return new User {
                _id = _id,
                username = username,
                status = status,
                avatar = avatar
            };
        }
    }

}
