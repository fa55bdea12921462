// Stands in for Unity's UnityEngine.AudioClip, AudioSource and UnityEngine.Audio.AudioMixerGroup:
// plain, they keep the clip, the playing state and the one-shot clips played; no sound is made.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }

    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    /// <summary>Keeps clip, volume, state and one-shot clips; a played clip counts as playing for its length in game time.</summary>
    public partial class AudioSource : Behaviour
    {
        float m_StartedAt = -1f;
        bool m_Paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float time { get; set; }
        /// <summary>Stand-in's own: the clips given to PlayOneShot, in order.</summary>
        public List<AudioClip> oneShots { get; } = new List<AudioClip>();
        public bool isPlaying =>
            !m_Paused && m_StartedAt >= 0f && clip != null && (loop || Time.time - m_StartedAt < clip.length / Math.Max(0.01f, Math.Abs(pitch)));

        public void Play() { m_StartedAt = Time.time; m_Paused = false; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip clip) => oneShots.Add(clip);
        public void PlayOneShot(AudioClip clip, float volumeScale) => oneShots.Add(clip);
        public void Stop() { m_StartedAt = -1f; m_Paused = false; }
        public void Pause() => m_Paused = true;
        public void UnPause() => m_Paused = false;
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object
    {
    }
}
