using System;
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// A scene picked in the inspector, kept as the path Unity gives a scene
    /// (e.g. "Assets/Scenes/Level.unity"), and usable wherever a scene path string is expected.
    /// </summary>
    [Serializable]
    public class SceneReference
    {
        [SerializeField]
        private string _ScenePath = string.Empty;

        public string ScenePath
        {
            get { return _ScenePath; }
            set { _ScenePath = value; }
        }

        /// <summary>
        /// A null reference converts to null, so string.IsNullOrEmpty treats it as no scene.
        /// </summary>
        public static implicit operator string(SceneReference sceneReference)
        {
            return sceneReference?.ScenePath;
        }

        public override string ToString()
        {
            return ScenePath;
        }
    }
}
