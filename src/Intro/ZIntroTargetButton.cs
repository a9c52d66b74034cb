// Missing game code: a button that intro steps wait for; its click names the steps bound to it.
using UnityEngine;
using UnityEngine.UI;

public class ZIntroTargetButton : ZComponentBase
{
	public string[] bindIntroSteps;

	void Start()
	{
		var button = GetComponentInChildren<Button>(true);
		if (button != null)
		{
			button.onClick.AddListener(OnClick);
		}
	}

	public void OnClick()
	{
		if (bindIntroSteps != null && bindIntroSteps.Length > 0)
		{
			GetEventComp().Send(GameEvents.IntroClickTarget.Create(bindIntroSteps, false));
		}
	}
}
