using UnityEngine;

namespace PelvaNix.Bloxels
{
	/// <summary>
	/// A scene controller that puts the navigation menu and the button opening it into its canvas.
	/// </summary>
	public interface INavMenuListener
	{
		UINavMenu NavMenu { get; }
		void InstantiateNavMenu(GameObject prefab, Transform container);
	}
}
