// Game code missing from the first commit: kinds of daily quest (DailyQuest table TaskType), each counted from a game event.
namespace Zealot.Common
{
    public enum ZDailyTaskType
    {
        Login = 1,          // GameEvents.LoginFinished
        PlayLevel = 2,      // GameEvents.ErasePlayLevel
        WinLevel = 3,       // a level won (match-3)
        Decorate = 4,       // GameEvents.ObtainFurnitureGroup (a furniture group bought)
        SpendCoin = 5,      // GameEvents.UserCheckAndCostItem (COIN), counted in coins
        SpendGem = 6,       // GameEvents.UserCheckAndCostItem (GEM), counted in gems
    }
}
