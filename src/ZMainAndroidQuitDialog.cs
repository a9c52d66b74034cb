/*
 * Quit prompt: yes sends the game-quit event, no pops this dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZMainAndroidQuitDialog : ZGameDialogBase
{
    public void OnYes()
    {
        GetEventComp().Send(GameEvents.GameQuit.Create());
    }

    public void OnNo()
    {
        Singleton<ZUIManager>.Instance.PopDialog(this);
    }
}
