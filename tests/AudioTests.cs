// Music rules the jobs rest on: fading a playing track, the gapless loop.
using System.Linq;
using UnityEngine;
using Xunit;

public class AudioTests
{
    static MusicPlayer player()
    {
        Engine.Reset();
        var music = new GameObject("Music").AddComponent<MusicPlayer>();
        // Each intro is 44100 samples at 44100 Hz, so one second long, and each loop is 441000
        // samples, so ten seconds.
        music.Tracks = new[] { "A", "B" }.Select(n => new MusicTrack
        {
            Name = n,
            Intro = AudioClip.Create(n + "Intro", 44100, 1, 44100, false),
            Loop = AudioClip.Create(n + "Loop", 441000, 1, 44100, false),
        }).ToArray();
        return music;
    }

    [Fact]
    public void APlayingTrackFadesOverTheGivenTimeBeforeTheNextStarts()
    {
        var music = player();
        music.PlayTrack("A");
        Engine.Tick(0.25f);
        Assert.Equal(new[] { "AIntro" }, Play.Sounding());
        music.PlayTrack("B", 1f);
        Engine.Tick(0.5f);
        Assert.Equal(new[] { "AIntro" }, Play.Sounding());
        // Half of the one-second fade has passed, so the third AudioSource on the player is
        // expected at half volume.
        Assert.Equal(0.5f, music.GetComponents<AudioSource>()[2].volume, 3);
        Engine.Tick(0.75f);
        Assert.Equal(new[] { "BIntro" }, Play.Sounding());
    }

    [Fact]
    public void ATrackPlayedWhileAStoppedOneFadesKeepsSounding()
    {
        var music = player();
        music.PlayTrack("A");
        Engine.Tick(0.25f);
        music.Stop(1f);
        Engine.Tick(0.25f);
        // B starts 0.25 s into A's one-second fade; two seconds later B's one-second intro has
        // ended and only its loop is expected.
        music.PlayTrack("B");
        Engine.Tick(1f);
        Engine.Tick(1f);
        Assert.Equal(new[] { "BLoop" }, Play.Sounding());
    }

    [Fact]
    public void TheLoopStartsRightAtTheIntrosEnd()
    {
        var music = player();
        music.PlayTrack("A");
        // Just past the one-second intro, only the loop is expected, with no gap or overlap.
        Engine.Tick(1.20001f);
        Assert.Equal(new[] { "ALoop" }, Play.Sounding());
    }
}
