using UnityEngine;

/// <summary>
/// Fades the renderer's material alpha between 0 and 1 once per _pulseDuration.
/// </summary>
public class MaterialAlphaPulser : MonoBehaviour
{
    /// <summary>
    /// Time for a period of oscillation (ie time for alpha to return to the same point).
    /// </summary>
    [SerializeField] private float _pulseDuration;
    float _pulseStartTime;

    protected virtual void OnEnable()
    {
        _pulseStartTime = Time.time;
    }

    protected virtual void Update()
    {
        // _pulseDuration must be non-zero, otherwise the angle is infinite or NaN.
        float radians = (Time.time - _pulseStartTime) * 2 * Mathf.PI / _pulseDuration;
        var color = renderer.material.color;

        // cos 0 = 1, so our alpha initial state will be 0 = fade to 1.
        color.a = -Mathf.Cos(radians) / 2 + 0.5f;

        renderer.material.color = color;
    }
}
