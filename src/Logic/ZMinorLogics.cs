using UnityEngine;

// Logics that ZGameRuntime.AddLogicTasks adds and that no job of this build gives any work yet.

public class ZAudioLogic : ZLogicBase
{
}

public class ZMonthlySignInLogic : ZLogicBase
{
}

public class ZNewFeatureLogic : ZLogicBase
{
}

public class ZRatingLogic : ZLogicBase
{
}

public class ZSevenDaysRewardLogic : ZLogicBase
{
}

public class ZShareLogic : ZLogicBase
{
}

public class ZTakePhotoLogic : ZLogicBase
{
}

/// <summary>Pops dialogs waiting for a condition; no dialog waits for one in this build.</summary>
public class ZPopDialogLogic : ZLogicBase
{
    public enum PopCondition
    {
        enter_home,
    }
}

/// <summary>Stories that may hide the room's UI; none does in this build.</summary>
public class ZStoryLogic : ZLogicBase
{
    protected override void registerEvents()
    {
        GetEventComp().Listen<GameEvents.IsUIElementsHiddenByStory>(evt =>
        {
            if (evt.callback != null)
                evt.callback(false);
        });
    }
}
