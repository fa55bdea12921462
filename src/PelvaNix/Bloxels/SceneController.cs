/*
 * A scene-level singleton that, when it awakens, instantiates the app-dependency prefab if
 * AppStateManager.Instance is null. It does the same with the web-services prefab if
 * ServicesManager.Instance is null, so a scene can start with those managers missing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels
{
    public class SceneController : SingletonComponent<SceneController>, IDependencyManager
    {
        [Header("Scene Dependencies")]
        [SerializeField]
        private GameObject _appDependencyPrefab = null;
        [SerializeField]
        private GameObject _webServicesPrefab = null;

        public GameObject appDependencyPrefab { get { return _appDependencyPrefab; } }
        public GameObject webServicesPrefab { get { return _webServicesPrefab; } }

        public AppStateManager appStateManager { get { return AppStateManager.Instance; } }
        public ServicesManager servicesManager { get { return ServicesManager.Instance; } }

        protected override void AwakeInit()
        {
            base.AwakeInit();
            CheckDependencies();
        }

        protected override void HandleMultipleInstances()
        {
            // A duplicate controller destroys its entire GameObject, not just this component.
            Destroy(gameObject);
        }

        public void CheckDependencies()
        {
            // Each check is independent, so only a missing manager's prefab is instantiated.
            // InjectAppDependencies and InjectWebServices themselves create a new instance on
            // every call without checking.
            if (appStateManager == null)
                InjectAppDependencies();
            if (servicesManager == null)
                InjectWebServices();
        }

        public void InjectAppDependencies()
        {
            Instantiate(_appDependencyPrefab);
        }

        public void InjectWebServices()
        {
            Instantiate(_webServicesPrefab);
        }
    }
}
