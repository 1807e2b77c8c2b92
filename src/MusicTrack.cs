/*
 * Names an intro clip and a loop clip as one track.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class MusicTrack
{
    public string Name;
    public AudioClip Intro;
    public AudioClip Loop;
}
