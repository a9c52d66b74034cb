namespace ZMatch3
{
    /// <summary>Starts a level: ErasePrepare(level) opens the pre-level dialog for it.</summary>
    public class ZEraseLogic : ZLogicBase
    {
        public const string PregameDialog = "Game_Start_Dialog";

        protected override void registerEvents()
        {
            GetEventComp().Listen<GameEvents.ErasePrepare>(evt =>
                (Singleton<ZUIManager>.Instance.PushDialog(PregameDialog) as ZM3StartBaseDialog).Init(evt.level));
        }
    }

    /// <summary>The match-3 board's logic; the board is not part of this build (a level ends at ErasePlayLevel).</summary>
    public class ZEraseGameLogic : ZLogicBase
    {
    }
}
