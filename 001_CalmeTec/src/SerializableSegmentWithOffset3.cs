/*
 * A Unity-serializable pairing of a SerializablePathSegment3 with a Vector3 offset, both public
 * and set by the constructor.
 */
using UnityEngine;

[System.Serializable]
public class SerializableSegmentWithOffset3
{
    [SerializeField] public SerializablePathSegment3 Path;
    [SerializeField] public Vector3 Offset;

    public SerializableSegmentWithOffset3(SerializablePathSegment3 path, Vector3 offset)
    {
        Path = path;
        Offset = offset;
    }
}
