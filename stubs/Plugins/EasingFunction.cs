// Stand-in for the EasingFunction helper file Unity projects copy in (outside code): only what the project calls, written from the names.
using System;

public static class EasingFunction
{
    public enum Ease { EaseInOutSine = 0 }

    public delegate float Function(float start, float end, float value);

    // Sine ease in-out: starts and ends slowly; value 0..1 goes from start to end.
    public static float EaseInOutSine(float start, float end, float value)
    {
        return start + (end - start) * 0.5f * (1f - (float)Math.Cos(Math.PI * value));
    }

    public static Function GetEasingFunction(Ease easingFunction)
    {
        switch (easingFunction)
        {
            case Ease.EaseInOutSine: return EaseInOutSine;
            default: throw new ArgumentOutOfRangeException(nameof(easingFunction));
        }
    }
}
