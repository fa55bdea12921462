namespace PelvaNix.Utilities.Time
{
    /// <summary>
    /// The engine's clock read once per step (by UnityCacheUpdater) and shared, so that the many
    /// managed objects read plain fields rather than the engine each time.
    /// </summary>
    public sealed class UnityTimeCache
    {
        private static UnityTimeCache _instance;

        public static UnityTimeCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UnityTimeCache();
                    _instance.SetToCurrentUnityTime();
                }
                return _instance;
            }
        }

        public float time;
        public float deltaTime;
        public float fixedTime;
        public float fixedDeltaTime;

        public void SetToCurrentUnityTime()
        {
            Update();
            FixedUpdate();
        }

        public void Update()
        {
            time = UnityEngine.Time.time;
            deltaTime = UnityEngine.Time.deltaTime;
        }

        public void FixedUpdate()
        {
            fixedTime = UnityEngine.Time.fixedTime;
            fixedDeltaTime = UnityEngine.Time.fixedDeltaTime;
        }
    }
}
