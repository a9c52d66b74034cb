/*
 * Shows a message dialog through ZUIManager with either one button or two, plus an optional close
 * button. OnButton hands the pressed index to the stored callback and then closes the dialog.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ZCommonMessageDialog : ZGameDialogBase
{
	public static int CLOSE_INDEX = -1;

	// params
	public Text titleLabel;
	public Text messageLabel;
	public Text buttonOneLabel;
	public Text buttonLeftLabel;
	public Text buttonRightLabel;

	//components
	public GameObject buttonOne;
	public GameObject buttonTwo;
	public GameObject titleBar;
	public GameObject closeButtonGo;

	// variable
	private Action<int> _callback;

	public static ZCommonMessageDialog Show(bool isTwoButton, Action<int> callback = null)
	{
		return Show(isTwoButton, false, callback);
	}

	public static ZCommonMessageDialog Show(bool isTwoButton, bool showClose, Action<int> callback = null)
	{
		ZCommonMessageDialog dialog = Singleton<ZUIManager>.Instance.PushDialog("Common_Message_text_Dialog") as ZCommonMessageDialog;
		dialog._callback = callback;
		// Exactly one of the two button groups is active: a single button when isTwoButton is
		// false, the pair when it is true.
		dialog.buttonOne.SetActive(!isTwoButton);
		dialog.buttonTwo.SetActive(isTwoButton);

		dialog.closeButtonGo.SetActive(showClose);

		return dialog;
	}

	public void OnButton(int index)
	{
		if(_callback != null)
			_callback(index);
		OnClose();
	}
}
