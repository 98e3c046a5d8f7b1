/*
 * Applies per-scene presentation settings through the game manager and the last initialized level.
 * Awake can flatten the water plane's waves. Each Update pushes the in-level UI flag and each
 * character's selected-indicator flag, and it can also handle developer glance keys. Disabling the
 * component turns the in-level UI back on.
 */
using CalmeTec;

using UnityEngine;

/// <summary>
/// Contains options to control level behaviour encapsulated in the game
/// manager, such as whether UI of the level editor (which isn't reachable)
/// gluttering the screen is displayed, and so on.
///
/// Create an empty game object, then add this component.
/// </summary>
public class DecorativeLevelSettings : MonoBehaviour
{
    /// <summary>
    /// FormerlySerializedAs keeps values that were saved under the old field name.
    /// </summary>
    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("DisableWaterWaves")]
    bool DisableWaterWavesOnAwake = true;

    [SerializeField]
    bool EnableDeveloperControls = true;
    [SerializeField]
    bool GlanceKeyTriggersSelectSound = true;

    [SerializeField]
    bool InLevelUIEnabled;

    [SerializeField]
    bool SelectedIndicatorEnabled;

    MeshRenderer Water;

    private void Awake()
    {
        if (DisableWaterWavesOnAwake)
        {
            var waterPlane = GameObject.Find("WaterPlane");
            // If no object is named WaterPlane, the waves are left as they are.
            if (waterPlane != null)
            {
                Water = waterPlane.GetComponent<MeshRenderer>();
                Water.material.SetVector("_WaveAmplitude", Vector4.zero);
                Water.material.SetFloat("_WaveSpeed", 0);
                Water.material.SetFloat("_NormalTextureScrollSpeed", 0);
            }
        }
    }

    private void OnDisable()
    {
        if (GameManager.instance == null)
            return;
        GameManager.instance.InLevelUIEnabled = true;
    }

    private void Update()
    {
        if (GameManager.instance == null)
            return;
        // This is written every frame, so while the component is enabled it overrides any other
        // setting of the flag.
        GameManager.instance.InLevelUIEnabled = InLevelUIEnabled;

        var level = Level.LastInitializedLevel;
        if (level == null) return;

        foreach (var character in level.AllCharacters)
            character.SelectedIndicatorDisabled = !SelectedIndicatorEnabled;

        if (EnableDeveloperControls)
        {
            UpdateDeveloperControls(level);
        }
    }

    private void UpdateDeveloperControls(Level level)
    {
        // G makes characters glance at the main camera: with Left Control held, every character
        // with a HeadTurner glances; otherwise only the selected one does. Left Shift passes the
        // invert flag.
        if (Input.GetKeyDown(KeyCode.G))
        {
            var cameraTransform = Camera.main.transform;
            bool invert = Input.GetKey(KeyCode.LeftShift);
            if (Input.GetKey(KeyCode.LeftControl)) // Glance at all
            {
                foreach (var character in level.AllCharacters)
                {
                    var glancer = character.GetComponent<HeadTurner>();
                    if (glancer != null)
                            glancer.GlanceAt(cameraTransform, invert);
                }
            }
            else if (level.SelectedCharacter != null) // Glance at selected
            {
                // With this option set, the selected character fires its selection event instead
                // of glancing.
                if (GlanceKeyTriggersSelectSound)
                {
                    level.SelectedCharacter.OnCharacterSelected.Invoke();
                }
                else
                {
                    var glancer = level.SelectedCharacter.GetComponent<HeadTurner>();
                    if (glancer != null)
                        glancer.GlanceAt(cameraTransform, invert);
                }
            }
        }
    }
}
