/*
 * Builds the JSON body for an account update holding the email and username.
 */
using UnityEngine;
using System;

namespace PelvaNix.Bloxels.EduWebservice
{
    
    [Serializable]
    public class UpdateAccountInfoRequest
    {

        public string email;
        public string username;

        public static string Json(string email, string username) {

            // Empty strings become null, so empty and null input give the same body.
            email = string.IsNullOrEmpty(email) ? null : email;
            username = string.IsNullOrEmpty(username) ? null : username;

            var model = new UpdateAccountInfoRequest {
                email = email,
                username = username
            };
            
            return JsonUtility.ToJson(model);
        }

    }

}
