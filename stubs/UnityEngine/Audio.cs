// Stand-in for Unity's audio: silent clips, sources that know what they would be playing on the
// audio clock, and a mixer that keeps its values. Nothing reaches a speaker. Not Unity's code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        /// <summary>A silent clip of the given length.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public static class AudioSettings
    {
        /// <summary>The audio clock, in seconds, advanced by the host's frames.</summary>
        public static double dspTime { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        public AudioMixerGroup outputAudioMixerGroup;

        [System.NonSerialized] bool scheduled;
        [System.NonSerialized] double start, end;
        [System.NonSerialized] readonly List<(AudioClip clip, double end)> shots = new List<(AudioClip, double)>();

        bool clipSounding => scheduled && AudioSettings.dspTime >= start && (loop || AudioSettings.dspTime < end);

        /// <summary>What the source sounds now: its clip and the one-shots not yet over.</summary>
        public IEnumerable<AudioClip> playingClips =>
            (clipSounding ? new[] { clip } : new AudioClip[0]).Concat(shots.Where(s => s.end > AudioSettings.dspTime).Select(s => s.clip));

        public bool isPlaying => playingClips.Any();

        public void Play() => PlayScheduled(AudioSettings.dspTime);

        public void PlayScheduled(double time)
        {
            scheduled = clip;
            start = time;
            end = time + (clip ? clip.length : 0);
        }

        public void Stop()
        {
            scheduled = false;
            shots.Clear();
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip) shots.Add((clip, AudioSettings.dspTime + clip.length));
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        [System.NonSerialized] readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
