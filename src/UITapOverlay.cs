/*
 * A sealed UIInteractable whose Awake only runs the base Awake.
 */
using UnityEngine;

public sealed class UITapOverlay : UIInteractable
{
    protected override void Awake()
    {
        base.Awake();
    }
}
