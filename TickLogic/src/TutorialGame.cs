namespace TickLogic
{
	/// <summary>
	/// The tutorial match: a deathmatch to the tutorial's winning score.
	/// </summary>
	public class TutorialGame : DeathmatchGame
	{
		float _enabledRespawnTime;

		public TutorialGame(uint killsToWin, float respawnTime) : base(killsToWin, respawnTime)
		{
			_enabledRespawnTime = respawnTime;
		}

		/// <summary>
		/// A negative respawn time stops DeathmatchGame respawning units on death.
		/// </summary>
		public void DisableRespawns()
		{
			_respawnTime = -1.0f;
		}

		public void EnableRespawns()
		{
			_respawnTime = _enabledRespawnTime;
		}

		/// <summary>
		/// Respawns the player's unit at unitIndex as unitName after respawnTime seconds, also while
		/// respawns are disabled.
		/// </summary>
		public void RespawnTutorialUnit(int playerId, int unitIndex, string unitName, int respawnTime)
		{
			StartCoroutine(RespawnUnit(playerId, unitIndex, unitName, respawnTime));
		}
	}
}
