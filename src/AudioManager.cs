/*
 * Runs the game's audio as a single instance that survives scene loads. Music plays through one
 * AudioSource, and coroutine fades move it between tracks. Sound effects play as one-shots through
 * a second source. The fields currentMusic, isMusicPlaying and fadeCoroutine are shared by the
 * fade coroutines, the public play and stop methods, and Update. Starting any fade first stops the
 * one in progress, so only one coroutine writes the music volume at a time. Update starts another
 * random track when a non-looping clip finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AudioManager : MonoBehaviour
{
    [SerializeField] AudioSource musicSource;
    [SerializeField] AudioSource sfxSource;

    [Header("Sliders")]
    [SerializeField] Slider musicSlider;
    [SerializeField] Slider sfxSlider;

    [Header("Music")]
    [SerializeField] AudioClip[] musicTracks;

    [SerializeField] List<AudioClip> rockSFX;
    [SerializeField] AudioClip playerIvasionSFX;
    [SerializeField] AudioClip damageSFX;
    [SerializeField] AudioClip canonSFX;
    [SerializeField] AudioClip laserSFX;
    [SerializeField] AudioClip woodSFX;
    [SerializeField] AudioClip resSFX;
    [SerializeField] AudioClip clickSFX;

    AudioClip currentMusic;
    bool isMusicPlaying;
    float musicVolume = 1f;

    [SerializeField] private float fadeDuration = 1f;

    Coroutine fadeCoroutine;
    public static AudioManager Instance { get; private set; }

    private void Awake()
    {
        // The first AudioManager to wake becomes Instance and is kept across scenes. Any later
        // copy, such as one placed in a scene loaded afterwards, is destroyed together with its
        // serialized clips and sliders.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    private void Start()
    {
        // The sliders show the sources' starting volumes. Nothing in this class listens for slider
        // changes, so those must be wired to SetMusicVolume and SetSFXVolume elsewhere.
        if (musicSlider)
        {
            musicSlider.value = GetMusicVolume();
        }

        if (sfxSlider)
        {
            sfxSlider.value = GetSFXVolume();
        }

        if (musicTracks.Length > 0)
        {
            PlayRandomMusic();
        }
    }
    public void PlayRandomMusic()
    {
        if (musicTracks.Length == 0) return;

        AudioClip newTrack;
        // This rerolls while the pick matches the current clip. With three tracks playing
        // tracks[1], any roll of 1 repeats. With one track the loop accepts the same clip, and
        // PlayMusicWithFade then ignores it because it equals currentMusic.
        do
        {
            newTrack = musicTracks[Random.Range(0, musicTracks.Length)];
        }
        while (newTrack == currentMusic && musicTracks.Length > 1);

        PlayMusicWithFade(newTrack, true);
    }

    public void PlayMusicWithFade(AudioClip music, bool loop = true)
    {
        // Asking for the clip that is already current does nothing, so it is never restarted from
        // the beginning.
        if (music == null || music == currentMusic) return;

        // The stopped fade leaves the volume wherever it was, and the new fade-out starts from
        // that value.
        if (fadeCoroutine != null)
            StopCoroutine(fadeCoroutine);

        fadeCoroutine = StartCoroutine(FadeToNewMusic(music, loop));
    }

    public void StopMusicWithFade()
    {
        if (fadeCoroutine != null)
            StopCoroutine(fadeCoroutine);

        // currentMusic is cleared at once rather than after the fade-out, so a PlayMusicWithFade
        // call for the same clip made right away is not ignored.
        currentMusic = null;
        fadeCoroutine = StartCoroutine(FadeOutMusic());
    }

    private IEnumerator FadeToNewMusic(AudioClip newMusic, bool loop)
    {
        // Fade out corrente
        if (isMusicPlaying && musicSource.isPlaying)
        {
            float startVolume = musicSource.volume;
            for (float t = 0; t < fadeDuration; t += Time.deltaTime)
            {
                // The 0.7 factor applies on every frame, so the first frame already drops to 70%
                // of the start. With a start of 1.0, t = 0 gives 0.7 and half the duration gives
                // 0.35.
                musicSource.volume = 0.7f * Mathf.Lerp(startVolume, 0f, t / fadeDuration);
                yield return null;
            }
        }

        // Cambia traccia
        currentMusic = newMusic;
        musicSource.clip = newMusic;
        musicSource.loop = loop;
        // The volume is set to 0 before Play, so the new clip never sounds at the faded-out level.
        musicSource.volume = 0f;
        musicSource.Play();
        isMusicPlaying = true;

        // Fa il fade-in
        float timer = 0f;
        while (timer < fadeDuration)
        {
            // The fade-in ramps from 0 to the volume last set through SetMusicVolume.
            musicSource.volume = Mathf.Lerp(0f, musicVolume, timer / fadeDuration);
            yield return null;
            // The timer advances after the yield, so the first frame of the new clip plays at
            // volume 0.
            timer += Time.deltaTime;
        }
        // The loop stops before the lerp reaches 1, so the target is assigned exactly here.
        musicSource.volume = musicVolume;
    }

    private IEnumerator FadeOutMusic()
    {
        // When no music is marked as playing, the coroutine ends without stopping the source.
        if (!isMusicPlaying) yield break;

        float startVolume = musicSource.volume;
        for (float t = 0; t < fadeDuration; t += Time.deltaTime)
        {
            musicSource.volume = Mathf.Lerp(startVolume, 0f, t / fadeDuration);
            yield return null;
        }
        musicSource.Stop();
        isMusicPlaying = false;
        currentMusic = null;
    }


    /// <summary>
    /// Starts playback at once at the source's current volume, with no fade, and records the clip
    /// as current.
    /// </summary>
    public void PlayMusic(AudioClip music, bool loop = true)
    {
        musicSource.clip = music;
        musicSource.loop = loop;
        musicSource.Play();
        currentMusic = music;
        isMusicPlaying = true;
    }

    public void PlayRockSFX()
    {
        // Random.Range with ints excludes the upper bound, so every clip in the list can be
        // chosen. An empty list gives index 0 and the indexer throws.
        PlaySFX(rockSFX[Random.Range(0, rockSFX.Count)], 0.1f);
    }
    public void PlayPlayerInvasion()
    {
        PlaySFX(playerIvasionSFX, 1);
    }
    public void PlayDamageSFX()
    {
        PlaySFX(damageSFX, 0.9f);
    }
    public void PlayCanonSFX()
    {
        PlaySFX(canonSFX, 0.9f);
    }
    public void PlayLaserSFX()
    {
        PlaySFX(laserSFX, 1);
    }
    public void PlayResSFX()
    {
        PlaySFX(resSFX, 1);
    }
    public void PlayClickSFX()
    {
        PlaySFX(clickSFX, 1);
    }
    public void PlayBuildSFX()
    {
        StartCoroutine(BuildSFXCoroutine());
    }

    /// <summary>
    /// Plays three wood hits 0.3 s apart. The final wait only delays the end of the coroutine.
    /// </summary>
    IEnumerator BuildSFXCoroutine()
    {
        PlaySFX(woodSFX, 1);
        yield return new WaitForSeconds(0.3f);
        PlaySFX(woodSFX, 1);
        yield return new WaitForSeconds(0.3f);
        PlaySFX(woodSFX, 1);
        yield return new WaitForSeconds(0.3f);
    }   

    public void PlaySFX(AudioClip clip, float volume = 1)
    {
        // PlayOneShot scales by the source volume as well. For example, rock at 0.1 plays at 0.1 ×
        // 0.9 × sfxSource.volume.
        if (clip != null) sfxSource.PlayOneShot(clip, volume * 0.9f);
    }

    public void SetMusicVolume(float volume)
    {
        // This is stored so that later fade-ins ramp to it. If a fade-in is running, the direct
        // assignment below is overwritten on its next frame.
        musicVolume = volume;
        musicSource.volume = volume;
    }

    public void SetSFXVolume(float volume)
    {
        sfxSource.volume = volume;
    }
    public float GetMusicVolume()
    {
        // Reads the live source volume, which during a fade is an in-between value rather than
        // musicVolume.
        return musicSource.volume;
    }
    public float GetSFXVolume()
    {
        return sfxSource.volume;
    }

    void Update()
    {
        // Catches a non-looping clip that has ended on its own. A fade-out clears isMusicPlaying
        // when it stops the source, so it does not trigger this.
        if (isMusicPlaying && !musicSource.isPlaying && !musicSource.loop)
        {
            if (musicTracks.Length > 0)
            {
                PlayRandomMusic();
            }
        }

    }
}
