/*
 * A MonoBehaviour with no members and no behaviour of its own.
 */
using UnityEngine;

public class Ground : MonoBehaviour
{
}
