/*
 * Defines an off/on switch and four visibility states.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels
{
	public enum Switch
	{
		OFF,
		ON
	}

	public enum Visibility {
		Visible,
		Hidden,
		Collapsed,
		Expanded
	}
}
