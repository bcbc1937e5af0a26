/*
 * Declares label formats and ranges for a server loss slider (100, shown in percent) and a server
 * latency slider (2000, shown in ms), with inspector references to the sliders and their labels.
 */
using UnityEngine;

public class DebugNetworkPerfMenu : OverlayPage
{
    private const string kLossSliderFormat = "Update Loss:{0}%";
    private const string kLatencySliderFormat = "Update Latency:{0}ms";

    private const float kLossRange = 100f;
    private const float kLatencyRange = 2000f;

    [SerializeField]
    private GameObject ServerLatencySlider;
    [SerializeField]
    private GameObject ServerLossSlider;

    [SerializeField]
    private UILabel ServerLossLabel;
    [SerializeField]
    private UILabel ServerLatencyLabel;

    private UISlider _serverLatencySlider;
    private UISlider _serverLossSlider;
}
