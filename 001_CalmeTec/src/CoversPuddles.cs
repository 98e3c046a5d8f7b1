/*
 * A serialized on/off flag that any code can read but only subclasses can change.
 */
using UnityEngine;

public class CoversPuddles :MonoBehaviour
{   
    [SerializeField]
    private bool _CoverActive = true;
    public bool CoverActive
    {
        get
        {
            return _CoverActive;
        }
        protected set
        {
            _CoverActive = value;
        }
    }
}
