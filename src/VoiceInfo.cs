using UnityEngine;
using System.Collections.Generic;


// A class describing how to apply and play sound
[System.Serializable]
public class VoiceInfo
{
    public  string      name;
    public  AudioClip[] clips;
    public  float       duckTime        = 0.0f; // Time in seconds passed to the music ducking after playing the SFX.  Zero or negative for no ducking
    public  int         numChannels     = 1; // Voice count for when we need voice interruption
    public  bool        allowCutoff     = false; // New notes cut off old ones
    public  float       volume          = 1.0f;
    public  float       minInterval     = 0.0f; // Minimum time in seconds before playing the same SFX again.  Useful for crash sounds that don't need to be perfectly in sync

    protected List<AudioSource> channels;
    protected int               nextChannel;
    protected int               drops;
    protected float             lastPlayTime;

    // Get number of drops
    public int GetDropCount()
    {
        return drops;
    }

    // Init from a built parent object
    public void Init(GameObject gameObject)
    {
        // Channels stay null in this case, so Play and Duck would throw later.
        if (numChannels < 1)
        {
            Debug.LogError("Audio Voice '" + name + "' has zero channels");
            return;
        }

        channels = new List<AudioSource>();

        for (int i=0; i<numChannels; i++)
        {
            AudioSource audioSrc = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
            audioSrc.volume         = volume;
            audioSrc.playOnAwake    = false;

            channels.Add(audioSrc);
        }
    }   // Init
        

    // Play the audio
    public void Play()
    {
            // Plays on the next channel in turn; if it is still busy without cutoff, or too soon,
            // the play is dropped.
            if ( (channels[nextChannel].isPlaying == false || allowCutoff) && (Time.time-lastPlayTime) > minInterval)
            {
                channels[nextChannel].clip = clips[Random.Range(0,clips.Length)];
                channels[nextChannel].Play();

                // Duck after short sounds
                if (duckTime > 0.0f)
                    AudioMixer.Duck(duckTime);

                // Set up the time we allowed the last one to play at, for next time
                lastPlayTime = Time.time;

                // Round-robin stays in the range 0 to numChannels-1.
                nextChannel++;
                if (nextChannel >= numChannels)
                    nextChannel = 0;
            }   // Can play
            else
            {
                // Interrupted, don't bother
                drops++;
            }
    }   // Play

    // Duck this individual sound by a percent
    public void Duck(float percent)
    {
        for (int i=0; i<numChannels; i++)
        {
            // Percent 0 gives full volume; e.g. volume 1 with percent 0.6 gives 0.4, never below
            // the mixer's minimum.
            channels[i].volume = Mathf.Clamp(volume * (1.0f-percent), AudioMixer.s_minVolume, 1.0f);
        }
    }   // Duck

}   // class VoiceInfo
