/*
 * Eases a caller-owned angle toward a preferred heading once the caller stops controlling it.
 * Preferred headings lie refocusSectorMaxAngleFromCardinal either side of each multiple of 90. An
 * angle already strictly inside such a sector is kept as it is. UpdateRefocusAngle is called every
 * frame: control frames pick the target and reset the idle timer, while idle frames wait
 * angleRefocusDelay seconds and then damp toward that target.
 */
using UnityEngine;

namespace CalmeTec
{
    public class CardinalRefocuser : MonoBehaviour
    {
        [SerializeField]
        private float angleRefocusDelay = 0.2f;
        [SerializeField]
        private float refocusSectorMaxAngleFromCardinal = 30f;
        [SerializeField]
        private float smoothTime = 1f;

        private float refocusAngle = 0f;
        private float angleSmoothVelocity = 0f;

        private float sinceAngleControl = 0f;

        public void ResetRefocusAngle(float angle)
        {
            // Zeroing the velocity makes the next damp start from rest instead of carrying speed
            // over from an earlier one.
            angleSmoothVelocity = 0f;
            refocusAngle = GetNearestRefocusAngle(angle);
        }

        public void UpdateRefocusAngle(bool isControlling, ref float angle)
        {
            if(isControlling)
            {
                sinceAngleControl = 0f;
                ResetRefocusAngle(angle);
            }
            else 
            {
                sinceAngleControl += Time.deltaTime;
                if(sinceAngleControl > angleRefocusDelay)
                {
                    angle = Mathf.SmoothDampAngle(angle, refocusAngle, ref angleSmoothVelocity, smoothTime, Mathf.Infinity, Time.deltaTime);
                }
            }
        }

        public float GetNearestRefocusAngle(float fromAngle)
        {
            float bestAngle = refocusSectorMaxAngleFromCardinal;
            float smallestAbsDeltaAngle = 90f;
            for (int i = 0; i < 4; i++)
            {
                float negativeAngle = -refocusSectorMaxAngleFromCardinal + i * 90f;
                float positiveAngle = refocusSectorMaxAngleFromCardinal + i * 90f;
                
                float positiveDeltaAngle = Mathf.DeltaAngle(fromAngle, positiveAngle);
                float negativeDeltaAngle = Mathf.DeltaAngle(fromAngle, negativeAngle);

                // This fires only when fromAngle lies inside the sector around the cardinal
                // opposite i*90. With sector 30 and fromAngle 10, at i = 2 the deltas to 150 and
                // 210 are 140 and -160, so 10 is kept.
                if(negativeDeltaAngle > 0f && positiveDeltaAngle < 0f)
                {
                    // between two refocus angles that share (opposite sign) cardinal; simply refocus on the current angle
                    bestAngle = fromAngle;
                    smallestAbsDeltaAngle = 0f;
                    break;
                }

                // Only strictly smaller deltas win, so ties keep the earlier candidate: 45 gives
                // 30, while 50 gives 60.
                if(Mathf.Abs(positiveDeltaAngle) < smallestAbsDeltaAngle)
                {
                    smallestAbsDeltaAngle = Mathf.Abs(positiveDeltaAngle);
                    bestAngle = positiveAngle;
                }

                if(Mathf.Abs(negativeDeltaAngle) < smallestAbsDeltaAngle)
                {
                    smallestAbsDeltaAngle = Mathf.Abs(negativeDeltaAngle);
                    bestAngle = negativeAngle;
                }
            }
            return bestAngle;
        }
    }
}
