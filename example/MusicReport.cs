using System.Collections;
using System.IO;
using System.Linq;
using CalmeTec;
using UnityEngine;
using UnityEngine.Audio;

namespace Example
{
    /// <summary>
    /// What the music player and the mixer do that no [audio] line shows, written in the frame it
    /// changes: the track fading out and falling silent, ducking under a jingle and its end, and
    /// the mixer snapshot the game moves to.
    /// </summary>
    public sealed class MusicReport
    {
        string LastMode = "off";
        AudioMixerSnapshot LastSnapshot;

        public void Frame(TextWriter output)
        {
            var player = MusicPlayer.FirstInstance;
            var source = player != null ? player.GetComponent<AudioSource>() : null;
            if (source != null)
            {
                string track = source.clip != null ? source.clip.name : "";
                var ducks = ((IDictionary)Kit.Get(player, "Ducks")).Values.Cast<object>().Select(d => (float)Kit.Get(d, "DuckedVolume")).ToList();
                string mode = !source.isPlaying ? "off" : (bool)Kit.Get(player, "FadingOut") ? "fading" : ducks.Count > 0 ? $"ducked to {ducks.Min() * 100:0} %" : "full";
                if (mode != LastMode)
                {
                    float seconds = (float)Kit.Get(player, "FadeVolume") / (float)Kit.Get(player, "FadeOutSpeed");
                    if (mode == "off") output.WriteLine("[music] off");
                    else if (mode == "fading") output.WriteLine($"[music] {track} fades out over {seconds:0.0} s");
                    else if (mode != "full") output.WriteLine($"[music] {track} {mode}");
                    else if (LastMode.StartsWith("ducked")) output.WriteLine($"[music] {track} back to full volume");
                    LastMode = mode;
                }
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
