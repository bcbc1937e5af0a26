/*
 * A static game clock that can be paused. While paused, DeltaTime is zero and ElapsedTime freezes
 * at the moment of pausing. The lengths of pauses are accumulated and subtracted, so elapsed time
 * excludes them. The clock starts in the paused state.
 */
using UnityEngine;

public class TimeManager
{
    public const float kDefaultSecondsPerTick = 9.0f;
    static public float SecondsPerTick = kDefaultSecondsPerTick;

    private static bool _paused = true;
    /// <summary>
    /// -1 means no pause has been recorded since the last reset, so unpausing adds nothing to the
    /// difference.
    /// </summary>
    private static float _lastPausedRealTime = -1;
    private static float _realtimeDifference;

    #region Paused Hack

    public static bool Paused
    {
        get
        {
            return _paused;
        }
        set
        {
            if( _paused != value )
            {
                _paused = value;

                if( _paused )
                {
                    _lastPausedRealTime = Time.time;
                }
                else if( _lastPausedRealTime >= 0 )
                {
                    // Example: paused at 10 s and resumed at 14 s adds 4 s to the subtracted
                    // total.
                    _realtimeDifference += Time.time - _lastPausedRealTime;
                }
            }
        }
    }

    //this is just a convenience so we don't have to capture delta time every frame and divide it.
    public static float DeltaTime
    {
        get 
        {
            if( Paused )
            {
                return 0;
            }
            else
            {
                return UnityEngine.Time.deltaTime; 
            }
        }
    }

    public static float ElapsedTime
    {
        get
        {
            float time = (Paused ? _lastPausedRealTime : Time.time);
            time -= _realtimeDifference;

            return time;
        }
    }
    #endregion

    static public void ResetGameClock()
    {
        // Replaces the accumulated difference with the current time so ElapsedTime counts from
        // now, e.g. a reset at 30 s while running reads 5 at 35 s.
        _realtimeDifference = Time.time;
        _lastPausedRealTime = -1;
    }
}
