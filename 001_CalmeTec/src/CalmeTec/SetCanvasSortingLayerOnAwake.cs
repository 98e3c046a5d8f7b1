using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Set canvas sorting layer from script, convenient if prefab is gathered from an asset bundle where layers are busted.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class SetCanvasSortingLayerOnAwake : MonoBehaviour
    {
        [SerializeField]
        private string SortingLayerName;

        private void Awake()
        {
            GetComponent<Canvas>().sortingLayerName = SortingLayerName;
        }
    }
}
