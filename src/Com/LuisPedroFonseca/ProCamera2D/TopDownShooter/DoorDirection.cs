/*
 * Lists four directions as a plain enum, where Left is 0 and Down is 3.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

namespace Com.LuisPedroFonseca.ProCamera2D.TopDownShooter
{
	public enum DoorDirection { Left, Right, Up, Down }
}
