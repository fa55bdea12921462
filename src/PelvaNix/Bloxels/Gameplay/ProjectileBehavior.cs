/*
 * Fires the entity's projectile launcher on a repeating timer driven by the entity's fixed-update
 * group. The launcher's enable and disable events switch this component on and off. That in turn
 * starts and stops the timer through OnEnable and OnDisable.
 */
namespace PelvaNix.Bloxels.Gameplay
{
	using UnityEngine;
	using Utilities.Time;
	using Utilities.Variables;

	[RequireComponent(typeof(EnemyEntity))]
	[RequireComponent(typeof(ProjectileLaunchController))]
	public sealed class ProjectileBehavior : EnemyBehavior
	{
		[SerializeField]
		[HideInInspector]
		private EnemyEntity _enemyEntity;

		[SerializeField]
		[HideInInspector]
		private ProjectileLaunchController _launchController;

		[SerializeField]
		private FloatReference _firingInterval;

		private SimpleManagedFixedUpdateTimer _firingTimer;

		private void OnEnable()
		{
			_firingTimer.Start(-1f);
		}

		private void OnDisable()
		{
			_firingTimer.Stop();
		}

		private void OnDestroy()
		{
			// The listeners and the timer are released here, matching the subscriptions made in
			// Initialization.
			_launchController.OnLaunchEnabled.RemoveListener(ProjectileBehavior_HandleLauncherEnabled);
			_launchController.OnLaunchDisabled.RemoveListener(ProjectileBehavior_HandleLauncherDisabled);
			_firingTimer.Dispose();
		}

		private void ProjectileBehavior_HandleLauncherEnabled()
		{
			enabled = true;
		}

		private void ProjectileBehavior_HandleLauncherDisabled()
		{
			enabled = false;
		}

		protected override void Initialization()
		{
			base.Initialization();

			// Initialization runs from Awake, so the timer exists before OnEnable first starts it.
			// FireProjectile is the callback invoked on each firing interval.
			_firingTimer = new SimpleManagedFixedUpdateTimer(_enemyEntity.FixedUpdateGroup, unityTime, _firingInterval, FireProjectile, true);
			_launchController.OnLaunchEnabled.AddListener(ProjectileBehavior_HandleLauncherEnabled);
			_launchController.OnLaunchDisabled.AddListener(ProjectileBehavior_HandleLauncherDisabled);
		}

		private void FireProjectile()
		{
			_launchController.Launch();
		}
	}
}
