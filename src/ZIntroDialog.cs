/*
 * Drives a tutorial guide dialog. SetGuideTheme picks one themed UI set, and every later title,
 * message, tap-to-continue and arrow call acts on that set through activeThemeIndex. Message text
 * is translated when a localization manager exists. A coroutine then reveals it a few characters
 * at a time, and TryFinishMsgAnim can cut the reveal short to show the whole text. Other methods
 * place the guide relative to the canvas, mirror it to one side, and position and animate a
 * pointing hand.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class ZIntroDialog : ZComponentBase
{
	/// <summary>
	/// One entry per theme. activeThemeIndex stays 0 until SetGuideTheme finds a matching entry, so
	/// the first entry is used before then.
	/// </summary>
	public ZIntroDialog.ThemeUI[] themeUIs;
	private int activeThemeIndex;

	public GameObject guideNode;
	public GameObject guideContent;
	
	public GameObject hand;
	public GameObject handRoot;
	public Animation anmAvatar;
	
	public string BindIntro { get; set; }

	/// <summary>
	/// Shows the root of the matching entry and hides every other root. If no entry matches, all
	/// roots are hidden and activeThemeIndex keeps its previous value.
	/// </summary>
	public void SetGuideTheme(ZIntroBase.GuideTheme theme)
	{
		for (int i=0;i<themeUIs.Length;i++)
		{
			if (themeUIs[i].theme == theme)
			{
				activeThemeIndex = i;				
				themeUIs[i].root.SetActive(true);
			}
			else
			{
				themeUIs[i].root.SetActive(false);
			}
		}		
	}

	public void SetTitle(String tid)
	{
		if (Singleton<ZLocalizationManager>.Instance != null)
		{
			ZLocalizeLabel.SetText(themeUIs[activeThemeIndex].title, tid);	
		}
		else
		{
			themeUIs[activeThemeIndex].title.text = tid;
		}
	}

	/// <summary>
	/// Full translated text. TryFinishMsgAnim writes it straight into the label when a reveal is
	/// skipped.
	/// </summary>
	private string _msgString;


	/// <summary>
	/// Non-null only while a reveal coroutine is running. It is cleared at the end of the coroutine
	/// or when the reveal is skipped.
	/// </summary>
	private IEnumerator _currentAnim = null;

	private bool _tapToContinue;
	/// <summary>
	/// Reuses the tap flag from the previous call, which is false before any call sets it.
	/// </summary>
	public void SetMsg(String tid)
	{
		SetMsg(tid, _tapToContinue);
	}
	
	public void SetMsg(String tid, bool tapToContinue)
	{
		if(Singleton<ZLocalizationManager>.Instance != null)
		{
			_msgString = Singleton<ZLocalizationManager>.Instance.Translate(tid);
		}
		else
		{
			_msgString = tid;
		}
		_tapToContinue = tapToContinue;
		// The previous reveal is stopped first so that two coroutines never write into the same
		// label.
		if (_currentAnim != null)
		{
			StopCoroutine(_currentAnim);
		}
		_currentAnim = ShowMsgAnim(_msgString);
		SetTapToContinueVisibility(false);	
		StartCoroutine(_currentAnim);
	}

	/// <summary>
	/// Adds one character, then keeps adding more while the checked string equals the label's
	/// current text. Each 0.015 s wait therefore ends with a change to the label; 100 such changes
	/// take about 1.5 s.
	/// </summary>
	private IEnumerator ShowMsgAnim(string txt)
	{
		int i = 0;
		string str = string.Empty;
		var delay = new WaitForSeconds(0.015f);
		var msg = themeUIs[activeThemeIndex].msg;
		while (i < txt.Length)
		{
			str += txt[i++];
			var newStr = GameUtils.CheckRichTextComplete(str);			
			while (newStr == msg.text && i < txt.Length)
			{ 
				str += txt[i++];
				newStr = GameUtils.CheckRichTextComplete(str);
			}
			msg.text = newStr;
			yield return delay;
		}
		// Clearing the field marks the reveal as done, so TryFinishMsgAnim returns false from here
		// on.
		_currentAnim = null;
		SetTapToContinueVisibility(_tapToContinue);
	}

	/// <summary>
	/// Returns true only when a running reveal was cut short and the full text shown, so one tap
	/// can skip the reveal before another continues.
	/// </summary>
	public bool TryFinishMsgAnim()
	{
		if (_currentAnim != null)
		{
			StopCoroutine(_currentAnim);
			_currentAnim = null;
			var msg = themeUIs[activeThemeIndex].msg;
			msg.text = _msgString;
			SetTapToContinueVisibility(_tapToContinue);	
			return true;
		}

		return false;
	}

	private void SetTapToContinueVisibility(bool v)
	{
		var tapObj = themeUIs[activeThemeIndex].tapContinue;
		if (tapObj != null)
		{
			tapObj.gameObject.SetActive(v);
			var p = tapObj.transform.position;
			tapObj.transform.position = p + new Vector3(0.01f, 0f, 0f);
		}
	}

	public void UpdateArrow(bool show)
	{
		var arrow = themeUIs[activeThemeIndex].arrow;
		if (arrow != null)
		{
			arrow.gameObject.SetActive(show);
		}
	}

	/// <summary>
	/// Sets only the x of the arrow's anchored position; y is kept.
	/// </summary>
	public void SetArrowOffset(float value)
	{
		var arrow = themeUIs[activeThemeIndex].arrow;
		if (arrow != null)
		{
			var p = arrow.anchoredPosition;
			p.x = value;
			arrow.anchoredPosition = p;
		}
	}
	
	private static Vector3 FlipX = new Vector3(-1f, 1f, 1f);
	private static Vector3 FlipNormal = new Vector3(1f, 1f, 1f);
	/// <summary>
	/// RIGHT mirrors the content, message and tap object with an x scale of -1, and mirrors the
	/// pivot's x so it sits on the same visual side. For example, pivot (0.2, 0.5) becomes (0.8,
	/// 0.5).
	/// </summary>
	public void SetGuideSideAndPovit(ZIntroBase.GuideSide side, Vector2 povit)
	{
		var scale = (side == ZIntroBase.GuideSide.RIGHT) ? FlipX : FlipNormal;
		guideContent.transform.localScale = scale;
		themeUIs[activeThemeIndex].msg.transform.localScale = scale;
		var tapObj = themeUIs[activeThemeIndex].tapContinue;
		if (tapObj != null)
		{
			tapObj.transform.localScale = scale;
		}
		
		if (side == ZIntroBase.GuideSide.RIGHT)
		{
			povit.x = 1f - povit.x;
		}
		guideContent.GetComponent<RectTransform>().pivot = povit;
	}
	
	/// <summary>
	/// pos is a fraction of the parent canvas size. On a 1080x1920 canvas, (0.5, 0.25) gives an
	/// anchored position of (540, 480).
	/// </summary>
	public void SetGuideOffset(Vector2 pos)
	{
		var canvas = GetComponentInParent<Canvas>();
		var canvasRect = canvas.GetComponent<RectTransform>();
		var rect = guideNode.GetComponent<RectTransform>();
		rect.anchoredPosition = new Vector2(canvasRect.rect.width * pos.x, canvasRect.rect.height * pos.y);
	}
	
	/// <summary>
	/// Plays the avatar appear clip even when hiding the hand. The hand root is centred on the
	/// ZIntroMask canvas rect and then shifted by pos. For example, rect x 100, y 200 and size
	/// 300x100 give centre (250, 250) plus pos.
	/// </summary>
	public void UpdateHand(bool show, float rotation, Vector2 pos, ZIntroBase.HandAnim anim = ZIntroBase.HandAnim.Point)
	{
		anmAvatar.Play("form_slow_appear");
		
		handRoot.SetActive(show);
		if (!show)
		{
			return;
		}

		var rct = GetComponent<ZIntroMask>().GetCanvasRect();
		var rectRoot = handRoot.GetComponent<RectTransform>();
		rectRoot.eulerAngles = new Vector3(rectRoot.eulerAngles.x, rectRoot.eulerAngles.y, rotation);
		
		rectRoot.anchoredPosition = new Vector2(rct.x + rct.size.x / 2f, rct.y + rct.size.y / 2f) + pos;
		hand.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

		this.PlayObjectAnimation(hand, "hand_move_default");
		// The chosen clip is started from a Delay callback, after the default clip has been set.
		// Point and MoveUpDown share the same clip, and a value not listed in the switch leaves
		// only the default clip.
		this.Delay(0f, () =>
		{
			switch (anim)
			{
				case ZIntroBase.HandAnim.Point:
					this.PlayObjectAnimation(hand, "hand_move");
					break;
				case ZIntroBase.HandAnim.MoveUpDown:
					this.PlayObjectAnimation(hand, "hand_move");
					break;
				case ZIntroBase.HandAnim.MoveLeft:
					this.PlayObjectAnimation(hand, "hand_move_L");
					break;
				case ZIntroBase.HandAnim.MoveRight:
					this.PlayObjectAnimation(hand, "hand_move_R");
					break;
				case ZIntroBase.HandAnim.MoveUp:
					this.PlayObjectAnimation(hand, "hand_move_up");
					break;
				case ZIntroBase.HandAnim.MoveDown:
					this.PlayObjectAnimation(hand, "hand_move_down");
					break;
				case ZIntroBase.HandAnim.DoubleTap:
					this.PlayObjectAnimation(hand, "hand_double_tap");
					break;
			}

		});
	}
	
	public void SetHandVisibility(bool v)
	{
		handRoot.SetActive(v);
	}
	
	public void SetGuideVisibility(bool v)
	{
		guideNode.SetActive(v);
	}

	/// <summary>
	/// One themed layout. tapContinue and arrow may be null, and the methods check for that; title
	/// and msg are used without checks.
	/// </summary>
	[Serializable]
	public struct ThemeUI
	{
		public ZIntroBase.GuideTheme theme;
		public GameObject root;
		public Text title;
		public Text msg;
		public GameObject tapContinue;
		public RectTransform arrow;		
	}
	
	/// <summary>
	/// Sends the bound intro name as a one-element array.
	/// </summary>
	public void OnClick()
	{
		GetEventComp().Send(GameEvents.IntroClickTarget.Create(new string[] { BindIntro }, true));
	}

	/// <summary>
	/// Makes the rect extend one unit past its anchors on every side, two units larger in each
	/// dimension.
	/// </summary>
	void Start()
	{
		var rectTransform = transform.GetComponent<RectTransform>();
		rectTransform.offsetMax = new Vector2(1, 1);
		rectTransform.offsetMin = new Vector2(-1, -1);
	}
}
