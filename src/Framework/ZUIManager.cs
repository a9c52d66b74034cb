// Missing game code: the dialog base and the UI manager (dialog stack, front layer).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every dialog pushed by ZUIManager.
/// </summary>
public class ZGameDialogBase : ZComponentBase
{
	/// <summary>Pops this dialog.</summary>
	public virtual void OnClose()
	{
		ZUIManager ui = Singleton<ZUIManager>.Instance;
		if (ui != null)
		{
			ui.PopDialog(this);
		}
	}

	/// <summary>
	/// Called when the dialog is popped; callback removes it. Returns the seconds the pop takes
	/// (none here: callback runs at once).
	/// </summary>
	public virtual float OnPop(Action callback)
	{
		if (callback != null)
		{
			callback();
		}
		return 0f;
	}

	/// <summary>Hook for dialogs opened from a daily task.</summary>
	public virtual void InitForDailyTask(int dailyTaskId)
	{
	}
}

/// <summary>
/// The UI canvas: a stack of dialogs under contentTrans and, above it, a front layer for prompt
/// layers and intros.
/// </summary>
public class ZUIManager : Singleton<ZUIManager>
{
	public Transform contentTrans;
	Transform _frontTrans;
	readonly List<ZGameDialogBase> _dialogs = new List<ZGameDialogBase>();
	readonly HashSet<ZGameDialogBase> _popping = new HashSet<ZGameDialogBase>();

	void Awake()
	{
		gameObject.AddComponent<Canvas>();
		if (GetComponent<RectTransform>() == null)
		{
			gameObject.AddComponent<RectTransform>();
		}
		contentTrans = CreateLayer("Content");
		_frontTrans = CreateLayer("Front");
	}

	Transform CreateLayer(string layerName)
	{
		GameObject go = new GameObject(layerName);
		if (go.GetComponent<RectTransform>() == null)
		{
			go.AddComponent<RectTransform>();
		}
		go.transform.SetParent(transform, false);
		return go.transform;
	}

	/// <summary>
	/// Instantiates Resources "Dialogs/&lt;dialogName&gt;" on top of the stack and sends DialogPush,
	/// then DialogPushFinish on the next frame. param is not used (its only caller passes null).
	/// </summary>
	public ZGameDialogBase PushDialog(string dialogName, object param = null)
	{
		GameObject prefab = Resources.Load<GameObject>("Dialogs/" + dialogName);
		if (prefab == null)
		{
			Debug.LogError("ZUIManager: no dialog " + dialogName);
			return null;
		}
		GameObject go = Instantiate(prefab, contentTrans);
		go.name = dialogName;
		ZGameDialogBase dialog = go.GetComponent<ZGameDialogBase>();
		if (dialog == null)
		{
			Debug.LogError("ZUIManager: " + dialogName + " has no ZGameDialogBase");
			Destroy(go);
			return null;
		}
		_dialogs.Add(dialog);
		GetEventComp().Send(ZUIEvents.DialogPush.Create(dialogName));
		this.Delay(0f, () =>
		{
			if (dialog != null && _dialogs.Contains(dialog))
			{
				GetEventComp().Send(ZUIEvents.DialogPushFinish.Create(dialogName));
			}
		});
		return dialog;
	}

	public void PopDialog(ZGameDialogBase dialog)
	{
		PopDialog(dialog, null);
	}

	/// <summary>
	/// Takes the dialog off the stack and runs its OnPop; when that is done the dialog is destroyed,
	/// DialogPop is sent, then onPopped runs.
	/// </summary>
	public void PopDialog(ZGameDialogBase dialog, Action onPopped)
	{
		if (dialog == null || _popping.Contains(dialog))
		{
			return;
		}
		_popping.Add(dialog);
		_dialogs.Remove(dialog);
		string dialogName = dialog.gameObject.name;
		dialog.OnPop(() =>
		{
			_popping.Remove(dialog);
			if (dialog != null)
			{
				Destroy(dialog.gameObject);
			}
			GetEventComp().Send(ZUIEvents.DialogPop.Create(dialogName));
			if (onPopped != null)
			{
				onPopped();
			}
		});
	}

	/// <summary>Pops the topmost open dialog of that name.</summary>
	public void PopDialog(string dialogName)
	{
		RemoveDestroyed();
		for (int i = _dialogs.Count - 1; i >= 0; i--)
		{
			if (_dialogs[i].gameObject.name == dialogName)
			{
				PopDialog(_dialogs[i]);
				return;
			}
		}
	}

	public void ClearDialogs()
	{
		ClearDialogsTillLevel(0);
	}

	/// <summary>Pops dialogs from the top until only the first <paramref name="level"/> stay.</summary>
	public void ClearDialogsTillLevel(int level)
	{
		RemoveDestroyed();
		while (_dialogs.Count > level)
		{
			PopDialog(_dialogs[_dialogs.Count - 1]);
		}
	}

	/// <summary>The back key closes the top dialog; with only the first one open it asks to quit.</summary>
	public void OnBackKey()
	{
		RemoveDestroyed();
		if (_dialogs.Count > 1)
		{
			_dialogs[_dialogs.Count - 1].OnClose();
		}
		else
		{
			GetEventComp().Send(GameEvents.GameAskForQuit.Create());
		}
	}

	/// <summary>Instantiates the Resources prefab at path in the front layer.</summary>
	public GameObject LoadPrefabToFront(string prefabPath)
	{
		GameObject prefab = Resources.Load<GameObject>(prefabPath);
		if (prefab == null)
		{
			Debug.LogError("ZUIManager: no prefab " + prefabPath);
			return null;
		}
		GameObject go = Instantiate(prefab, _frontTrans);
		go.name = prefab.name;
		Debug.Log("ZUIManager: " + prefabPath + " loaded to the front");
		return go;
	}

	void RemoveDestroyed()
	{
		_dialogs.RemoveAll(d => d == null);
	}
}
