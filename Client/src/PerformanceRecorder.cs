/*
 * Starts in Awake, waits 10 seconds, samples FpsCounter every 2 seconds for 60 seconds, and then
 * shows the lowest, median and highest rate in a toast.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PerformanceRecorder : MonoBehaviour
{
    const float kSampleLength = 60f;
    const float kSampleInterval = 2f;
    const float kStartDelay = 10f;

    protected virtual void Awake()
    {
        StartCoroutine(RunPerformanceTest());
    }

    IEnumerator RunPerformanceTest()
    {
        // 60/2 gives 30 samples; after sorting, indices 0, 15 and 29 give the low, median and high
        // values.
        int kNumSamples = Mathf.CeilToInt(kSampleLength/kSampleInterval);
        yield return new WaitForSeconds(kStartDelay);

        var fpsSamples = new List<float>();
        for (int i = 0; i < kNumSamples; i++)
        {
            fpsSamples.Add(FpsCounter.Fps);
            yield return new WaitForSeconds(kSampleInterval);
        }

        fpsSamples.Sort();
        string report = string.Format("FPS Low:{0} Median: {1} High:{2}\n(over {3}s every {4}s) ",
                                       fpsSamples[0], fpsSamples[fpsSamples.Count/2], fpsSamples[fpsSamples.Count-1],
                                       kSampleLength, kSampleInterval);
        ToastManager.ShowMessage(string.Empty, report);
    }
}
