/*
 * Builds an image message dialog with chained setters. Show pushes the dialog and then clears its
 * title, image, description, button text and both actions, so the setters that follow start from
 * empty. Text setters skip null or empty values, and text beginning with "TID_" goes through
 * ZLocalizeLabel instead of being assigned directly. OnDone and OnClose both pop the dialog,
 * passing the done action or the close action to PopDialog.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ZCommonMessageImageDialog : ZGameDialogBase
{
	public Text title;
	public Image image;
	public Text desc;
    public Text buttonText;

	private Action _closeAction;
	private Action _doneAction;

	public static ZCommonMessageImageDialog Show()
	{
		ZCommonMessageImageDialog dialog = Singleton<ZUIManager>.Instance.PushDialog("Common_Message_Image_Dialog") as ZCommonMessageImageDialog;
        // Clearing first means any value or action not set in this call chain starts empty instead
        // of keeping what the dialog object held before.
        dialog.Reset();
		return dialog;
	}

	public ZCommonMessageImageDialog SetTitle(string titleValue)
	{
		if (title == null || string.IsNullOrEmpty(titleValue))
			return this;
		
		SetText(title, titleValue);
		return this;
	}

	public ZCommonMessageImageDialog SetImage(Sprite sprite, bool isNativeSize = false)
	{
		if (image != null)
		{
			image.overrideSprite = sprite;
			if (isNativeSize)
			{
				image.SetNativeSize();
			}
		}
		return this;
	}

    /// <summary>
    /// Loads the sprite synchronously; a null result leaves the current sprite and size untouched.
    /// </summary>
    public ZCommonMessageImageDialog SetImage(string spritePath, bool isNativeSize = false)
    {
        Sprite sprite = Singleton<ZResourceManager>.Instance.CreateSync<Sprite>(spritePath);
        if (sprite != null)
        {
            image.overrideSprite = sprite;
            if (isNativeSize)
            {
                image.SetNativeSize();
            }
        }
        return this;
    }

	public ZCommonMessageImageDialog SetDesc(string descValue)
	{
		if (desc == null || string.IsNullOrEmpty(descValue))
			return this;
		
		SetText(desc, descValue);
		return this;
	}

	public ZCommonMessageImageDialog SetButtonText(string buttonTextValue)
	{
		if (buttonText == null || string.IsNullOrEmpty(buttonTextValue))
			return this;
		
		SetText(buttonText, buttonTextValue);
		return this;
	}

	public ZCommonMessageImageDialog SetCloseAction(Action closeAction)
	{
		_closeAction = closeAction;
		return this;
	}

	public ZCommonMessageImageDialog SetDoneAction(Action doneAction)
	{
		_doneAction = doneAction;
		return this;
	}

	public void OnDone()
	{
		Singleton<ZUIManager>.Instance.PopDialog(this, _doneAction);
	}

	public override void OnClose()
	{
		Singleton<ZUIManager>.Instance.PopDialog(this, _closeAction);
	}

	/// <summary>
	/// Example: a value such as "TID_X" is handed to ZLocalizeLabel.SetText as a key, while "Hello"
	/// is written to the label verbatim.
	/// </summary>
	private void SetText(Text text, string val)
	{
		if (val.StartsWith("TID_"))
		{
			ZLocalizeLabel.SetText(text, val);
		}
		else
		{
			text.text = val;
		}
	}

    private void Reset()
    {
        if (title != null)
        {
            title.text = string.Empty;
        }
        if (image != null)
        {
            image.overrideSprite = null;
        }
        if (desc != null)
        {
            desc.text = string.Empty;
        }
        if (buttonText != null)
        {
            buttonText.text = string.Empty;
        }
        _closeAction = null;
        _doneAction = null;
    }
}
