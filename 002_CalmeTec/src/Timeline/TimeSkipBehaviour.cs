/*
 * Per-clip data the time-skip mixer reads each frame: condition, action, target marker and target
 * time.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace CalmeTec.Timeline
{
    public class TimeSkipBehaviour : PlayableBehaviour
    {
        public BooleanCondition Condition;
        public TimeSkipAsset.TimeSkipActionType Action;
        public String MarkerName;
        public double SkipToTime;
    }
}
