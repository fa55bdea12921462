/*
 * Builds the JSON body for setting a student's password, with the one field password.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.EduWebservice {
    
    [Serializable]
    public class SetStudentPasswordRequest {

        public string password;

        public static string Json(string password) {
            var model = new SetStudentPasswordRequest() {
                password = password
            };
            return JsonUtility.ToJson(model);
        }

    }

}
