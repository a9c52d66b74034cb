// Missing game code: one intro (FTE) step; every step of an intro prefab is one of these components.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Waits for its trigger (and parameter), shows the intro dialog, waits for the click on what it is
/// bound to (the dialog itself when tapToContinue, else a ZIntroTargetButton naming this step), then
/// sends the StepFinished trigger.
/// </summary>
public class ZIntroBase : ZComponentBase
{
	public enum GuideSide { LEFT, RIGHT }
	public enum GuideTheme { Normal, Story }
	public enum HandAnim { Point, MoveUpDown, MoveLeft, MoveRight, MoveUp, MoveDown, DoubleTap }

	public string stepName;
	public ZIntroManager.Trigger trigger;
	public string param;
	public bool dialogPushBegin;
	public bool canRepeat;
	public bool finalStep;
	public bool saveStep;
	public string nextFteName = string.Empty;
	/// <summary>Allowed board rectangles (x, y, width, height); null allows every coordinate.</summary>
	public List<Vector4> coords;

	/// <summary>False: the step finishes on the frame after it runs, with no dialog and no click.</summary>
	public bool waitClick = true;
	public bool showDialog = true;
	public bool showMask = true;
	public ZIntroDialog introDialog;
	public GuideTheme theme;
	public string title;
	public string msg;
	public bool tapToContinue = true;
	public bool showGuide = true;
	public GuideSide side;
	public Vector2 pivot = new Vector2(0.5f, 0.5f);
	public Vector2 guideOffset;
	public bool showHand;
	public float handRotation;
	public Vector2 handPos;
	public HandAnim handAnim;
	public bool showArrow;
	public float arrowOffset;

	public ZIntroManager.Group Group { get; set; }
	[NonSerialized] public bool isFirstStep;

	bool _running;
	bool _paused;
	bool _finished;

	void Awake()
	{
		// fromDialog: the intro dialog itself was tapped (ZIntroDialog.OnClick).
		GetEventComp().Listen<GameEvents.IntroClickTarget>(evt => OnClickTarget(evt.targets, evt.fromDialog));
	}

	public string Param()
	{
		return param;
	}

	public bool ShouldExec(GameEvents.IntroTrigger evt)
	{
		if (evt.trigger != trigger)
		{
			return false;
		}
		if (trigger == ZIntroManager.Trigger.StepFinished && evt.group != Group)
		{
			return false;
		}
		if (string.IsNullOrEmpty(param))
		{
			return true;
		}
		return param == evt.info || (trigger == ZIntroManager.Trigger.GroupFinished && param == evt.group.ToString());
	}

	/// <summary>A canRepeat step never counts as finished, so it can run again.</summary>
	public bool IsFinished()
	{
		return _finished && !canRepeat;
	}

	public bool IsMaskActive()
	{
		return _running && !_paused && showDialog && showMask;
	}

	public void Prepare()
	{
		_finished = false;
	}

	public void Execute()
	{
		_running = true;
		_paused = false;
		_finished = false;
		ShowUI();
		if (!waitClick)
		{
			// The logic marks this step as running only after Execute returns, so the finish waits a frame.
			StartCoroutine(FinishNextFrame());
		}
	}

	IEnumerator FinishNextFrame()
	{
		yield return null;
		if (_running && !_paused)
		{
			Finish();
		}
	}

	public void Pause()
	{
		if (!_running)
		{
			return;
		}
		_paused = true;
		HideUI();
	}

	public void Resume()
	{
		if (!_running || !_paused)
		{
			return;
		}
		_paused = false;
		ShowUI();
		if (!waitClick)
		{
			StartCoroutine(FinishNextFrame());
		}
	}

	public void Finish()
	{
		_running = false;
		_paused = false;
		_finished = true;
		// Hidden before StepFinished goes out: the next step may show the same dialog at once.
		HideUI();
		Debug.Log("intro: step done " + stepName);
		GetEventComp().Send(GameEvents.IntroTrigger.StepFinished(Group, stepName));
	}

	void OnClickTarget(string[] targets, bool fromDialog)
	{
		if (!_running || _paused || !waitClick || targets == null || Array.IndexOf(targets, stepName) < 0)
		{
			return;
		}
		if (fromDialog)
		{
			// The first tap only completes the typing; a dialog tap finishes only a tap-to-continue step.
			if ((introDialog != null && introDialog.TryFinishMsgAnim()) || !tapToContinue)
			{
				return;
			}
		}
		Finish();
	}

	/// <summary>Shows the dialog set on the step, else the one in the intro prefab.</summary>
	void ShowUI()
	{
		if (introDialog == null)
		{
			introDialog = GetComponentInChildren<ZIntroDialog>(true);
		}
		if (introDialog == null || !showDialog)
		{
			return;
		}
		var d = introDialog;
		d.gameObject.SetActive(true);
		d.BindIntro = stepName;
		d.SetGuideTheme(theme);
		d.SetGuideSideAndPovit(side, pivot);
		d.SetGuideOffset(guideOffset);
		d.SetGuideVisibility(showGuide);
		if (!string.IsNullOrEmpty(title))
		{
			d.SetTitle(title);
		}
		d.SetMsg(msg ?? string.Empty, tapToContinue);
		d.UpdateArrow(showArrow);
		if (showArrow)
		{
			d.SetArrowOffset(arrowOffset);
		}
		var mask = d.GetComponent<ZIntroMask>();
		if (mask != null)
		{
			mask.Show(showMask, FindTarget());
		}
		d.UpdateHand(showHand, handRotation, handPos, handAnim);
	}

	void HideUI()
	{
		if (introDialog != null && showDialog && introDialog.BindIntro == stepName)
		{
			introDialog.gameObject.SetActive(false);
		}
	}

	/// <summary>The highlight (ZIntroHighlight) on screen that names this step.</summary>
	RectTransform FindTarget()
	{
		foreach (var h in Singleton<ZUIManager>.Instance.gameObject.GetComponentsInChildren<ZIntroHighlight>())
		{
			if (h.bindIntroSteps != null && h.bindIntroSteps.Contains(stepName))
			{
				return h.GetComponent<RectTransform>();
			}
		}
		return null;
	}
}
