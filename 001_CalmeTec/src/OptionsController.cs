/*
 * Backs the options menu. Once GameManager.instance exists, it fills the volume sliders, the
 * resolution and render-scale dropdowns, and the mouse and fullscreen toggles from current
 * settings. It then attaches listeners that write each change back to GameManager.instance or
 * Screen. The volume setters and the On... methods are bound to UI events. The menu buttons push
 * sub-menus onto SceneStack, and the keyboard-layout toggle cycles the layout and repopulates
 * every control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using TMPro;
using Rewired;
using System.Linq;
using CalmeTec;

public class OptionsController : MonoBehaviour
{
    [SerializeField] Slider SFXVolumeSlider;
    [SerializeField] Slider MusicVolumeSlider;

    Resolution[] Resolutions;
    [SerializeField] TMP_Dropdown ResolutionDropdown;
    [SerializeField] TMP_Dropdown RenderScaleDropdown;
    [SerializeField] Toggle MouseUIToggle;
    [SerializeField] Toggle MouseMovementToggle;
    [SerializeField] Toggle FullscreenToggle;
    [ReorderableList]
    [SerializeField] List<GameObject> DisableInLevel;
    
    [SerializeField] SceneReference GameplayMenuScene;
    [SerializeField] SceneReference GraphicsMenuScene;
    [SerializeField] SceneReference SaveSlotsMenuScene;

    const string RenderScaleKey = "RenderScale";

    [SerializeField] TMP_Text KeyboardLayoutLabel;

    void Start()
    {
        StartCoroutine(UpdateStateOnGameManagerInit());
    }

    /// <summary>
    /// Polls each frame until the GameManager instance exists, then waits one more frame before
    /// filling the controls.
    /// </summary>
    IEnumerator UpdateStateOnGameManagerInit()
    {
        while (GameManager.instance == null)
        {
            yield return null;
        }
        yield return null;
        UpdateState();
    }

    private void UpdateState()
    {
        if (SFXVolumeSlider != null)
        {
            // SetValueWithoutNotify keeps the slider's change event, and so SetSFXVolume, from
            // firing while the stored value is shown.
            SFXVolumeSlider.SetValueWithoutNotify(GameManager.instance.AudioHelper.GetPerceptualVolume("SFXVolume"));
        }
        if (MusicVolumeSlider != null)
        {
            MusicVolumeSlider.SetValueWithoutNotify(GameManager.instance.AudioHelper.GetPerceptualVolume("MusicVolume"));
        }

        if (ResolutionDropdown != null)
        {
            // Only width and height are copied, so Distinct collapses modes that differ only in
            // refresh rate. For example, 1920 x 1080 at two refresh rates becomes one entry.
            this.Resolutions = Screen.resolutions.Select(resolution => new Resolution { width = resolution.width, height = resolution.height }).Distinct().ToArray();

            // UpdateState runs again when the keyboard layout changes, so the entries and the
            // listener are replaced, not appended.
            ResolutionDropdown.onValueChanged.RemoveAllListeners();
            ResolutionDropdown.options.Clear();
            for (int i = 0; i < Resolutions.Length; i++)
            {
                ResolutionDropdown.options.Add(new TMP_Dropdown.OptionData(ResToString(Resolutions[i])));
                // The entry matching the current screen size is preselected before the listener is
                // attached, so preselecting does not write ScreenResolution back.
                if (Screen.width == Resolutions[i].width && Screen.height == Resolutions[i].height)
                {
                    ResolutionDropdown.value = i;
                }
            }
            ResolutionDropdown.RefreshShownValue();
            ResolutionDropdown.onValueChanged.AddListener((int selectedIndex) =>
            {
                // The index maps back into Resolutions, which is rebuilt in step with the options
                // on each UpdateState.
                GameManager.instance.ScreenResolution = new Vector2Int(Resolutions[ResolutionDropdown.value].width, Resolutions[ResolutionDropdown.value].height);
            });
        }
        if (RenderScaleDropdown != null)
        {
            // Dropdown index i maps to RenderScales[i]: 0 gives 0.5, 1 gives 1 and 2 gives 2. The
            // three labels below must stay in this order.
            float[] RenderScales = new float[] { 0.5f, 1, 2 };

            RenderScaleDropdown.onValueChanged.RemoveAllListeners();
            RenderScaleDropdown.options.Clear();
            RenderScaleDropdown.options.Add(new TMP_Dropdown.OptionData("Half render resolution"));
            RenderScaleDropdown.options.Add(new TMP_Dropdown.OptionData("Normal render resolution"));
            RenderScaleDropdown.options.Add(new TMP_Dropdown.OptionData("2x supersampling"));
            for (int i = 0; i < RenderScales.Length; i++)
            {
                // Compared with a 0.01 tolerance. A stored scale such as 0.75 matches no entry,
                // and the value is left unchanged.
                if (Mathf.Abs(GameManager.instance.RenderScale - RenderScales[i]) < 0.01f)
                {
                    RenderScaleDropdown.value = i;
                }
            }
            RenderScaleDropdown.RefreshShownValue();
            RenderScaleDropdown.onValueChanged.AddListener((int selectedIndex) =>
            {
                GameManager.instance.RenderScale = RenderScales[RenderScaleDropdown.value];
            });
        }
        if (MouseUIToggle != null)
        {
            // Listeners are removed before isOn is set, so showing the stored value does not fire
            // an old listener that writes it back. The same order holds for the toggles below.
            MouseUIToggle.onValueChanged.RemoveAllListeners();
            MouseUIToggle.isOn = GameManager.instance.MouseUIAlwaysOn;
            MouseUIToggle.onValueChanged.AddListener((bool isOn) =>
            {
                GameManager.instance.MouseUIAlwaysOn = MouseUIToggle.isOn;
            });
        }
        if (MouseMovementToggle != null)
        {
            MouseMovementToggle.onValueChanged.RemoveAllListeners();
            MouseMovementToggle.isOn = GameManager.instance.MouseMovementEnabled;
            MouseMovementToggle.onValueChanged.AddListener((bool isOn) =>
            {
                GameManager.instance.MouseMovementEnabled = MouseMovementToggle.isOn;
            });
        }
        if (FullscreenToggle != null)
        {
            FullscreenToggle.onValueChanged.RemoveAllListeners();
            FullscreenToggle.isOn = Screen.fullScreen;
            FullscreenToggle.onValueChanged.AddListener((bool isOn) =>
            {
                Screen.fullScreen = FullscreenToggle.isOn;
            });
        }
        if (KeyboardLayoutLabel != null)
        {
            KeyboardLayoutLabel.SetText("Layout: " + GameManager.instance.CurrentKeyboardLayoutName);
        }
        // These objects are only deactivated here, never reactivated.
        if (GameManager.instance.InLevel)
        {
            foreach (var gameObject in DisableInLevel)
            {
                gameObject.SetActive(false);
            }
        }
    }

    static string ResToString(Resolution res)
    {
        return (res.width + " x " + res.height);
    }

    void OnDisable()
    {
        // Writes PlayerPrefs to disk, including the volumes that SetSFXVolume and SetMusicVolume
        // stored there.
        PlayerPrefs.Save();
    }

    public void OnOpenSaveSlotsMenu()
    {
        if (GameManager.instance == null) return;
        // Save slots cannot be opened from inside a level.
        if (GameManager.instance.InLevel) return;
        if (SceneStack.Instance == null || SaveSlotsMenuScene == null) return;

        SceneStack.Instance.PushSceneOnTop(SaveSlotsMenuScene);
    }

    public void OnOpenGameplayMenu()
    {
        if (GameManager.instance == null) return;
        if (SceneStack.Instance == null || GameplayMenuScene == null) return;

        SceneStack.Instance.PushSceneOnTop(GameplayMenuScene);
    }

    public void OnOpenGraphicsMenu()
    {
        if (GameManager.instance == null) return;
        if (SceneStack.Instance == null || GraphicsMenuScene == null) return;

        SceneStack.Instance.PushSceneOnTop(GraphicsMenuScene);
    }

    public void OnToggleKeyboardLayout()
    {
        if (GameManager.instance == null) return;
        // Nothing happens until Rewired is initialised. After that, the layout label and every
        // control are refreshed for the new layout.
        if (!ReInput.isReady)
        {
            return;
        }
        GameManager.instance.NextKeyboardLayout();
        UpdateState();
    }

    /// <summary>
    /// sliderValue is treated as a perceptual volume and also stored in PlayerPrefs. UpdateState
    /// reads it back with GetPerceptualVolume.
    /// </summary>
    public void SetSFXVolume(float sliderValue)
    {
        if (GameManager.instance == null) return;

        GameManager.instance.AudioHelper.SetPerceptualVolume("SFXVolume", sliderValue, setInPlayerPrefs: true);
    }

    public void SetMusicVolume(float sliderValue)
    {
        if (GameManager.instance == null) return;

        GameManager.instance.AudioHelper.SetPerceptualVolume("MusicVolume", sliderValue, setInPlayerPrefs: true);
    }
}
