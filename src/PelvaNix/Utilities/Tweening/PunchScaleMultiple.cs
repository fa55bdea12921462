/*
 * Plays one punch-scale animation on a dummy transform and copies the dummy's scale to every
 * transform in a list on each update, so they all pulse together. It always blocks input while
 * playing.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Utilities.Tweening
{
    public sealed class PunchScaleMultiple : RecyclableTween
    {
        Vector3 _punch;

        Transform _dummyTransform;

        TweenCallback _handleUpdate;

        List<Transform> _transforms;

        public PunchScaleMultiple(Transform dummyTransform, Vector3 endvalue, List<Transform> tweenTransforms) : base(true)
        {
            _punch = endvalue;

            _dummyTransform = dummyTransform;
            // The list is kept by reference, so transforms added to it or removed from it later
            // are picked up on the next update.
            _transforms = tweenTransforms;

            _handleUpdate = UpdateAllTransforms;

            tween = dummyTransform
                .DOPunchScale(_punch, 1, 5, 0)
                .OnUpdate(_handleUpdate)
                .Pause();

            FinishTweenInitialization();
        }

        void UpdateAllTransforms()
        {
            var newScale = _dummyTransform.localScale;
            foreach (var transform in _transforms)
                transform.localScale = newScale;
        }
    }
}
