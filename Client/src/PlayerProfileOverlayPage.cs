/*
 * Fills the player profile page once in Create from saved preferences: username, tournament points
 * and rank, Elo, a division glow and win counts for three game types. Nothing refreshes while the
 * page is open. Each win bar is scaled against the largest of the three counts.
 */
using UnityEngine;

/// Displays:
/// - Username
/// - TP, Rank
/// - Wins per game type
/// - ELO
public class PlayerProfileOverlayPage : OverlayPage
{
	private const string kPrefabPath = "UI/Overlays/Lobby/PlayerProfileOverlayPage";

	[SerializeField] private PlayerBadge _badge;
	[SerializeField] private UILabel _usernameLabel;
	[SerializeField] private UILabel _eloLabel;
	[SerializeField] private UISprite _badgeGlowSprite;
	
	[SerializeField] private UILabel _tourneyPointsLabel;
	[SerializeField] private UILabel _globalRankLabel;
	
	[SerializeField] private UILabel _rankedWinsLabel;
	[SerializeField] private UILabel _provingGroundsWinsLabel;
	[SerializeField] private UILabel _campaignWinsLabel;
	
	[SerializeField] private UISlicedSprite _rankedWinsBar;
	[SerializeField] private UISlicedSprite _provingGroundsWinsBar;
	[SerializeField] private UISlicedSprite _campaignWinsBar;

	public static PlayerProfileOverlayPage Create()
	{
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		PlayerProfileOverlayPage page = (Instantiate(prefab) as GameObject).GetComponent<PlayerProfileOverlayPage>();
		page._usernameLabel.SetValue(Preferences.Username);
		page._tourneyPointsLabel.SetFormat("profile_page_tournament_points", Preferences.TournamentPoints); //TP
		page._globalRankLabel.SetFormat("profile_page_tournament_rank", Preferences.TournamentRanking); //RANK
		page._rankedWinsLabel.SetFormat("profile_page_wins", Preferences.PvPWins);
		page._provingGroundsWinsLabel.SetFormat("profile_page_wins", Preferences.AiWins);
		page._campaignWinsLabel.SetFormat("profile_page_wins", Preferences.CampaignWins);
		page._eloLabel.SetValue(Preferences.PvpElo);
		page._badgeGlowSprite.spriteName = "glow_" + PlayerBadge.GetDivision();

		//Only calculates the max between the 3 types.
		float barMaxWidth = page._rankedWinsBar.transform.localScale.x;
		// The ranked bar's prefab x scale, read before any bar is rescaled, serves as the full
		// length for all three bars.
		int highestWins = Preferences.PvPWins;
		highestWins = Mathf.Max(highestWins, Preferences.AiWins);
		highestWins = Mathf.Max(highestWins, Preferences.CampaignWins);
		// The guard avoids dividing by zero. Example: with a 300-wide bar and wins of 10, 5 and 0,
		// the widths become 300, 150 and 0.
		if (highestWins > 0)
		{
			float rankedWinsBarWidth = barMaxWidth * Preferences.PvPWins / highestWins;
			float aiWinsBarWidth = barMaxWidth * Preferences.AiWins / highestWins;
			float campaignWinsBarWidth = barMaxWidth * Preferences.CampaignWins / highestWins;
			page._rankedWinsBar.transform.localScale = page._rankedWinsBar.transform.localScale.ModifyX(rankedWinsBarWidth);
			page._provingGroundsWinsBar.transform.localScale = page._provingGroundsWinsBar.transform.localScale.ModifyX(aiWinsBarWidth);
			page._campaignWinsBar.transform.localScale = page._campaignWinsBar.transform.localScale.ModifyX(campaignWinsBarWidth);
		}
		// Zero-win bars are hidden; when every count is zero the bars were never rescaled and
		// still have their prefab width.
		page._rankedWinsBar.enabled = Preferences.PvPWins > 0;
		page._provingGroundsWinsBar.enabled = Preferences.AiWins > 0;
		page._campaignWinsBar.enabled = Preferences.CampaignWins > 0;
		return page;
	}
}
