/*
 * Is notified with the character's component when that character gets off a cape.
 */
using UnityEngine;

public interface GotOffCapeListener {
    void OnCharacterGotOffCape(MonoBehaviour character);
}
