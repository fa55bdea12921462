/*
 * Static fields holding shared speed values; the graded ones decrease from speedSlowAsCrap down to
 * speedFast.
 */
using UnityEngine;

public class UIAnimationManager
{
    public static float heroPatrolSpeed = 4;
    public static float speedSlowAsCrap = 1;
    public static float speedSlow = 0.5f;
    public static float speedMedium = 0.25f;
    public static float speedFast = 0.1f;

    public static float playerShrinkSpeed = 2;
}
