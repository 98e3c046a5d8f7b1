using UnityEngine;
using UnityEngine.Audio;

namespace CalmeTec
{
    /// <summary>
    /// Allows for simplified audio mixer control. Uses perceptual and linear values.
    /// </summary>
    public class AudioSettingsHelper
    {
        /// <summary>
        /// Constant used to convert perceptual values to linear ones.
        /// </summary>
        private const float PERCEPTUAL_EXPONENT = 2.5f;

        /// <summary>
        /// The audio mixer to control.
        /// </summary>
        private AudioMixer Mixer;

        /// <summary>
        /// Constructor for the audio settings helper.
        /// </summary>
        /// <param name="mixer">The audio mixer to control.</param>
        public AudioSettingsHelper(AudioMixer mixer)
        {
            // The mixer may be null. Every getter then reports full volume and every setter does
            // nothing.
            Mixer = mixer;
        }

        /// <summary>
        /// Converts a linear audio value to decibels.
        /// Note that this method doesn't work in the context of the perceptual conversion functions.
        /// </summary>
        /// <param name="linearValue">Linear value to convert to decibels.</param>
        /// <returns>The equivalent decibel value.</returns>
        public static float ConvertLinearToDB(float linearValue)
        {
            // The minimum value of this clamp is based on the lowest value allowed by the AudioMixer.
            return Mathf.Log10(Mathf.Clamp(linearValue, 0.0001f, 1f)) * 20f;
        }

        /// <summary>
        /// Converts an audio decibel value to a linear value.
        /// </summary>
        /// <param name="dbValue">Decibel value to convert to linear.</param>
        /// <returns>The equivalent linear value.</returns>
        public static float ConvertDBToLinear(float dbValue)
        {
            // This is not clamped, so positive dB gives values above 1. For example, -20 dB gives
            // 0.1, 0 dB gives 1 and +6 dB gives about 2.
            return Mathf.Pow(10f, dbValue / 20f);
        }

        /// <summary>
        /// Converts an audio perceptual value to decibels.
        /// </summary>
        /// <param name="perceptualValue">Perceptual value to convert to decibels.</param>
        /// <returns>The equivalent decibel value.</returns>
        public static float ConvertPerceptualToDB(float perceptualValue)
        {
            // The result stays within -80..0 dB, because the linear value is clamped to 0.0001..1
            // before the log (20 * log10(0.0001) = -80).
            return ConvertLinearToDB(ConvertPerceptualToLinear(perceptualValue));
        }

        /// <summary>
        /// Converts an audio decibel value to perceptual.
        /// </summary>
        /// <param name="dbValue">Decibel value to convert to perceptual.</param>
        /// <returns>The equivalent perceptual value.</returns>
        public static float ConvertDBToPerceptual(float dbValue)
        {
            // Decibels above 0 give a linear value above 1, which the perceptual conversion clamps
            // to 1.
            return ConvertLinearToPerceptual(ConvertDBToLinear(dbValue));
        }

        /// <summary>
        /// Converts an audio perceptual value to linear.
        /// </summary>
        /// <param name="perceptualValue">Perceptual value to convert to linear.</param>
        /// <returns>The equivalent linear value.</returns>
        public static float ConvertPerceptualToLinear(float perceptualValue)
        {
            // min = 0.0001^(1/2.5), about 0.0251, so perceptual 0 maps back to the mixer floor of
            // 0.0001. As an example, perceptual 0.5 gives lerped 0.5125, which is linear 0.188 or
            // about -14.5 dB.
            float min = Mathf.Pow(0.0001f, 1f / PERCEPTUAL_EXPONENT);
            // Lerp to the perceptual value between the min and 1.
            float lerped = Mathf.Clamp01((perceptualValue * (1f - min)) + min);
            // Convert the lerped value into a more perceptual one.
            return Mathf.Pow(lerped, PERCEPTUAL_EXPONENT);
        }

        /// <summary>
        /// Converts an audio linear value to perceptual.
        /// </summary>
        /// <param name="linearValue">Linear value to convert to perceptual.</param>
        /// <returns>The equivalent perceptual value.</returns>
        public static float ConvertLinearToPerceptual(float linearValue)
        {
            // This inverts ConvertPerceptualToLinear for linear values in 0.0001..1. Values below
            // that range come out as 0 and values above it as 1.
            float percept = Mathf.Pow(linearValue, 1f / PERCEPTUAL_EXPONENT);
            // This must match min in ConvertPerceptualToLinear, or a round trip through both
            // conversions will drift.
            float min = Mathf.Pow(0.0001f, 1f / PERCEPTUAL_EXPONENT);
            // Lerp backwards from percept to the perceptual value between the min and 1.
            return Mathf.Clamp01((percept - min) / (1f - min));
        }

        /// <summary>
        /// Gets the perceptual volume of a certain volume parameter.
        /// </summary>
        /// <param name="name">Name of the volume parameter.</param>
        /// <returns>A perceptual value representing the volume.</returns>
        public float GetPerceptualVolume(string name)
        {
            if (Mixer == null)
            {
                return 1f;
            }

            // Try getting the volume.
            if (Mixer.GetFloat(name, out float value))
            {
                // GetFloat returns false when no exposed parameter has this name, and that case
                // also reports full volume.
                return ConvertDBToPerceptual(value);
            }

            return 1f;
        }

        /// <summary>
        /// Gets the linear volume of a certain volume parameter.
        /// </summary>
        /// <param name="name">Name of the volume parameter.</param>
        /// <returns>A linear value representing the volume.</returns>
        public float GetLinearVolume(string name)
        {
            if (Mixer == null)
            {
                return 1f;
            }

            // Try getting the volume.
            if (Mixer.GetFloat(name, out float value))
            {
                return ConvertDBToLinear(value);
            }

            return 1f;
        }

        /// <summary>
        /// Sets the perceptual volume of a certain volume parameter.
        /// </summary>
        /// <param name="name">Name of the volume parameter.</param>
        /// <param name="perceptualValue">The new perceptual volume.</param>
        /// <param name="setInPlayerPrefs">Whether to also set a linear version of the volume in the player prefs.</param>
        public void SetPerceptualVolume(string name, float perceptualValue, bool setInPlayerPrefs = true)
        {
            if (Mixer == null)
            {
                return;
            }

            // Set the actual DB volume.
            Mixer.SetFloat(name, ConvertPerceptualToDB(perceptualValue));
            
            // Set the player prefs if necessary.
            if (setInPlayerPrefs)
            {
                // Prefs hold the linear value, not the perceptual one, so perceptual 0 is stored
                // as 0.0001. LoadVolumeFromPlayerPrefs converts it back.
                PlayerPrefs.SetFloat(KeyForFloatName(name), ConvertPerceptualToLinear(perceptualValue));
            }
        }

        /// <summary>
        /// Sets the linear volume of a certain volume parameter.
        /// </summary>
        /// <param name="name">Name of the volume parameter.</param>
        /// <param name="linearValue">The new linear volume.</param>
        /// <param name="setInPlayerPrefs">Whether to also set the linear volume in the player prefs.</param>
        public void SetLinearVolume(string name, float linearValue, bool setInPlayerPrefs = true)
        {
            if (Mixer == null)
            {
                return;
            }

            // Set the actual DB volume. Yeah, it gets converted to DB under the table.
            Mixer.SetFloat(name, ConvertLinearToDB(linearValue));
            
            // Set the player prefs if necessary.
            if (setInPlayerPrefs)
            {
                // The unclamped value is stored, so prefs can hold values outside 0.0001..1 even
                // though the mixer receives the clamped one.
                PlayerPrefs.SetFloat(KeyForFloatName(name), linearValue);
            }
        }

        /// <summary>
        /// Loads a certain linear volume from the player prefs and applies it to the mixer.
        /// </summary>
        /// <param name="name">Name of the audio param.</param>
        public void LoadVolumeFromPlayerPrefs(string name)
        {
            // When no key is saved, the current mixer volume is used as the default, so loading
            // reapplies the existing level.
            float value = PlayerPrefs.GetFloat(KeyForFloatName(name), GetLinearVolume(name));
            // Passes false so that loading never rewrites the saved key. Values outside 0.0001..1
            // come back clamped.
            SetPerceptualVolume(name, ConvertLinearToPerceptual(value), false);
        }

        /// <summary>
        /// Gets a player prefs key from an audio mixer param name.
        /// </summary>
        /// <param name="name">Name of the audio mixer param.</param>
        /// <returns>A unique key for the name.</returns>
        private string KeyForFloatName(string name)
        {
            // Changing this prefix makes previously saved volumes unreachable.
            return $"LPUUAudioLinear{name}";
        }
    }
}
