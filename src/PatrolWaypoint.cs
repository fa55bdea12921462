/*
 * Holds per-waypoint stop settings: a chance to stop, a base stop time and its variation.
 */
using UnityEngine;

public class PatrolWaypoint : MonoBehaviour
{
    [Header("Better to do psuedo random, then not random at all")]
    public float StopProbability = .50f;
    public float StopDuration = 3;
    public float StopDurationVariation = 2;
}
