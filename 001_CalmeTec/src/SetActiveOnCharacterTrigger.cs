/*
 * Polls TriggeringCharacter every frame. When its TriggerSet flag is up, it activates Target and
 * clears the flag, so it reacts once per trigger.
 */
using UnityEngine;

public class SetActiveOnCharacterTrigger : MonoBehaviour
{
    [SerializeField]
    private GameObject Target;
    [SerializeField]
    private Character TriggeringCharacter;
    [SerializeField]
    private bool FadeInGraphic = true;
    private void Update()
    {
        if (TriggeringCharacter != null)
        {
            if (TriggeringCharacter.TriggerSet)
            {
                Target.SetActive(true);
                TriggeringCharacter.TriggerSet = false;

                if (FadeInGraphic)
                {
                    var graphic = Target.GetComponent<UnityEngine.UI.Graphic>();
                    if (graphic != null)
                    {
                        graphic.canvasRenderer.SetAlpha(0);
                        // Starts from fully transparent and fades to opaque over one second,
                        // ignoring time scale.
                        graphic.CrossFadeAlpha(1f, 1f, true);
                    }
                }

            }
        }
    }
}
