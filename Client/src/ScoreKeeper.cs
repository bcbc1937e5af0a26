/*
 * Shows a score as a label, a ring fill and a glow sprite. ChangeScore sets the label, bumps its
 * scale, tweens the ring toward score/max, and spawns a victory effect when score equals max.
 * Update then drives the glow from the time of the last change: one flash, or a steady pulse while
 * the fill is at least 0.8 or PulseGlowOverride is set. Start must run before ChangeScore, because
 * Start captures the label's resting scale.
 */
using System.Collections;
using UnityEngine;

public class ScoreKeeper : MonoBehaviour
{
    public bool PulseGlowOverride = false;

    [SerializeField] private UILabel _scoreLabel = null;
    [SerializeField] private UIFilledSprite _ringFillSprite = null;
    [SerializeField] private UISprite _glowSprite = null;

    public GameObject SoulTrailEntryNode
    {
        get { return _scoreLabel.gameObject; }
    }

    public UILabel ScoreLabel
    {
        get { return _scoreLabel; }
    }

    private bool _pulseGlow;
    /// <summary>
    /// Time the current glow began. The -1 set in Awake keeps the glow off at startup, since Update
    /// then sees more than 0.3 seconds elapsed.
    /// </summary>
    private float _glowStartTime;
    /// <summary>
    /// Resting y scale of the label, captured in Start. The bump sets it to 1.6 times this and
    /// tweens it back, e.g. 20 jumps to 32 and returns to 20 over 0.3 seconds.
    /// </summary>
    private float _labelFontSize;

    private const float kFillDuration = 0.5f;
    private const float kPulseDuration = 1f;
    private const float kBumpDuration = 0.3f;
    private const float kContinuousPulsePercentage = 0.8f;
    private const float kLabelBumpScale = 1.6f;

    public void ChangeScore(int score, int max)
    {
        // Set the label.
        _scoreLabel.SetValue(score);

        // Bump the label.
        _scoreLabel.transform.localScale = new Vector3(_labelFontSize * kLabelBumpScale, _labelFontSize * kLabelBumpScale, 1.0f);;

        Hashtable bumpParams = new Hashtable();
        bumpParams.Add("x", _labelFontSize);
        bumpParams.Add("y", _labelFontSize);
        bumpParams.Add("time", kBumpDuration);
        bumpParams.Add("easetype", iTween.EaseType.linear);
        iTween.ScaleTo(_scoreLabel.gameObject, bumpParams);
		
        // Update the fill.
        float newFill = 0f;
        // A max of zero or less leaves the fill at 0 instead of dividing. Otherwise the ratio is
        // clamped, so 8 of 10 gives 0.8, which also turns on the steady pulse.
        if (max > 0)
        {
            newFill = Mathf.Clamp((float)score / (float)max, 0f, 1f);
        }

        // Glow!
        _pulseGlow = newFill >= kContinuousPulsePercentage;
        // The glow clock restarts only while the glow is invisible, so a change mid-flash or
        // mid-pulse keeps the current sine phase.
        if (_glowSprite.alpha == 0f)
        {
            _glowStartTime = Time.time;
        }


        // Stopping the named tween keeps two fill tweens from fighting. Starting from the current
        // fillAmount lets a new change continue from mid-animation.
        iTween.Stop(gameObject, "score_fill");
        Hashtable fillParams = new Hashtable();
        fillParams.Add("name", "score_fill");
        fillParams.Add("from", _ringFillSprite.fillAmount);
        fillParams.Add("to", newFill);
        fillParams.Add("time", kFillDuration);
        fillParams.Add("easetype", iTween.EaseType.linear);
        fillParams.Add("onupdate", "HandlePlayerFill");
        fillParams.Add("ignoretimescale", true);
        iTween.ValueTo(gameObject, fillParams);

        // Play victory effect if 100%.
        if (score == max)
        {
            GameObject effectPrefab = Resources.Load("VisualFx/VictoryEffect") as GameObject;
            GameObject effectObj = Instantiate(effectPrefab, gameObject.transform.position, Quaternion.identity) as GameObject;
            effectObj.transform.parent = gameObject.transform;
        }
    }

	void Awake()
	{
		_pulseGlow = false;
        PulseGlowOverride = false;
        _glowStartTime = -1f;
	}

	void Start()
	{
        _ringFillSprite.fillAmount = 0f;
        _labelFontSize = _scoreLabel.transform.localScale.y;
	}
	
	void Update()
	{
        float lastChangeTime = Time.time - _glowStartTime;
        float duration = _pulseGlow ? kPulseDuration : kBumpDuration;
        if (_pulseGlow || lastChangeTime < duration || PulseGlowOverride)
        {
            // Gives one hump per duration, e.g. 0.15 seconds into a 0.3-second flash, |sin(pi/2)|
            // = 1 is full alpha.
            _glowSprite.alpha = Mathf.Abs(Mathf.Sin(lastChangeTime * Mathf.PI / duration));
        }
        else
        {
            _glowSprite.alpha = 0f;
        }
	}

    private void HandlePlayerFill(float fillAmount)
    {
        _ringFillSprite.fillAmount = fillAmount;
    }
}
