using System.IO;
using CalmeTec;
using UnityEngine;
using UnityEngine.Audio;

namespace Example
{
    /// <summary>
    /// What the music player's audio source and the mixer do that no [audio] line shows: each
    /// change of the track's volume (a fade or a duck) once it has settled, the track falling
    /// silent, and the mixer snapshot the game moves to.
    /// </summary>
    public sealed class MusicReport
    {
        string LastTrack;
        bool WasPlaying;
        float LastVolume, LastTime, From = -1, Since, Until;
        AudioMixerSnapshot LastSnapshot;

        public void Frame(TextWriter output)
        {
            var player = MusicPlayer.FirstInstance;
            var source = player != null ? player.GetComponent<AudioSource>() : null;
            if (source != null)
            {
                string track = source.clip != null ? source.clip.name : "";
                float now = Time.unscaledTime;
                if (track != LastTrack || source.isPlaying && !WasPlaying) (LastTrack, LastVolume, From) = (track, source.volume, -1); // a track starts at its own volume
                bool moving = WasPlaying && source.volume != LastVolume;
                if (moving && From < 0) (From, Since) = (LastVolume, LastTime);
                if (moving) Until = now;
                if (From >= 0 && (!moving || !source.isPlaying))
                {
                    output.WriteLine($"[music] {track} volume {From * 100:0} % to {source.volume * 100:0} % in {Until - Since:0.0} s");
                    From = -1;
                }
                if (WasPlaying && !source.isPlaying) output.WriteLine("[music] off");
                (LastVolume, LastTime, WasPlaying) = (source.volume, now, source.isPlaying);
            }

            var mixer = GameManager.instance != null ? Kit.Get(GameManager.instance, "Mixer") as AudioMixer : null;
            if (mixer != null && mixer.HostCurrentSnapshot != LastSnapshot)
            {
                LastSnapshot = mixer.HostCurrentSnapshot;
                output.WriteLine($"[mixer] snapshot {LastSnapshot.name} ({mixer.HostTransitionSeconds:0.0} s)");
            }
        }
    }
}
