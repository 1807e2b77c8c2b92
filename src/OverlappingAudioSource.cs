/*
 * Plays short clips over each other by creating OverlapCount AudioSources on the object and giving
 * each clip to the first source that is idle and enabled. When all of them are busy, the clip is
 * dropped. One shared volume is applied to every source.
 */
using UnityEngine;
using UnityEngine.Audio;

public class OverlappingAudioSource : MonoBehaviour
{

   public AudioMixerGroup OutputGroup;

   /// <summary>
   /// Read only in Awake, so changing it later neither adds nor removes sources.
   /// </summary>
   public int OverlapCount = 10;
   public float InitialVolume = 1f;

   private AudioSource[] Sources;

   private float volume_ = 1f;

   void Awake()
   {
      Sources = new AudioSource[OverlapCount];
      for (var i = 0; i < OverlapCount; i++)
      {
         Sources[i] = gameObject.AddComponent<AudioSource>();
         Sources[i].outputAudioMixerGroup = OutputGroup;
      }

      volume = InitialVolume;
   }

   public void PlayOneShot(AudioClip clip, float pitch = 1)
   {
      AudioSource toPlay = null;
      foreach (var s in Sources)
      {
         if (!s.isPlaying && s.isActiveAndEnabled)
         {
            toPlay = s;
            break;
         }
      }
      if (toPlay != null)
      {
         // Pitch is set per source, so overlapping clips can play at different pitches.
         toPlay.pitch = pitch;
         toPlay.PlayOneShot(clip);
      }
   }

   public float volume
   {
      get
      {
         return volume_;
      }
      set
      {
         volume_ = value;
         foreach (var s in Sources)
         {
            s.volume = volume_;
         }
      }
   }
}
