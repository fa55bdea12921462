/*
 * Base fields that every server record shares: its id and its timestamps.
 */
using System;

namespace PelvaNix.Bloxels.EduWebservice {
    
    [Serializable]
    public abstract class ServerModel {

        public string _id;
        public DateTime updatedAt;
        public DateTime createdAt;

    }

}
