/*
 * Calls LateFixedUpdate on the InterpolatedTransform2D cached in Awake once per physics step.
 */
using UnityEngine;

namespace PelvaNix.Platformer2D
{
	public class InterpolatedTransformUpdater2D : MonoBehaviour
	{
		#region Members
		private InterpolatedTransform2D m_interpolatedTransform;

		private void Awake()
		{
			m_interpolatedTransform = GetComponent<InterpolatedTransform2D>();
		}

		private void FixedUpdate()
		{
			m_interpolatedTransform.LateFixedUpdate();
		}
		#endregion Members
	}
}
