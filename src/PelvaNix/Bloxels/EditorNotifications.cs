namespace PelvaNix.Bloxels
{
	#region Interfaces

	public delegate void HandleTestStateChange();

	/// <summary>
	/// Provides core functionality for Gameplay Test.
	/// </summary>
	public interface ITestGameplayController
	{
		/// <summary>
		/// Each phase has a start and a Complete event, so listeners can act before and after a
		/// transition.
		/// </summary>
		event HandleTestStateChange OnTestEnter;
		event HandleTestStateChange OnTestEnterComplete;
		event HandleTestStateChange OnTestExit;
		event HandleTestStateChange OnTestExitComplete;
	}

	#endregion
}
