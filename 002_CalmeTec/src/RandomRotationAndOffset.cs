/*
 * On Awake, shifts the object along world X and Z and turns it about its own up axis by random
 * amounts from Config. Each amount is a curve sample at a uniform random point, scaled by its
 * multiplier and given a random sign.
 */
using UnityEngine;

namespace CalmeTec
{
    public class RandomRotationAndOffset : MonoBehaviour
    {
        [SerializeField]
        private RandomRotationAndOffsetConfig Config;

        public static float RandomSign 
        {
            get 
            {
                // A value of exactly 0.5 or below gives -1.
                return Random.value > 0.5f ? 1f : -1f;
            }
        }

        private void Awake()
        {
            transform.position += new Vector3(RandomSign * Config.XOffsetMult * Config.OffsetCurve.Evaluate(Random.value), 0f, RandomSign * Config.ZOffsetMult * Config.OffsetCurve.Evaluate(Random.value));
            transform.rotation *= Quaternion.AngleAxis(RandomSign * Config.YRotationMult * Config.RotationExtentCurve.Evaluate(Random.value), Vector3.up);
        }        
    }
}
