/*
 * Holds an inspector-assigned Transform and has no behaviour.
 */
using UnityEngine;

namespace CalmeTec
{

public class RotateHelperY : MonoBehaviour
{
    [SerializeField]
    private Transform AffectedObject;
}

}
