    /// <summary>
    /// Carries the page to open, an intro flag and score-screen data into the army management
    /// scene; the constructor stores page and score-screen info and sets DoIntro to false.
    /// </summary>
    public class ArmyManagementSceneInfo
    {
        #region Properties
        public ArmyManagementPageControl.Page Page;
        public bool DoIntro;
        public ScoreScreenInfo ScoreScreenInfo;
        #endregion

        public ArmyManagementSceneInfo(ArmyManagementPageControl.Page page, bool doIntro, ScoreScreenInfo scoreScreenInfo)
        {
            Page = page;
            DoIntro = false;          
            ScoreScreenInfo = scoreScreenInfo;
        }
    }
