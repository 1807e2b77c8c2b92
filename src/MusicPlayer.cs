/*
 * Plays music tracks through four AudioSources grouped as two pairs, each pair holding a track's
 * intro clip and its looping clip. PlayTrack stops or fades the current pair, then schedules the
 * new track on the other pair against the DSP clock so the loop follows the intro without a gap.
 * Stop starts a per-pair fade countdown that Update advances each frame and stops the pair when it
 * runs out. setVolumeOnSources scales each pair by the remaining fraction of its fade times the
 * master volume.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class MusicPlayer : MonoBehaviour
{

   public MusicTrack[] Tracks;
   public AudioMixerGroup OutputGroup;

   public float InitialVolume = 1f;

   private AudioSource[] sources;
   /// <summary>
   /// Starts at 0 and Stop flips it to 2, then 1, then 2 and so on, so after each Stop it names the
   /// pair the next track uses: 1 for sources 0/1, 2 for sources 2/3.
   /// </summary>
   private int lastPlayed = 0;

   private float fade1 = 0;
   private float fadeDuration1 = 0;
   private float fade2 = 0;
   private float fadeDuration2 = 0;

   private float volume_ = 0;

   public void Awake()
   {
      sources = new AudioSource[4];
      for (var i = 0; i < sources.Length; i++)
      {
         sources[i] = gameObject.AddComponent<AudioSource>();
         sources[i].outputAudioMixerGroup = OutputGroup;
      }
      // Set through the property after the sources exist, because the setter writes to every
      // source.
      volume = InitialVolume;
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
         setVolumeOnSources();
      }
   }

   public void Update()
   {
      if (fade1 > 0)
      {
         fade1 = Mathf.MoveTowards(fade1, 0f, Time.deltaTime);
         if (fade1 == 0)
         {
            sources[0].Stop();
            sources[1].Stop();
         }
      }
      if (fade2 > 0)
      {
         fade2 = Mathf.MoveTowards(fade2, 0f, Time.deltaTime);
         if (fade2 == 0)
         {
            sources[2].Stop();
            sources[3].Stop();
         }
      }
      setVolumeOnSources();
   }

   private void setVolumeOnSources()
   {
      // Example: fadeDuration1 1, fade1 0.25 and volume 0.8 give 0.2. Once fade1 reaches 0 the
      // pair stays silent until PlayTrack clears fadeDuration1.
      if (fadeDuration1 > 0)
      {
         sources[0].volume = (fade1 / fadeDuration1) * volume_;
         sources[1].volume = (fade1 / fadeDuration1) * volume_;
      }
      else
      {
         sources[0].volume = volume_;
         sources[1].volume = volume_;
      }
      if (fadeDuration2 > 0)
      {
         sources[2].volume = (fade2 / fadeDuration2) * volume_;
         sources[3].volume = (fade2 / fadeDuration2) * volume_;
      }
      else
      {
         sources[2].volume = volume_;
         sources[3].volume = volume_;
      }
   }

   private bool playing
   {
      get
      {
         if (lastPlayed == 1)
         {
            if (sources[0].isPlaying || sources[1].isPlaying)
            {
               return true;
            }
         }
         if (lastPlayed == 2)
         {
            if (sources[2].isPlaying || sources[3].isPlaying)
            {
               return true;
            }
         }
         return false;
      }
   }

   public void PlayTrack(string name, float fadeOutTime = 1f)
   {
      // With nothing sounding there is nothing to fade, so the new track starts after 0.2 s.
      if (!playing)
      {
         fadeOutTime = 0;
      }

      Stop(fadeOutTime);

      var track = Array.Find(Tracks, t => name == t.Name);
      if (track != null)
      {
         int nextPlay1 = lastPlayed == 1 ? 0 : 2;
         double timeStart = AudioSettings.dspTime + 0.2 + fadeOutTime;
         double nextLoop = timeStart;

         if (track.Intro)
         {
            sources[nextPlay1].clip = track.Intro;
            sources[nextPlay1].loop = false;
            sources[nextPlay1].PlayScheduled(timeStart);
            // The loop starts right after the intro. For example, a 44100-sample intro at 44100 Hz
            // puts it 1 s after timeStart. With no intro, the loop starts at timeStart.
            nextLoop += (double)track.Intro.samples / track.Intro.frequency;
         }

         if (track.Loop)
         {
            sources[1 + nextPlay1].clip = track.Loop;
            sources[1 + nextPlay1].loop = true;
            sources[1 + nextPlay1].PlayScheduled(nextLoop);
         }

         // Clearing the new pair's fade lets setVolumeOnSources play it at full volume, and keeps
         // Update from stopping it when a fade started by an earlier Stop would have ended.
         if (lastPlayed == 1)
         {
            fade1 = 0f;
            fadeDuration1 = 0f;
         }
         else if (lastPlayed == 2)
         {
            fade2 = 0f;
            fadeDuration2 = 0f;
         }
      }
   }

   public void Stop(float fadeTime = 1f)
   {
      if (lastPlayed == 1)
      {
         if (fadeTime == 0)
         {
            sources[0].Stop();
            sources[1].Stop();
         }
         else
         {
            fade1 = fadeTime;
            fadeDuration1 = fadeTime;
         }
      }
      else if (lastPlayed == 2)
      {
         if (fadeTime == 0)
         {
            sources[2].Stop();
            sources[3].Stop();
         }
         else
         {
            fade2 = fadeTime;
            fadeDuration2 = fadeTime;
         }
      }
      lastPlayed = lastPlayed == 2 ? 1 : 2;
   }

}
