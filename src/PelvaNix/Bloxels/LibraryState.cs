/*
 * Holds a shared asset loaded on first access from a fixed Resources path. Reset currently does
 * nothing and runs on both enable and disable.
 */
using UnityEngine;

namespace PelvaNix.Bloxels
{
    [CreateAssetMenu(menuName = "PelvaNix/Bloxels/LibraryState")]
    public class LibraryState : ScriptableObject
    {
        private static LibraryState _instance;

        public static LibraryState Instance
        {
            get
            {
                // Resources.Load returns null when no asset exists at that path, so the field
                // stays null and each access tries again.
                if (_instance == null)
                    _instance = LoadStateFromResources();

                return _instance;
            }
        }

        private static LibraryState LoadStateFromResources()
        {
            return Resources.Load<LibraryState>($"ScriptableObjects/LibraryState");
        }

        void OnEnable()
        {
            Reset();
        }

        void OnDisable()
        {
            Reset();
        }

        public void Reset()
        {
        }
    }
}
