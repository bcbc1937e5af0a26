/*
 * On Awake, fills a ScoreScreenInfo with fixed values for a won match and goes straight to the
 * army management scene's score screen page, without any match being played.
 */
using TickShared;
using TickApi;
using UnityEngine;

public class ScoreScreenTest : MonoBehaviour
{
	protected virtual void Awake()
	{
		var scoreScreenInfo = new ScoreScreenInfo();
		scoreScreenInfo.BpChange = 1400;
		scoreScreenInfo.QpChange = 0;
		scoreScreenInfo.OpponentUsername = "TEST OPPONENT";
		scoreScreenInfo.MatchRecordedResponse.Result = MatchRecordedResponse.ResultEnum.Win;

		var armyManagementSceneInfo = new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.ScoreScreen, false, scoreScreenInfo);

		SceneManager.TransitionToArmyManagement(armyManagementSceneInfo);
	}
}
