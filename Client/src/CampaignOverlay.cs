/*
 * Shows the victory or defeat overlay at the end of a campaign match and handles its two buttons.
 * Show starts a delayed coroutine on the GameModel instance, because no overlay exists yet. After
 * the music fades, that coroutine loads the right prefab under the UI camera, fills the reward
 * label and score-screen info, enables clicks, fades the overlay in and starts revealing stars.
 * Update pulses the glow sprite every frame. The first click either rematches or moves to the army
 * management score screen with the stored score-screen info.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Campaign overlay.
/// This overlay contains the victory and defeat screens show for campaign games.
/// </summary>
public class CampaignOverlay : MonoBehaviour
{
	public delegate void ButtonClickedDelegate();

	private const float kShowDelay = 2.0f;
	private const float kFadeDuration = 1.0f;
	private const float kGlowDuration = 1.0f;

	private const float kStarScaleDuration = 0.25f;
	private const float kStarInterval = 0.5f;

	[SerializeField] private UILabel     _bpRewardLabel;
	[SerializeField] private GameObject  _continueButton;
	[SerializeField] private GameObject  _rematchButton;
	[SerializeField] private UISprite[]  _starSprites;
	[SerializeField] private UISprite    _glowSprite;

	private ScoreScreenInfo _scoreScreenInfo;
	private bool _clickable;
	
	public static void Show(bool isVictory, int bpReward, int qpReward, int stars)
	{
		// The coroutine belongs to GameModel.Instance, so it stops if that object is destroyed or
		// deactivated during the delay.
		GameModel.Instance.StartCoroutine(DoShow(isVictory, bpReward, qpReward, stars));
	}

	protected virtual void Start()
	{
		UIEventListener.Get(_rematchButton).onClick += HandleOnClick;
		UIEventListener.Get(_continueButton).onClick += HandleOnClick;	
	}

	protected virtual void Update()
	{
		UpdateGlow();
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_rematchButton).onClick -= HandleOnClick;
		UIEventListener.Get(_continueButton).onClick -= HandleOnClick;	
	}

	// Show this overlay after a delay.
	// This was to handle a corner case when quitting the game causes MatchManager to
	// show the overlay right before getting blown away on scene change.
	private static System.Collections.IEnumerator DoShow(bool isVictory, int bpReward, int qpReward, int stars)
	{
		AudioManager.FadeMusic(kShowDelay);
		yield return new WaitForSeconds(kShowDelay);
		
		GameObject prefab = null;
		// Starts as Win; only the defeat branch changes it to Loss.
		TickApi.MatchRecordedResponse.ResultEnum gameResult = TickApi.MatchRecordedResponse.ResultEnum.Win;
		if (isVictory)
		{
			AudioManager.PlayMusic("Audio/Music/Stingers/stg_game_win", false);
			prefab = Resources.Load<GameObject>(UI.PathByScreen("UI/MainGame/CampaignVictoryOverlay"));
		}
		else
		{
			AudioManager.PlayMusic("Audio/Music/Stingers/stg_game_lose", false);
			prefab = Resources.Load<GameObject>(UI.PathByScreen("UI/MainGame/CampaignDefeatOverlay"));
			gameResult = TickApi.MatchRecordedResponse.ResultEnum.Loss;
		}

		CampaignOverlay overlay = NGUITools.AddChild(UI.UICamera.gameObject, prefab)
			.GetComponent<CampaignOverlay>();

		// Quest points are appended only when positive. Example: a victory with 150 BP and 5 QP
		// gives "REWARD: [ep_icon]150  +  [qp_icon]5", while a defeat with 150 BP and 0 QP gives
		// just "[ep_icon]150".
		string qpText = qpReward > 0 ? "  +  [qp_icon]" + qpReward : string.Empty;
		overlay._bpRewardLabel.text = (isVictory ? "REWARD: " : string.Empty) + string.Format("[ep_icon]{0}", bpReward) + qpText;
		overlay._scoreScreenInfo = MainGameAnalytics.CreateScoreScreenInfo (new TickApi.MatchRecordedResponse { Result = gameResult }, bpReward, qpReward, stars);
		// Clicks are ignored until this point, since the field defaults to false.
		overlay._clickable = true;
		
		overlay.FadeIn();
		overlay.StartCoroutine(overlay.ShowStars(stars));
	}

	private void UpdateGlow()
	{
		if(_glowSprite != null)
		{
			// Alpha swings between 0 and 1 once per kGlowDuration. With the 1 s period, Time.time
			// 0.25 gives 1 and 0.75 gives 0.
			float alpha = Mathf.Sin(Time.time * Mathf.PI * 2.0f / kGlowDuration) / 2.0f + 0.5f;
			_glowSprite.alpha = alpha;
		}
	}
	
	private void HandleOnClick(GameObject clickedObject)
	{
		if(!_clickable)
		{
			return;
		}
		// Cleared before acting and never set again here, so a second click on either button is
		// ignored.
		_clickable = false;
		if(clickedObject == _rematchButton)
		{
            	MatchManager.RematchGame();
		}
		else if(clickedObject == _continueButton)
		{
            	ArmyManagementSceneInfo sceneInfo = new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.ScoreScreen, false, _scoreScreenInfo);
            	SceneManager.TransitionToArmyManagement(sceneInfo);
		}
	}

	private void FadeIn()
	{
		Hashtable args = new Hashtable();
		args.Add("alpha", 0.0f);
		args.Add ("time", kFadeDuration);
		
		iTween.FadeFrom(gameObject, args);
	}

	private System.Collections.IEnumerator ShowStars(int number)
	{
		// Start by hiding all the stars
		for(int i = 0; i < _starSprites.Length; i++)
		{
			_starSprites[i].enabled = false;
		}
		
		// Wait for the scoreboard to fade in before starting showing the stars.
		yield return new WaitForSeconds(kFadeDuration);
		
		// Show stars
		for(int i = 0; i < Mathf.Min(_starSprites.Length, number); i++)
		{
			// Shows min(sprites, stars) stars: 5 stars with 3 sprites shows 3, and 0 shows none.
			// They appear 1 s, 1.5 s and 2 s after the fade starts.
			ShowStar(i);
			yield return new WaitForSeconds(kStarInterval);
		}
	}

	// 0-indexed, so if you want to show star 3, you should index 2
	private void ShowStar(int index)
	{
		if(index >= _starSprites.Length)
		{
			Debug.LogError("Tried to show too many stars (index " + index + " of " + _starSprites.Length + ")");
			return;
		}
	
		// The prefab scale is saved before zeroing so ScaleTo can grow the star back to it.
		// ignoretimescale runs the scale-up on real time, so it still plays when the time scale is
		// 0.
		Vector3 originalScale = _starSprites[index].transform.localScale;
		_starSprites[index].transform.localScale = Vector3.zero;
		_starSprites[index].enabled = true;
		
		Hashtable args = new Hashtable();
		args.Add("scale", originalScale);
		args.Add ("time", kStarScaleDuration);
		args.Add ("ignoretimescale", true);
		iTween.ScaleTo(_starSprites[index].gameObject,args);
		AudioManager.PlaySound("Audio/UI/sfx_ui_select",null);
	}
}
