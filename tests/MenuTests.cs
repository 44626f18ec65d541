/*
 * Drives the menu and audio through the Game helpers: pausing with Escape or the pause button,
 * restarting, quitting through the console host, and the music fades and volumes. The
 * AudioManager's AudioSource and slider are private, so they are read by reflection.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

public class MenuTests
{
    /// <summary>
    /// Looks up a private instance field by name; a misspelt name gives a null FieldInfo and the
    /// call throws.
    /// </summary>
    static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    static AudioSource Music => Field<AudioSource>(AudioManager.Instance, "musicSource");

    [Fact]
    public void EscapeAndThePauseButtonToggleThePausePanel()
    {
        Host.Load(1);
        Play("key Escape");
        Assert.True(Host.main.pause.activeSelf && G.isGamePaused);
        Play("press Main.pauseBut");
        Assert.False(Host.main.pause.activeSelf || G.isGamePaused);
        Play("key Escape");
        Assert.True(Host.main.pause.activeSelf);
    }

    [Fact]
    public void AgainLoadsANewSceneAndKeepsTheMusic()
    {
        Start();
        Play("click 2 0");
        UntilPlayerTurn();
        // Builds a tower on (2,0) and opens the pause panel, so the restart has an owned cell,
        // spent resource and a paused game to undo.
        Play("press PlayerController.SetBuildTowerAction", "click 2 0", "press Main.pauseBut");
        var (audio, clip, oldGrid) = (AudioManager.Instance, Music.clip, Host.grid);

        // Again reloads the scene: the old grid is destroyed and replaced, the tutorial shows
        // again, resource is back to 30 and the pause is cleared, while the AudioManager instance,
        // its clip and its playback carry over, and no "Music plays" line is printed.
        var output = Play("press Main.Again", "wait 1");
        Assert.False(oldGrid);
        Assert.NotSame(oldGrid, Host.grid);
        Assert.Equal(Affil.None, Cell(2, 0).cellData.affil);
        Assert.True(Host.main.tutorial.activeSelf);
        Assert.False(Host.main.pause.activeSelf || G.isGamePaused);
        Assert.Contains("resource: 30 ", Host.Screen());
        Assert.Same(audio, AudioManager.Instance);
        Assert.True(audio && Music.isPlaying);
        Assert.Same(clip, Music.clip);
        Assert.DoesNotContain("Music plays", output);
    }

    [Fact]
    public void QuitEndsTheGameAndTheHost()
    {
        var console = (Console.In, Console.Out);
        // Program.Main takes its commands from this input, with "1" as its only argument; the
        // panel still closed afterwards shows the pause press after Main.Qu did not open it.
        Console.SetIn(new StringReader("press Main.Qu\npress Main.pauseBut\n"));
        Console.SetOut(TextWriter.Null);
        try
        {
            Program.Main(new[] { "1" });
        }
        finally
        {
            Console.SetIn(console.In);
            Console.SetOut(console.Out);
        }
        Assert.True(Application.isQuitting);
        Assert.False(Host.main.pause.activeSelf);
    }

    [Fact]
    public void MusicFadesInSwitchesAndFadesOut()
    {
        Host.Load(1);
        var first = Music.clip;
        // The track starts silent and looping, fades toward the slider's value of 1, is near half
        // after 0.5 seconds and full after 1.1.
        Assert.True(Music.isPlaying && Music.volume == 0 && Music.loop);
        Assert.Equal(1, Field<Slider>(AudioManager.Instance, "musicSlider").value);
        Play("wait 0.5");
        Assert.InRange(Music.volume, 0.4f, 0.6f);
        Play("wait 0.6");
        Assert.Equal(1, Music.volume);

        // PlayRandomMusic fades the current clip down before switching: 0.5 seconds in, the first
        // clip still plays at about a third, and 1.6 seconds later a different clip plays at full
        // volume.
        Play("press AudioManager.PlayRandomMusic", "wait 0.5");
        Assert.Same(first, Music.clip);
        Assert.InRange(Music.volume, 0.3f, 0.4f);
        Play("wait 1.6");
        Assert.NotSame(first, Music.clip);
        Assert.Equal(1, Music.volume);

        // PlayMusic sets the clip at full volume at once, with no fade.
        AudioManager.Instance.PlayMusic(first);
        Assert.Same(first, Music.clip);
        Assert.Equal(1, Music.volume);
        var output = Play("press AudioManager.StopMusicWithFade", "wait 1.1");
        Assert.False(Music.isPlaying);
        Assert.Contains("Music stops", output);
    }

    [Fact]
    public void VolumesAndOneShots()
    {
        Host.Load(1);
        // The music volume set here is shown on screen and, as the last check shows, survives a
        // switch to a new random track.
        var output = Play("wait 1.1", "press AudioManager.SetMusicVolume 0.4", "press AudioManager.SetSFXVolume 0.5", "press AudioManager.PlayClickSFX");
        Assert.Equal(0.4f, AudioManager.Instance.GetMusicVolume());
        Assert.Contains("music: music-calm at 0.4   sfx volume: 0.5", Host.Screen());
        Assert.Contains("plays click once at volume 0.45", output);

        Play("press AudioManager.PlayRandomMusic", "wait 2.2");
        Assert.Equal(0.4f, AudioManager.Instance.GetMusicVolume());
    }
}
