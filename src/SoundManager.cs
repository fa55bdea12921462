/*
 * Central audio hub reached through a singleton Instance. It holds the clips and audio sources
 * assigned in the inspector, restores saved music and effect volumes at startup, and plays
 * effects, loops, projectile sounds, progress tones and music. Effects go through PlaySound's
 * three-source rotation or through one-shot calls. Named UI sounds travel from a SoundEvent to a
 * configured SoundClip value and then to the matching AudioClip field. The music methods share one
 * volume tween, and PlayMusic, FadeOutMusic and StopMusic kill it first so two fades never fight
 * over the music source's volume.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;
using PelvaNix.Platformer2D;

/// <summary>
/// PlaySoundClip has no case for none, so choosing it plays nothing. Any value added here also
/// needs a case in that switch and a matching AudioClip field.
/// </summary>
public enum SoundClip
{
    none,
    boardFound,
    buyA,
    cameraOpen,
    cameraSuccess,
    cameraTrack,
    cancelA,
    confirmA,
    confirmB,
    confirmC,
    drawOnBoard,
    editorPlay,
    eraser,
    flip,
    paste,
    pause,
    popA,
    popB,
    popC,
    publish,
    slideA,
    sweepA,
    sweepB,
    trash
}

public class SoundManager : SingletonComponent<SoundManager> 
{
    [Header("Audio Sources")]
    public AudioSource sfxPlayer;
    public AudioSource sfxPlayerBackup1;
    public AudioSource sfxPlayerBackup2;
    /// <summary>
    /// Used only by the static projectile methods. The sfxVolume setter doesn't touch it, so its
    /// volume stays as set in the inspector.
    /// </summary>
    [SerializeField] private AudioSource sfxPlayerProjectiles;
    /// <summary>
    /// PlayProgressSound restarts this source on every call, so a new tone cuts off the previous
    /// one instead of overlapping it.
    /// </summary>
    public AudioSource progressBarPlayer;
    public AudioSource musicPlayer;
    public AudioSource loopingSFXPlayer;

    [Space]
    [Header("Events")]
    public SoundClip eventButtonUniversalA;
    public SoundClip eventButtonUniversalB;
    public SoundClip eventButtonUniversalC;
    public SoundClip eventPopUniversalA;
    public SoundClip eventPopUniversalB;
    public SoundClip eventPopUniversalC;
    public SoundClip eventSliderPressed;
    public SoundClip eventEditorSwitchSubMode;
    public SoundClip eventDrawerSlide;
    public SoundClip eventErase;
    public SoundClip eventTrash;

    public SoundClip eventEditorPlay;
    public SoundClip eventColorSwatchChanged;

    [Space]
    [Header("SFX - UI")]
    public AudioClip boardFound;
    public AudioClip buyA;
    public AudioClip cameraOpen;
    public AudioClip cameraSuccess;
    public AudioClip cameraTrack;
    public AudioClip cameraShutter;
    public AudioClip cancelA;
    public AudioClip confirmA;
    public AudioClip confirmB;
    public AudioClip confirmC;
    public AudioClip drawOnBoard;
    public AudioClip editorPlay;
    public AudioClip eraser;
    public AudioClip flip;
    public AudioClip paste;
    public AudioClip pause;
    public AudioClip popA;
    public AudioClip popB;
    public AudioClip popC;
    public AudioClip publish;
    public AudioClip slideA;
    public AudioClip sweepA;
    public AudioClip sweepB;
    public AudioClip iViewShow;
    public AudioClip iViewHide;
    public AudioClip trash;
    public AudioClip bell0;
    public AudioClip bell1;
    public AudioClip bell2;
    public AudioClip bell3;
    public AudioClip bell4;
    public AudioClip bell5;
    public AudioClip bell6;
    /// <summary>
    /// UIProgressBar.Increment indexes this array by the element it just lit, so it needs at least
    /// as many entries as that bar has elements.
    /// </summary>
    public AudioClip[] captureTones;
    
    [Space]
    [Header("SFX - Challenges")]
    public AudioClip boardRefresh;
    public AudioClip challengeUnlock;
    public AudioClip boardWobble;
    public AudioClip challengeComplete;
    public AudioClip coinIncrement;
    public AudioClip coinReward;
    public AudioClip gameboardUnlock;
    public AudioClip menuPopup;
    public AudioClip verifySuccess;
    public AudioClip megaTileUnlock;
    public AudioClip whip;
    public AudioClip magicAppear;
    public AudioClip appearance;

    [Space]
    [Header("SFX - Gameplay")]
    public AudioClip destructSFX;
    public AudioClip enemyHitSFX;
    public AudioClip enemyProjectile;
    public AudioClip enemyDeath;
    public AudioClip npcBubbleSFX;
    public AudioClip laser;
    public AudioClip playerJump;
    public AudioClip playerDoubleJump;
    public AudioClip playerLand;
    public AudioClip playerHit;
    public AudioClip playerHit2;
    public AudioClip powerUpSFX;
    public AudioClip powerUpHealthSFX;
    public AudioClip powerUpShrinkSFX;
    public AudioClip powerUpUnshrinkSFX;
    public AudioClip endInvincibilitySFX; //Ends mega tile invincibility. FIRST INSTANCE
    public AudioClip coinSFX;
    public AudioClip specialItemKeySFX;
    public AudioClip bombThrow;
    public AudioClip bombSFX;
    public AudioClip jetpackThrustSFX;
    public AudioClip jetpackIdleSFX;
    public AudioClip gameWin;
    public AudioClip gameLose;
    public AudioClip playerDeath;
    public AudioClip playerDeathJingle;
    public AudioClip checkpointActivated;
    public AudioClip doorUnlockSFX;

    [Space]
    [Header("Music - UI")]
    public AudioClip editorMusic;
    public AudioClip captureMusic;
    public AudioClip captureShutter;
    public AudioClip canvasMusic;

    [Space]
    [Header("Music - Gameplay")]
    [SerializeField] private AudioClip DefaultGameplayMusic;

    public Dictionary<SFX, AudioClip> sfx;
    
    [Space]
    [Header("Settings")]
    [HideInInspector] public AudioMixerGroup sfxGroup;
    [HideInInspector] public AudioMixerGroup musicGroup;
    /// <summary>
    /// PlayMusic compares against this to avoid restarting a track that is already playing.
    /// StopMusic sets it to null so the next PlayMusic call starts fresh.
    /// </summary>
    [HideInInspector] public AudioClip currentActiveMusic;

    public float invincibilityPitchAdjust = 1.25f;

    /// <summary>
    /// Used by AwakeInit only when no preference has been stored yet.
    /// </summary>
    public static float defaultSFXVolume = 0.8f;
    public static float defaultMusicVolume = 0.6f;

    /// <summary>
    /// AwakeInit parses straight into this backing field and then sets the player volume itself,
    /// doing the same work as the setter.
    /// </summary>
    private float _musicVolume;
    public float musicVolume
    {
        get { return _musicVolume; }
        set
        {
            _musicVolume = value;
            musicPlayer.volume = _musicVolume;
        }
    }

    private float _sfxVolume;
    public float sfxVolume
    {
        get { return _sfxVolume; }
        // Only the three rotating effect sources follow this value. The projectile, progress and
        // looping sources keep their own volumes.
        set
        {
            _sfxVolume = value;
            sfxPlayer.volume = _sfxVolume;
            sfxPlayerBackup1.volume = _sfxVolume;
            sfxPlayerBackup2.volume = _sfxVolume;
        }
    }

    /// <summary>
    /// Keeps a second AwakeInit call from reapplying the stored preferences.
    /// </summary>
    private bool initComplete = false;
    protected override void AwakeInit ()
    {
        if (initComplete)
            return;
        
        initComplete = true;

        //1. Music Settings
        if (!PrefsManager.HasSetMusicVolume) //Set default music volume here
            musicVolume = defaultMusicVolume;
        else
        {
            // float.TryParse writes 0 into the field when the stored text doesn't parse, so an
            // unreadable preference mutes the music rather than falling back to the default.
            float.TryParse(PrefsManager.PreferredMusicVolume, out _musicVolume);
            musicPlayer.volume = _musicVolume;
        }

        //2. SFX Settings
        if (!PrefsManager.HasSetSFXVolume) //Set default SFX volume here
            sfxVolume = defaultSFXVolume;
        else
        {
            // On a parse failure the effect volume also becomes 0 and is pushed to all three
            // rotating sources.
            float.TryParse(PrefsManager.PreferredSFXVolume, out _sfxVolume);
            sfxPlayer.volume = _sfxVolume;
            sfxPlayerBackup1.volume = _sfxVolume;
            sfxPlayerBackup2.volume = _sfxVolume;
        }
        
    }

    /// <summary>
    /// This override only logs the duplicate. It takes no other action on either instance.
    /// </summary>
    protected override void HandleMultipleInstances()
    {
        Debug.LogWarning("Duplicate Sound Manager Instace detected", this.gameObject);
    }

    #region Looping SFX Methods
    /// <summary>
    /// Replaces whatever loop was assigned before, so only one looping effect can sound at a time.
    /// </summary>
    public void PlayLoopingSound(AudioClip _clip)
    {
        loopingSFXPlayer.clip = _clip;
        loopingSFXPlayer.Play();
    }

    public void StopLoopingSound()
    {
        if (loopingSFXPlayer.isPlaying)
            loopingSFXPlayer.Stop();
    }
    #endregion

    #region Projectile Volume Management
    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so every index from 0 to Length-1
    /// can be picked. The array must not be empty.
    /// </summary>
    public static void PlayProjectileSoundRandom(AudioClip[] clips)
    {
        PlayProjectileSound(clips[UnityEngine.Random.Range(0, clips.Length)]);
    }

    /// <summary>
    /// PlayOneShot lets projectile sounds overlap on one source, and the null check lets gameplay
    /// code call this when no SoundManager exists.
    /// </summary>
    public static void PlayProjectileSound(AudioClip clip)
    {
        if (SoundManager.Instance == null) return;
        Instance.sfxPlayerProjectiles.PlayOneShot(clip);
    }
    #endregion

    /// <summary>
    /// Uses the first of the three sources that is idle. For example, if sfxPlayer and
    /// sfxPlayerBackup1 are both playing, the clip goes to sfxPlayerBackup2. When all three are
    /// busy, sfxPlayerBackup2 is cut off and restarted with the new clip.
    /// </summary>
    public void PlaySound(AudioClip _clip)
    {
        if (!sfxPlayer.isPlaying)
        {
            sfxPlayer.clip = _clip;
            sfxPlayer.Play();
        }
        else if (!sfxPlayerBackup1.isPlaying)
        {
            sfxPlayerBackup1.clip = _clip;
            sfxPlayerBackup1.Play();
        }
        else
        {
            sfxPlayerBackup2.clip = _clip;
            sfxPlayerBackup2.Play();
        }
    }

    /// <summary>
    /// The coroutine runs on this component, so the sound is lost if its GameObject is deactivated
    /// before the delay ends. WaitForSeconds uses scaled time, so a paused timeScale holds the
    /// sound back.
    /// </summary>
    public void PlayDelayedSound(float delay, AudioClip clip)
    {
        StartCoroutine(DelayedSoundRoutine(delay, clip));
    }

    IEnumerator DelayedSoundRoutine(float delay, AudioClip clip)
    {
        yield return new WaitForSeconds(delay);
        PlaySound(clip);
    }

    public void PlayProgressSound(AudioClip _clip)
    {
        progressBarPlayer.clip = _clip;
        progressBarPlayer.Play();
    }

    #region Music Methods

    public void PlayEditorMusic()
    {
        PlayMusic(editorMusic);
    }

    public void PlayArcadeMusic()
    {
        PlayMusic(canvasMusic);
    }

    /// <summary>
    /// Falls back to the default track when the index is past the end of FullTracks or the entry is
    /// null. For example, with 5 tracks, a choice of 7 plays DefaultGameplayMusic.
    /// </summary>
    public void PlayMusic(byte gameplayMusicChoice)
    {
        if (gameplayMusicChoice >= S3DataService.FullTracks.Count || S3DataService.FullTracks[gameplayMusicChoice] == null)
        {
            PlayMusic(DefaultGameplayMusic);
        }
        else
        {
            PlayMusic(S3DataService.FullTracks[gameplayMusicChoice]);
        }
    }

    /// <summary>
    /// Kills any running fade first, then reloads the volume from preferences on every call. That
    /// undoes a previous fade-out even when the same clip keeps playing. Here an unparseable
    /// preference gives full volume 1, while AwakeInit gives 0.
    /// </summary>
    public void PlayMusic(AudioClip clip)
    {
        if (_volumeTween != null)
            _volumeTween.Kill();

        float tempVolume = 0;
        if (!float.TryParse(PrefsManager.PreferredMusicVolume, out tempVolume))
            tempVolume = 1;

        musicVolume = tempVolume;

        // When this clip is already playing, it isn't restarted, but the volume reset above has
        // still been applied.
        if (clip == currentActiveMusic && musicPlayer.isPlaying) return;
        currentActiveMusic = clip;

        musicPlayer.clip = clip;
        musicPlayer.Play();
    }

    public void FadeInMusic(byte gameplayMusicChoice, float transitionDuration = 0.5f)
    {
        if (gameplayMusicChoice >= S3DataService.FullTracks.Count || S3DataService.FullTracks[gameplayMusicChoice] == null)
        {
            FadeInMusic(DefaultGameplayMusic, transitionDuration);
        }
        else
        {
            FadeInMusic(S3DataService.FullTracks[gameplayMusicChoice], transitionDuration);
        }
    }

    /// <summary>
    /// PlayMusic sets _musicVolume from preferences, which is captured as the fade target before
    /// the volume drops to 0. DOFade changes only the source's volume, so the musicVolume property
    /// keeps reading 0 after the fade until something sets it again. If the clip was already
    /// playing, it still dips and fades back in.
    /// </summary>
    public void FadeInMusic(AudioClip clip, float transitionDuration = 0.5f)
    {
        PlayMusic(clip);
        
        float fullVolume = _musicVolume;
        musicVolume = 0;

        _volumeTween = musicPlayer.DOFade(fullVolume, transitionDuration);
    }

    /// <summary>
    /// Only the volume is faded. The source keeps playing silently, currentActiveMusic is
    /// unchanged, and a later PlayMusic restores the volume.
    /// </summary>
    public void FadeOutMusic(float transitionDuration = 0.5f)
    {
        if (_volumeTween != null)
            _volumeTween.Kill();

        _volumeTween = musicPlayer.DOFade(0, transitionDuration);
    }

    /// <summary>
    /// Neither PlayMusic nor StopMusic resets pitch, so a changed pitch carries over to later
    /// tracks.
    /// </summary>
    public void AdjustMusicPitch(float pitch)
    {
        musicPlayer.pitch = pitch;
    }

    /// <summary>
    /// The one tween shared by every music fade. It is killed before any new fade, play or stop.
    /// </summary>
    private Tweener _volumeTween;
    /// <summary>
    /// Clearing currentActiveMusic makes the next PlayMusic call restart even the same clip.
    /// </summary>
    public void StopMusic()
    {
        if (_volumeTween != null)
            _volumeTween.Kill();

        if (musicPlayer.isPlaying)
        {
            musicPlayer.Stop();
        }

        currentActiveMusic = null;
    }
    #endregion

    /// <summary>
    /// Plays on the main effects source without the rotation, so it overlaps whatever that source
    /// is already playing instead of replacing it.
    /// </summary>
    public static void PlayOneShot(AudioClip _clip)
    {
        if (SoundManager.Instance == null) return;
        
        SoundManager.Instance.sfxPlayer.PlayOneShot(_clip);
    }

    /// <summary>
    /// Turns the enum into the matching AudioClip field. None, any value without a case, and
    /// unassigned fields all leave clipToPlay null, so nothing plays.
    /// </summary>
    public static void PlaySoundClip(SoundClip soundClip)
    {
        if (SoundManager.Instance == null) return;

        AudioClip clipToPlay = null;
        switch (soundClip)
        {
            case SoundClip.buyA:
                clipToPlay = SoundManager.Instance.buyA;
                break;
            case SoundClip.boardFound:
                clipToPlay = SoundManager.Instance.boardFound;
                break;
            case SoundClip.cameraOpen:
                clipToPlay = SoundManager.Instance.cameraOpen;
                break;
            case SoundClip.cameraSuccess:
                clipToPlay = SoundManager.Instance.cameraSuccess;
                break;
            case SoundClip.cameraTrack:
                clipToPlay = SoundManager.Instance.cameraTrack;
                break;
            case SoundClip.cancelA:
                clipToPlay = SoundManager.Instance.cancelA;
                break;
            case SoundClip.confirmA:
                clipToPlay = SoundManager.Instance.confirmA;
                break;
            case SoundClip.confirmB:
                clipToPlay = SoundManager.Instance.confirmB;
                break;
            case SoundClip.confirmC:
                clipToPlay = SoundManager.Instance.confirmC;
                break;
            case SoundClip.drawOnBoard:
                clipToPlay = SoundManager.Instance.drawOnBoard;
                break;
            case SoundClip.editorPlay:
                clipToPlay = SoundManager.Instance.editorPlay;
                break;
            case SoundClip.eraser:
                clipToPlay = SoundManager.Instance.eraser;
                break;
            case SoundClip.flip:
                clipToPlay = SoundManager.Instance.flip;
                break;
            case SoundClip.paste:
                clipToPlay = SoundManager.Instance.paste;
                break;
            case SoundClip.pause:
                clipToPlay = SoundManager.Instance.pause;
                break;
            case SoundClip.popA:
                clipToPlay = SoundManager.Instance.popA;
                break;
            case SoundClip.popB:
                clipToPlay = SoundManager.Instance.popB;
                break;
            case SoundClip.popC:
                clipToPlay = SoundManager.Instance.popC;
                break;
            case SoundClip.publish:
                clipToPlay = SoundManager.Instance.publish;
                break;
            case SoundClip.slideA:
                clipToPlay = SoundManager.Instance.slideA;
                break;
            case SoundClip.sweepA:
                clipToPlay = SoundManager.Instance.sweepA;
                break;
            case SoundClip.sweepB:
                clipToPlay = SoundManager.Instance.sweepB;
                break;
            case SoundClip.trash:
                clipToPlay = SoundManager.Instance.trash;
                break;
        }

        if (clipToPlay != null)
            PlayOneShot(clipToPlay);
    }

    #region New System

    /// <summary>
    /// Resolves in two steps, event to SoundClip and then SoundClip to AudioClip, each of which
    /// returns quietly when nothing is configured.
    /// </summary>
    public static void PlayEventSound(SoundEvent soundEvent)
    {
        PlaySoundClip(GetSoundClipForEvent(soundEvent));
    }

    /// <summary>
    /// Returns none when no instance exists or the event has no case, and PlaySoundClip then plays
    /// nothing.
    /// </summary>
    private static SoundClip GetSoundClipForEvent(SoundEvent soundEvent)
    {
        SoundClip soundClip = SoundClip.none;
        if (SoundManager.Instance == null) return soundClip;

        switch(soundEvent)
        {
            case SoundEvent.ButtonsUniversalA:
                soundClip = SoundManager.Instance.eventButtonUniversalA;
                break;
            case SoundEvent.ButtonsUniversalB:
                soundClip = SoundManager.Instance.eventButtonUniversalB;
                break;
            case SoundEvent.ButtonsUniversalC:
                soundClip = SoundManager.Instance.eventButtonUniversalC;
                break;
            case SoundEvent.PopUniversalA:
                soundClip = SoundManager.Instance.eventPopUniversalA;
                break;
            case SoundEvent.PopUniversalB:
                soundClip = SoundManager.Instance.eventPopUniversalB;
                break;
            case SoundEvent.PopUniversalC:
                soundClip = SoundManager.Instance.eventPopUniversalC;
                break;
            case SoundEvent.SliderPressed:
                soundClip = SoundManager.Instance.eventSliderPressed;
                break;
            case SoundEvent.EditorSwitchSubMode:
                soundClip = SoundManager.Instance.eventEditorSwitchSubMode;
                break;
            case SoundEvent.DrawerSlide:
                soundClip = SoundManager.Instance.eventDrawerSlide;
                break;
            case SoundEvent.Erase:
                soundClip = SoundManager.Instance.eventErase;
                break;
            case SoundEvent.Trash:
                soundClip = SoundManager.Instance.eventTrash;
                break;
            case SoundEvent.EditorPlay:
                soundClip = SoundManager.Instance.eventEditorPlay;
                break;
            case SoundEvent.ColorSwatchChanged:
                soundClip = SoundManager.Instance.eventColorSwatchChanged;
                break;
        }

        return soundClip;
    }

    #endregion

    /// <summary>
    /// Goes through the three-source rotation, so frequent hits can cut off the oldest sound on the
    /// last backup source.
    /// </summary>
    public void PlayEntityHitSound (Entity entity)
    {
        PlaySound(entity.HitAudioClip);
    }
}
