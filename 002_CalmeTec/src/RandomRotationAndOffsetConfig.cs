using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// How far RandomRotationAndOffset may move and turn an object. Each curve maps a uniform
    /// random value in 0..1 to a fraction of the matching multiplier.
    /// </summary>
    [CreateAssetMenu(menuName = "CalmeTec/Random Rotation And Offset Config")]
    public class RandomRotationAndOffsetConfig : ScriptableObject
    {
        [SerializeField]
        private float _XOffsetMult;
        public float XOffsetMult => _XOffsetMult;

        [SerializeField]
        private float _ZOffsetMult;
        public float ZOffsetMult => _ZOffsetMult;

        /// <summary>
        /// In degrees.
        /// </summary>
        [SerializeField]
        private float _YRotationMult;
        public float YRotationMult => _YRotationMult;

        [SerializeField]
        private AnimationCurve _OffsetCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        public AnimationCurve OffsetCurve => _OffsetCurve;

        [SerializeField]
        private AnimationCurve _RotationExtentCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        public AnimationCurve RotationExtentCurve => _RotationExtentCurve;
    }
}
