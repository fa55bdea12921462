/*
 * Record of a store purchase and the account it is bound to.
 */
using System;

namespace PelvaNix.Bloxels.EduWebservice
{

    [Serializable]
    public sealed class Transaction : ServerModel
    {

        public string store;
        public string transactionId;
        public string productId;
        public string boundAccount;
        
    }

}
