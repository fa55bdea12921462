/*
 * Account model as received from the server. It keeps a badge lookup keyed by file name, which is
 * rebuilt after Unity deserialization and again after UpdateBadges. CreateGuest builds a local
 * guest account, and Clone makes a shallow copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EduWebservice
{

    [Serializable]
    public sealed class User : ServerModel, ISerializationCallbackReceiver
    {
        public string username;
        public string status;
        public string[] activationCodes;
        public string email;
        public Frame avatar;
        public Classroom[] classrooms;
        public Badge[] badges;
        [NonSerialized]
        public Dictionary<string, Badge> badgeLookup;

        public Subscription Subscription { get; set; }

        public void UpdateBadges(Badge[] badges) {

            // Clone gives a new array that holds the same Badge objects, and a null badges
            // argument throws here. The lookup is rebuilt right away to match the new array.
            this.badges = badges.Clone() as Badge[];

            OnAfterDeserialize();

        }

        public void OnAfterDeserialize() {
            // Null badges leaves any earlier lookup as it was.
            if (badges == null) return;
            badgeLookup = new Dictionary<string, Badge>(badges.Length);
            foreach (var b in badges) {
                // If two badges share a fileName, the later one wins.
                badgeLookup[b.fileName] = b;
            }
        }

        public void OnBeforeSerialize() {

        }

        /// <summary>
        /// Guest timestamps use local time, status is "active", and classrooms and badges stay
        /// null, so badgeLookup also stays null.
        /// </summary>
        public static User CreateGuest(string id, string guestUsername, string guestEmail, Frame guestAvatar) {
        
            return new User {
                _id = id,
                createdAt = DateTime.Now,
                updatedAt = DateTime.Now,
                username = guestUsername,
                status = "active",
                activationCodes = null,
                email = guestEmail,
                avatar = guestAvatar,
                classrooms = null,
                badges = null
            };
            
        }

        public override string ToString() {
            return "Username : " + username + " - _id : " + _id + " - status : " + status + " - email : " + email;    
        }

        /// <summary>
        /// Shallow copy: arrays and avatar are shared with the original, while Subscription and
        /// badgeLookup are not copied and stay null in the clone.
        /// </summary>
        public User Clone() {

            return new User {

                _id = _id,
                createdAt = createdAt,
                updatedAt = updatedAt,
                username = username,
                status = status,
                activationCodes = activationCodes,
                email = email,
                avatar = avatar,
                classrooms = classrooms,
                badges = badges

            };
        }

    }

}
