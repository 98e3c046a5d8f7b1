/*
 * Sends wave amplitudes and a UV2 start offset to a renderer's material. Each setter stores its
 * value and sends all three at once, and OnEnable sends them again, so the order of setting does
 * not matter once Renderer is set.
 */
using UnityEngine;

public class VeilAnimationController : MonoBehaviour
{
    /// <summary>
    /// A weight of 1 gives amplitude 0.05; a weight of 0 stops that edge's wave.
    /// </summary>
    private const float AmplitudeMultiplier = 0.05f;
    [SerializeField]
    private float _WaveWeightFront = 1f;
    [SerializeField]
    private float _WaveWeightBack = 1f;
    [SerializeField]
    private Renderer _Renderer;
    private float _UV2YStartOffset;

    public Renderer Renderer
    {
        set
        {
            _Renderer = value;
            UpdateMaterialParameters();
        }
    }

    public float WaveWeightFront
    {
        set
        {
            _WaveWeightFront = value;
            UpdateMaterialParameters();
        }
    }

    public float WaveWeightBack
    {
        set
        {
            _WaveWeightBack = value;
            UpdateMaterialParameters();
        }
    }

    public float UV2YStartOffset
    {
        set
        {
            _UV2YStartOffset = value;
            UpdateMaterialParameters();
        }
    }

    private void OnEnable()
    {
        UpdateMaterialParameters();
    }

    private void UpdateMaterialParameters()
    {
        // Values set before a renderer is given are kept and sent when Renderer is set.
        if (_Renderer == null)
        {
            return;
        }

        _Renderer.material.SetFloat("_WaveAmplitude0", _WaveWeightFront * AmplitudeMultiplier);
        _Renderer.material.SetFloat("_WaveAmplitude1", _WaveWeightBack * AmplitudeMultiplier);
        _Renderer.material.SetFloat("_UV2YStartOffset", _UV2YStartOffset);
    }
}
