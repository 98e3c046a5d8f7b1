using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Evenly-spaced dotted path.
    /// </summary>
    public class DottedPath : MonoBehaviour
    {
        [SerializeField]
        private GameObject _DotPrefab;

        [SerializeField]
        private float _Scale = 1;

        [SerializeField]
        private float _Interval = 1;

        [SerializeField]
        private bool _RotateDots = false;

        // store the local-space Path3D of this.
        // this is created relative to Start/End of the parent, so just position this object relative to them and the local path will be correct
        private Path3 _LocalPath;

        private List<GameObject> Dots = new List<GameObject>();

        private void DestroyAllDots()
        {
            foreach(GameObject dot in Dots)
            {
                UnityEngine.Object.Destroy(dot);
            }
            Dots.Clear();
        }

        /// <summary>
        /// The gizmo draws only the straight line from start to end, not the curve.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.matrix = transform.localToWorldMatrix;

            if(_LocalPath != null)
            {
                Gizmos.DrawLine(_LocalPath.StartPoint, _LocalPath.EndPoint);
            }
        }

        private GameObject CreateDot(Vector3 position, Quaternion rotation)
        {
            GameObject go = Instantiate(_DotPrefab, transform);
            go.transform.localPosition = position;
            go.transform.localRotation = rotation;
            go.transform.localScale = Vector3.one * _Scale;
            return go;
        }

        private void Awake()
        {
            UpdateDots();
        }

        public void UpdateLocalPath(Path3 path)
        {
            _LocalPath = path;
            UpdateDots();
        }

        /// <summary>
        /// Dots are destroyed and rebuilt on every call, so none are left over from an earlier
        /// path. With a null path, none are shown.
        /// </summary>
        private void UpdateDots()
        {
            DestroyAllDots();

            if(_LocalPath == null)
            {
                return;
            }

            // find the intervals to divide the path into,
            // with one at the very end and the start to start start/end dots exactly there
            foreach(float t in Mathl.DividedEvenly(_LocalPath.Length, _Interval, true))
            {
                Vector3 position = _LocalPath.GetPosition(t);
                Quaternion rotation = Quaternion.identity;
                if(_RotateDots)
                {
                    // LookRotation needs a tangent that isn't zero.
                    rotation = Quaternion.LookRotation(_LocalPath.GetTangent(t));
                }
                Dots.Add(CreateDot(position, rotation));
            }
        }
    }
}
