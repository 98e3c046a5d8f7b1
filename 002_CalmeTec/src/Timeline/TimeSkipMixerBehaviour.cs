/*
 * Drives playback jumps for a time-skip track. Init must run first: it maps marker names to their
 * clips, and ProcessFrame then looks up targets there for every clip in effect whose condition
 * holds, writing the target into the director's time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace CalmeTec.Timeline
{
    public class TimeSkipMixerBehaviour : PlayableBehaviour
    {
        private Dictionary<string, TimelineClip> MarkerClipsByName;

        public void Init(TimeSkipTrack track)
        {
            MarkerClipsByName = new Dictionary<string, TimelineClip>();

            foreach (var clip in track.GetClips())
            {
                var timeSkipAsset = clip.asset as TimeSkipAsset;
                // HoldTimeWhile clips are registered too, under their generated name; with
                // duplicate names the later clip in track order replaces the earlier.
                if (timeSkipAsset.Action == TimeSkipAsset.TimeSkipActionType.Marker || timeSkipAsset.Action == TimeSkipAsset.TimeSkipActionType.HoldTimeWhile)
                {
                    MarkerClipsByName[timeSkipAsset.MarkerName] = clip;
                }
            }

            foreach (var clip in track.GetClips())
            {
                var timeSkipAsset = clip.asset as TimeSkipAsset;
                // Missing targets are reported once here, when the mixer is built, not on every
                // frame.
                if (timeSkipAsset.Action == TimeSkipAsset.TimeSkipActionType.SkipToMarker && !MarkerClipsByName.ContainsKey(timeSkipAsset.MarkerName))
                {
                    Debug.LogError("Could not find a matching marker for a SkipToMarker clip: " + timeSkipAsset.MarkerName);
                }
            }
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            var inputCount = playable.GetInputCount();

			// Iterate over all input clips
			for (int i = 0; i < inputCount; ++i)
			{
                var inputPlayable = (ScriptPlayable<TimeSkipBehaviour>)playable.GetInput(i);
                var input = inputPlayable.GetBehaviour();
				
                // Only skip if this clip is in effect.
				if (!Mathf.Approximately(playable.GetInputWeight(i), 0f) && input.Action != TimeSkipAsset.TimeSkipActionType.Marker &&
                    BooleanCondition.Evaluate(input.Condition))
				{
                    var director = playable.GetGraph().GetResolver() as PlayableDirector;

                    var time = 0d;
                    if (input.Action == TimeSkipAsset.TimeSkipActionType.SkipToMarker)
                    {
                        // Example: a SkipToMarker clip naming a marker that starts at 2.5 s sets
                        // the director to 2.5 s.
                        time = MarkerClipsByName[input.MarkerName].start;
                    }
                    else if (input.Action == TimeSkipAsset.TimeSkipActionType.SkipToTime)
                    {
                        time = input.SkipToTime;
                    }
                    else if (input.Action == TimeSkipAsset.TimeSkipActionType.HoldTimeWhile)
                    {
                        // Jumping to this clip's own start each frame holds the playhead there
                        // until the condition fails.
                        time = MarkerClipsByName[input.MarkerName].start;
                    }

                    // If several clips act in one frame, the last input in order decides the time.
                    director.time = time;
				}
			}
        }
    }
}
