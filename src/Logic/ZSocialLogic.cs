using UnityEngine;

/// <summary>Answers the social sign-in questions from ZSocialManagerFB (whose Facebook side is never signed in).</summary>
public class ZSocialLogic : ZLogicBase
{
    protected override void registerEvents()
    {
        var ec = GetEventComp();
        ec.Listen<GameEvents.SocialRetriveLogin>(evt =>
        {
            bool loggedIn = Singleton<ZSocialManagerFB>.Instance.IsLoggedIn;
            Debug.Log("ZSocialLogic: social login " + loggedIn);
            if (evt.callback != null)
                evt.callback(loggedIn);
        });
        ec.Listen<GameEvents.SocialLogout>(evt =>
        {
            Debug.Log("ZSocialLogic: social logout (never signed in)");
        });
    }
}
