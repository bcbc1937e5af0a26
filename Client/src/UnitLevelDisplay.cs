/*
 * Shows a unit's name, portrait, level and XP bar, and pulses a level-up object. UpdateUnitStats
 * sets the tier that the bar and level lookups use, so it goes before UpdateXp. UpdateXp updates
 * the bar and returns one effect time for each level the new XP crosses beyond the bar's displayed
 * XP. When the bar raises LevelChanged, the label updates and LateUpdate pulses the level-up
 * object until the next UpdateXp clears the flag and lets it fade out.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitLevelDisplay : MonoBehaviour
{
	private const float kFadeDuration = 1f;//time it takes to get from 0 to 1
	private const float kMinPulseAlpha = 0.5f;
	public int UnitIndex;

	[SerializeField]
	private UnitImage _unitImage;
	
	[SerializeField]
	private UILabel _nameLabel;

	[SerializeField]
	private UILabel _levelLabel;
	
	[SerializeField]
	private string _levelFormat;

	[SerializeField]
	private GameObject _levelUpObject;

	[SerializeField]
	private XpBar _bar;
	public XpBar XpBar { get { return _bar; } }

	[SerializeField]
	private SmallGemDisplay _gemDisplay;

	private bool _levelChanged;

	private bool _fadingIn; 
	private float _levelUpAlpha;

	public void UpdateUnitStats(TickShared.ClientUnitStats unitStats)
	{
		_bar.Tier = unitStats.Tier;

		if (_nameLabel != null)
		{
			_nameLabel.SetFormat(Unit.GetDisplayName(unitStats));
		}

		if (_unitImage != null)
		{
			_unitImage.ChangeToUnit(unitStats, UnitImage.Size.C116x116);
		}
	}

	public List<Pair<float, int>> UpdateXp(int xp, bool animating)
	{
		if (!animating)
		{
			// While animating, the label is left for HandleLevelChanged to update as the bar
			// reaches each level.
			_levelLabel.SetFormat(_levelFormat, UnitLevelData.CurrentLevelForXp(_bar.Tier, xp));
		}
		_bar.UpdateXp(xp, animating);
		
		// Cleared after the bar update, so only LevelChanged events raised after this call keep
		// the glow pulsing.
		_levelChanged = false;
        // Compares against the XP the bar currently shows, floored to whole points.
        return GenerateFxTimes(xp, Mathf.FloorToInt(_bar.DisplayedXp), UnitIndex);
	}

	public void SetGemsForUnit(TickShared.StartingUnit unit)
	{
		if (_gemDisplay != null)
		{
			_gemDisplay.ShowForUnit(unit);
		}
	}
	
	protected virtual void Awake()
	{
		// An empty format falls back to the plain level number.
		if (_levelFormat == null || _levelFormat.Length == 0)
		{
			_levelFormat = "{0}";
		}
		
		_levelUpAlpha = 0f;
		_levelChanged = false;
		_levelLabel.SetFormat(_levelFormat, 0);
	}

	protected virtual void Start()
	{
		_bar.LevelChanged += HandleLevelChanged;
	}

	protected virtual void LateUpdate()
	{
		// Alpha moves by a full step over kFadeDuration seconds, up while fading in and down
		// otherwise, and stays within 0 to 1.
		_levelUpAlpha = Mathf.Clamp01(_levelUpAlpha + Time.deltaTime / kFadeDuration * (_fadingIn ? 1 : -1));
		
		if (_levelUpObject != null)
		{
			UI.SetAlphaRecursively(_levelUpObject, _levelUpAlpha);
		}
		
		// With a level change pending, alpha bounces between kMinPulseAlpha and 1; without one it
		// falls to 0 and stays there.
		if (_levelUpAlpha == 1 || !_levelChanged)
		{
			_fadingIn = false;
		}
		else if (_levelUpAlpha <= kMinPulseAlpha && _levelChanged)
		{
			_fadingIn = true;
		}
	}

	protected virtual void OnDestroy()
	{
		_bar.LevelChanged -= HandleLevelChanged;
	}

	private void HandleLevelChanged(int level)
	{
		_levelLabel.SetFormat(_levelFormat, level);
		_levelChanged = true;
	}
	private List<Pair<float, int>> GenerateFxTimes(int newXp, int currentXp, int unitIndex)
	{
        List<Pair<float, int>> xpTimes = new List<Pair<float, int>>();

        if (currentXp < newXp)
        {
            var currentLevel = UnitLevelData.CurrentLevelForXp(_bar.Tier, currentXp);
            var newLevel = UnitLevelData.CurrentLevelForXp(_bar.Tier, newXp);
            if (currentLevel < newLevel)
            {
                var currentXpMin = UnitLevelData.MinXpForLevel(_bar.Tier, currentLevel);
                var currentXpMax = UnitLevelData.MinXpForLevel(_bar.Tier, currentLevel+1);
                
                // The first effect falls where the bar would finish the current level, on a scale
                // of 3 per level, and each later level adds 3. With thresholds 0 and 100, a
                // current XP of 50 and a two-level gain, the times are 1.5 and 4.5.
                float currentFxAt = (3f * (currentXpMax-currentXp)) / (currentXpMax-currentXpMin);

                for (int i = currentLevel; i < newLevel; ++i)
                {
                    xpTimes.Add(new Pair<float, int>(currentFxAt, unitIndex));
                    currentFxAt += 3f;
                }
            }
        }
        return xpTimes;
    }
}
