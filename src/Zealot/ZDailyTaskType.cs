// Game code missing from the first commit: kinds of daily quest (DailyQuest table TaskType), each counted from a game event.
namespace Zealot.Common
{
    public enum ZDailyTaskType
    {
        Login,              // GameEvents.LoginFinished
        PlayLevel,          // GameEvents.ErasePlayLevel
        Decorate,           // GameEvents.ObtainFurnitureGroup (a furniture group bought)
        SpendCoin,          // GameEvents.UserCheckAndCostItem (COIN), counted in coins
        SpendGem,           // GameEvents.UserCheckAndCostItem (GEM), counted in gems
    }
}
