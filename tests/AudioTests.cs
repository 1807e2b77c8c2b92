using System.Linq;
using UnityEngine;
using Xunit;

public class AudioTests
{
    [Fact]
    public void Job16_OverlappingAudioSourcePlaysUpToItsCountAndDropsTheNext()
    {
        Engine.Reset();
        var player = new GameObject("Beeps").AddComponent<OverlappingAudioSource>();
        for (int i = 0; i < 11; i++)
        {
            player.PlayOneShot(AudioClip.Create("beep" + i, 44100, 1, 44100, false));
        }
        var playing = player.GetComponents<AudioSource>().SelectMany(s => s.playingClips).Select(c => c.name).ToList();
        Assert.Equal(Enumerable.Range(0, 10).Select(i => "beep" + i), playing);
    }
}
