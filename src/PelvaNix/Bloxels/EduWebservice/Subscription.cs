/*
 * Subscription state of an account, with the same four fields repeated in ActiveCode.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.EduWebservice
{

    [Serializable]
    public sealed class Subscription : ServerModel
    {
        public bool isTrial;
        public bool isLifetimeMembership;
        public bool isExpired;
        public int daysRemaining;

        /// <summary>
        /// Null if the server sends no activation code.
        /// </summary>
        public ActiveCode activeCode;

        [Serializable]
        public sealed class ActiveCode
        {
            public bool isTrial;
            public bool isLifetimeMembership;
            public bool isExpired;
            public int daysRemaining;
        }

    }

}
