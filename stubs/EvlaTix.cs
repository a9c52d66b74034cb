// Stand-in for the publisher SDK's EvlaTix.GameController: only logs what it would open.
namespace EvlaTix
{
    public class GameController
    {
        public static readonly GameController instance = new GameController();

        /// <summary>Would open the SDK's daily sign-in ("QianDao") panel.</summary>
        public void OpenQianDao() => UnityEngine.Debug.Log("EvlaTix.GameController.OpenQianDao");
    }
}
