/*
 * Builds the given number of random backgrounds. For each one it wraps the background in metadata
 * owned by the active user, bumps the sync version and converts the server form to JSON. It throws
 * at once if no user session is active.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EduWebservice
{
    public class Stress : MonoBehaviour
    {
        // Generate count backgrounds
        public static void Backgrounds(int count)
        {
            if (!UserSessionPrefs.HasActiveSession())
            {
                throw new System.Exception("Cannot stress the server without a logged in user");
            }

            for (int i = 0; i < count; i++)
            {
                Background background = PelvaNix.Bloxels.DataStructures.Utilities.CreateRandomBackground();
                BackgroundMetaData meta = new BackgroundMetaData(UserSessionPrefs.ActiveUser?._id, background);

                meta.SyncVersion++;
                ServerBackground sb = new ServerBackground(meta, background);

                JsonUtility.ToJson(sb);
            }
        }
    }
}
