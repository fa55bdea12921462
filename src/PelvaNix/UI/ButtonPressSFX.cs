/*
 * Plays one clip through SoundManager.PlayOneShot on each pointer click; SetAudioClip replaces the
 * clip at runtime.
 */
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

namespace PelvaNix.UI
{
    public class ButtonPressSFX : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private AudioClip _pressSfx;

        public void SetAudioClip(AudioClip clip)
        {
            _pressSfx = clip;
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            SoundManager.PlayOneShot(_pressSfx);
        }

    }
}
