/*
 * On Awake, writes the Sun transform's forward vector into _SunDirection on each child renderer
 * material that has it, unless the flag is off or no sun is set.
 */
using UnityEngine;

public class SetSunDirectionOnMaterials : MonoBehaviour
{
    [SerializeField] public bool SetOnAwake = true;
    [SerializeField] public Transform Sun;

    private void Awake()
    {
        if (!SetOnAwake)
        {
            return;
        }

        if (Sun == null)
        {
            return;
        }

        var sunDirection = Sun.forward;

        foreach (var renderer in GetComponentsInChildren<Renderer>())
        {
            // Reading renderer.materials yields per-renderer material instances, so shared
            // materials are left unchanged.
            foreach (var material in renderer.materials)
            {
                if (material.HasProperty("_SunDirection"))
                {
                    material.SetVector("_SunDirection", sunDirection);
                }
            }
        }
    }
}
