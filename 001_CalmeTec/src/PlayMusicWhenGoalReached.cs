/*
 * Exposes a serialized SoundVariants field read-only; FormerlySerializedAs keeps data stored under
 * the name OnReachedGoalMusic. Awake does nothing.
 */
using CalmeTec;
using Rewired.Utils.Libraries.TinyJson;
using UnityEngine;
using UnityEngine.Serialization;

public class PlayMusicWhenGoalReached : MonoBehaviour
{
    [FormerlySerializedAs("OnReachedGoalMusic")] [SerializeField] private SoundVariants _OnReachedGoalMusic;
    public SoundVariants OnReachedGoalMusic
    {
        get { return _OnReachedGoalMusic; }
    }
    
    void Awake()
    {
    }
}
