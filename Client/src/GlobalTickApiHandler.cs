/*
 * Links server frames and config updates to local data. On Start it subscribes to GameSocket
 * frames and config changes, then calls ConfigManager.FireAll. A RetrieveStats response is copied
 * field by field into Preferences, with each value cast to int. A config change refreshes several
 * configuration tables, and StoreConfigChanged is raised only when the pricing confs report a
 * change.
 */
using System.Collections.Generic;

using UnityEngine;

using TickApi;

public class GlobalTickApiHandler : MonoBehaviour
{

	protected virtual void Start()
	{
		GameSocket.FrameReceived += HandleFrameReceived;
		ConfigManager.ConfigChanged += HandleConfigChanged;

		// Subscribing first means any ConfigChanged that FireAll raises reaches
		// HandleConfigChanged.
		ConfigManager.FireAll();
	}

	protected virtual void OnDestroy()
	{
		GameSocket.FrameReceived -= HandleFrameReceived;
		ConfigManager.ConfigChanged -= HandleConfigChanged;
	}


	#region Public Static Events

	public delegate void PricingChangedDelegate();
	public static event PricingChangedDelegate StoreConfigChanged;

	#endregion


	#region Private Event Handlers
	private void HandleConfigChanged(List<ConfigKey> changedConfigs)
	{
		if (changedConfigs == null || changedConfigs.Count == 0)
		{
			return;
		}

		// Only this result decides the store event; the other tables below update either way.
		bool confsChanged = PricingUpgradeConf.UpdateConfs(changedConfigs);

		GemData.UpdateConf(changedConfigs);
		UnitLevelData.UpdateConf(changedConfigs);
		FlagConf.UpdateConf(changedConfigs);


		if (confsChanged && StoreConfigChanged != null)
		{
			StoreConfigChanged();
		}

	}

	private void HandleFrameReceived(ServerOutbound frame)
	{
		switch (frame.ApiModule)
		{
			case ServerOutbound.ApiModuleEnum.TickManager:
				{
					switch (frame.TickManager.Response)
					{
						case TickManagerResponse.ResponseEnum.RetrieveStats:
						{
							Preferences.Bp = (int)frame.TickManager.RetrieveStats.Bp;
							Preferences.Qp = (int)frame.TickManager.RetrieveStats.Qp;
								
							Preferences.PvPWins = (int)frame.TickManager.RetrieveStats.Pvp.Wins;
							Preferences.PvPLosses = (int)frame.TickManager.RetrieveStats.Pvp.Losses;
							Preferences.PvPDraws = (int)frame.TickManager.RetrieveStats.Pvp.Draws;

							Preferences.AiWins = (int)frame.TickManager.RetrieveStats.Ai.Wins;
							Preferences.AiLosses = (int)frame.TickManager.RetrieveStats.Ai.Losses;
							Preferences.AiDraws = (int)frame.TickManager.RetrieveStats.Ai.Draws;

							Preferences.CampaignWins = (int)frame.TickManager.RetrieveStats.Campaign.Wins;
							Preferences.CampaignLosses = (int)frame.TickManager.RetrieveStats.Campaign.Losses;
							Preferences.CampaignDraws = (int)frame.TickManager.RetrieveStats.Campaign.Draws;

							Preferences.TournamentPoints = (int)frame.TickManager.RetrieveStats.TournamentPoints.Score;
							Preferences.TournamentRanking = (int)frame.TickManager.RetrieveStats.TournamentPoints.Rank;

							UserElo elo = frame.TickManager.RetrieveStats.Elo;

							Preferences.PvpElo = (int)elo.PvpElo;

							// Marks that server stats have been received.
							Preferences.HasUserStatsAnalytics = true;

							break;
						}
					}
					break;
				}
		}
	}
	#endregion
}	
