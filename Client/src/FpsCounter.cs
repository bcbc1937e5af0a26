/*
 * Measures frames per second as the average of per-frame rates over half-second windows, and
 * creates its own game object the first time Fps is read.
 */
using UnityEngine;

public class FpsCounter : MonoBehaviour
{
    private const float kUpdateInterval = 0.5f;

    private static FpsCounter _instance;

    /// <summary>
    /// Reads 0 until the first half-second window finishes.
    /// </summary>
    public static float Fps
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("FpsCounter", new [] {typeof(FpsCounter)});
                _instance = go.GetComponent<FpsCounter>();
            }
            return _instance._fps;
        }
    }

    float _timeElapsed;
    int _frames;
    float _accum;
    float _fps;

    protected virtual void Awake()
    {
        _fps = 0f;
        _timeElapsed = 0f;
        _frames = 0;
    }

    protected virtual void Update()
    {
        _timeElapsed += Time.deltaTime;
        ++_frames;

        // accumulation section
        _accum += Time.timeScale/Time.deltaTime;

        // compute fps once per interval
        if (_timeElapsed >= kUpdateInterval)
        {
            _fps = _accum/_frames;

            // reset values
            _timeElapsed = 0f;
            _frames = 0;
            _accum = 0f;
        }
    }
}
