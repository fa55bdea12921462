/*
 * Shows a screenshot sprite through an old TV filter whose preset is cloned per instance at Awake.
 * Every frame, Update assigns four inspector-tunable values to the clone's static filter.
 * BeginChangeChannel fires an animator trigger, and Animator_NotifyChannelChanged relays the
 * change to OnChannelChanged listeners. Enable and Disable toggle the filter's GameObject.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.PlayAndShare {
[RequireComponent(typeof(Animator))]
public sealed class ScreenshotCrtRenderer : MonoBehaviour {
    #region FIELDS
    [SerializeField]
    OLDTVFilter3 _filterController = default;

    [SerializeField]
    OLDTVPreset _tvFilterPreset = default;

    [SerializeField, HideInInspector]
    Animator _animator = default;

    const string _CHANGE_CHANNEL_TRIGGER = "changeChannel";


    /// <summary>
    /// Readonly, so listeners can subscribe but the event object itself cannot be replaced.
    /// </summary>
    public readonly UnityEvent OnChannelChanged = new UnityEvent();
    #endregion


    [SerializeField]
    SpriteRenderer _screenshotSpriteRenderer = default;

    #region METHODS
    /// <summary>
    /// Editor-time hook that caches the Animator guaranteed by RequireComponent into the hidden
    /// serialized field.
    /// </summary>
    void Reset()
    {
        _animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Copies the preset asset's serialized fields into a fresh instance through a JSON round trip
    /// and gives that copy to the filter. Because _tvFilterPreset is reassigned as well, Update's
    /// assignments go to the copy and not to the asset.
    /// </summary>
    void Awake()
    {
        var instance = ScriptableObject.CreateInstance<OLDTVPreset>();
        JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(_tvFilterPreset), instance);

        instance.name = _tvFilterPreset.name + " (Clone)";
        _filterController.preset = _tvFilterPreset = instance;
    }

    [Range(0f, 1f)]
    public float magnitude;
    [Range(-1.5f, 1.5f)]
    public float scale;
    [Range(-1f, 1f)]
    public float offset;
    [Range(0f, 1f)]
    public float dirtMagnitude;

    void Update()
    {
        var filter = _tvFilterPreset.staticFilter;
        filter.staticMagnitude = magnitude;
        filter.staticScale = scale;
        filter.staticOffset = offset;
        filter.dirtMagnitude = dirtMagnitude;
    }

    public void Enable()
    {
        _filterController.gameObject.SetActive(true);
    }

    public void Disable()
    {
        _filterController.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the channel-change animation; OnChannelChanged fires only when
    /// Animator_NotifyChannelChanged is called.
    /// </summary>
    public void BeginChangeChannel()
    {
        _animator.SetTrigger(_CHANGE_CHANNEL_TRIGGER);
    }

    public void Animator_NotifyChannelChanged()
    {
        OnChannelChanged?.Invoke();
    }


    public void SetSprite(Sprite sprite)
    {
        _screenshotSpriteRenderer.sprite = sprite;
    }
    #endregion
}
}
