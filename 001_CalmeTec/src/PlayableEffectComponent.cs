/*
 * Base for effect components that other code triggers through Play.
 */
using UnityEngine;

public abstract class PlayableEffectComponent : MonoBehaviour
{
    public abstract void Play();
}
