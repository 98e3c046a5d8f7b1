/*
 * Pushes a scene's skybox, ambient lighting and reflection settings into RenderSettings. Apply has
 * a runtime path, taken from Start when ApplyOnStart is set, and an editor path. At runtime it
 * makes its own scene active and refreshes environment lighting. Where the platform can copy
 * render textures to textures, it also renders the skybox into a hidden realtime reflection probe
 * and copies the result into a cubemap used as the custom default reflection. The editor path sets
 * skybox reflection mode and resolution instead.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace CalmeTec
{
    public class SceneRenderSettingsHelper : MonoBehaviour
    {
        [SerializeField]
        private bool ApplyOnStart = false;

        [SerializeField]
        private Material Skybox = null;
        [SerializeField]
        private AmbientMode AmbientMode = AmbientMode.Skybox;
        /// <summary>
        /// ShowIf calls the named method below, so the colour fields appear in the inspector only
        /// for the ambient mode that uses them.
        /// </summary>
        [ShowIf("IsUsingFlatAmbient")]
        [SerializeField]
        private Color AmbientLight = Color.white;
        [ShowIf("IsUsingAmbientTrilight")]
        [SerializeField]
        private Color SkyColor = Color.white;
        [ShowIf("IsUsingAmbientTrilight")]
        [SerializeField]
        private Color EquatorColor = Color.grey;
        [ShowIf("IsUsingAmbientTrilight")]
        [SerializeField]
        private Color GroundColor = Color.black;
        [Slider(0, 8)]
        [SerializeField]
        private float AmbientIntensity = 1;
        [Slider(0, 1)]
        [SerializeField]
        private float ReflectionIntensity = 1;
        /// <summary>
        /// The inspector offers only the powers of two from 16 to 2048 listed in ResolutionValues.
        /// </summary>
        [Dropdown("ResolutionValues")]
        [SerializeField]
        private int ReflectionResolution;

        private DropdownList<int> ResolutionValues = new()
        {
            { "16", 16 },
            { "32", 32 },
            { "64", 64 },
            { "128", 128 },
            { "256", 256 },
            { "512", 512 },
            { "1024", 1024 },
            { "2048", 2048 },
        };

        private bool IsUsingFlatAmbient()
        {
            return AmbientMode == AmbientMode.Flat;
        }

        private bool IsUsingAmbientTrilight()
        {
            return AmbientMode == AmbientMode.Trilight;
        }

        private void Start()
        {
            if (ApplyOnStart)
            {
                Apply(inEditor: false);
            }
        }

        private UnityEngine.ReflectionProbe CreateSkyboxProbe(int resolution)
        {
            GameObject probeObject = new("Default Reflection Probe");
            probeObject.transform.SetParent(transform);
            // Placed far below the scene with a culling mask of 0, so the probe draws no objects,
            // only the skybox through its clear flags.
            probeObject.transform.position = new Vector3(0, -1000, 0);

            ReflectionProbe probe = probeObject.AddComponent<ReflectionProbe>();

            probe.resolution = resolution;
            probe.size = new Vector3(1, 1, 1);
            probe.cullingMask = 0;
            probe.clearFlags = ReflectionProbeClearFlags.Skybox;
            probe.mode = ReflectionProbeMode.Realtime;
            // ViaScripting means the probe renders only when RenderProbe is called, and
            // NoTimeSlicing renders all faces in one go.
            probe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
            probe.timeSlicingMode = ReflectionProbeTimeSlicingMode.NoTimeSlicing;

            return probe;
        }

        private void Apply(bool inEditor)
        {
            if (!inEditor)
            {
                // RenderSettings belong to the active scene, so this scene must be active before
                // they are written.
                SceneManager.SetActiveScene(gameObject.scene);
            }

            RenderSettings.skybox = Skybox;
            RenderSettings.ambientIntensity = AmbientIntensity;

            RenderSettings.ambientMode = AmbientMode;
            // Only the colours the chosen mode uses are written; for other modes the colour fields
            // are left untouched.
            switch (RenderSettings.ambientMode)
            {
                case AmbientMode.Trilight:
                    RenderSettings.ambientSkyColor = SkyColor;
                    RenderSettings.ambientEquatorColor = EquatorColor;
                    RenderSettings.ambientGroundColor = GroundColor;
                    break;
                case AmbientMode.Flat:
                    RenderSettings.ambientLight = AmbientLight;
                    break;
                default:
                    break;
            }

            RenderSettings.reflectionIntensity = ReflectionIntensity;
            if (inEditor)
            {
                RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Skybox;
                RenderSettings.defaultReflectionResolution = ReflectionResolution;
            }
            else
            {
                // Recomputes ambient lighting from the settings just written.
                DynamicGI.UpdateEnvironment();

                // Without render-texture-to-texture copies no probe is made, and the default
                // reflection mode stays as it was.
                if (SystemInfo.copyTextureSupport.HasFlag(CopyTextureSupport.RTToTexture))
                {
                    UnityEngine.ReflectionProbe probe = CreateSkyboxProbe(ReflectionResolution);
                    StartCoroutine(CopyProbeToCustomReflectionWhenDone(probe));
                }
            }
        }

        private IEnumerator CopyProbeToCustomReflectionWhenDone(UnityEngine.ReflectionProbe probe)
        {
            // RenderProbe returns an id, and the coroutine checks it once per frame until that
            // render has finished.
            int renderId = probe.RenderProbe();
            while (!probe.IsFinishedRendering(renderId))
            {
                yield return null;
            }

            // Matches the probe's resolution, uses half floats when the probe renders HDR, and has
            // mipmaps, so CopyTexture gets matching sizes.
            Cubemap cubemap = new(probe.resolution, probe.hdr ? TextureFormat.RGBAHalf : TextureFormat.RGBA32, true)
            {
                name = "AutoDownsampledSkybox",
            };

            Graphics.CopyTexture(probe.texture, cubemap);

            RenderSettings.customReflection = cubemap;
            // Custom mode makes RenderSettings use the copied cubemap instead of the skybox for
            // default reflections.
            RenderSettings.defaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode.Custom;
        }
    }
}
