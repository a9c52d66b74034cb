/*
 * Runs tutorial intro groups. When user data loads, it instantiates one prefab per group and keeps
 * that prefab's enabled ZIntroBase components as the group's ordered steps. Many game events are
 * turned into IntroTrigger calls. _Trigger starts at most one matching step, which becomes the
 * single _runningStep. A step triggered by a dialog push waits until the dialog finishes
 * appearing, unless it is marked to begin at the push. A StepFinished trigger records progress and
 * finishes the group once all its steps are done or a final step ends. While a step runs,
 * coordinate queries only accept its coords ranges.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using ZMatch3;

public class ZIntroLogic : ZLogicBase
{
	/// <summary>
	/// While true, intros load in every build environment, not only production.
	/// </summary>
	public static bool DebugOpen = true;
	
	/// <summary>
	/// One entry per loaded group. The entry is removed when the group finishes, after which
	/// triggers no longer reach it.
	/// </summary>
	private Dictionary<ZIntroManager.Group, GroupData> _intros;

	/// <summary>
	/// Maps a step name to finished. Only steps that cannot repeat are ever set here.
	/// </summary>
	private Dictionary<string, bool> _status;
	
	/// <summary>
	/// Steps matched by a DialogPush trigger that are waiting for DialogPushFinish of the same
	/// dialog.
	/// </summary>
	private List<ZIntroBase> _waitingDialogAppear;

	/// <summary>
	/// Null when no step runs. While it is set, _Trigger skips every group other than its own.
	/// </summary>
	private ZIntroBase _runningStep = null;

	public bool IsIntroRunning()
	{
		return _runningStep != null;
	}

	public int GetRunningGroup()
	{
		if (IsIntroRunning())
		{
			return (int)_runningStep.Group;
		}

		return -1;
	}

	public string GetRunningStepName()
	{
		if (IsIntroRunning())
		{
			return _runningStep.stepName;
		}

		// Returns placeholder text instead of null when idle.
		return "There is no intro step name";
	}

	public bool IsMaskActive()
	{
		return IsIntroRunning() && _runningStep.IsMaskActive();
	}

	/// <summary>
	/// ignoreFinish lets a group run even when the manager reports it finished, as in a replay;
	/// enable false makes _Trigger skip the group.
	/// </summary>
	private class GroupData
	{
		public bool ignoreFinish;
		public bool enable;
		public List<ZIntroBase> steps;
	}

	/// <summary>
	/// The collections are created before any listener is registered, because the handlers use
	/// them.
	/// </summary>
	protected override void registerEvents()
	{
		base.registerEvents();

		_intros = new Dictionary<ZIntroManager.Group, GroupData>();

		_status = new Dictionary<string, bool>();

		_waitingDialogAppear = new List<ZIntroBase>();

		GetEventComp().Listen<GameEvents.IntroTrigger>(_Trigger);
		
		GetEventComp().Listen<GameEvents.FteForceFinishAll>(evt =>
		{
			ForceFinishAll();
		});
		
		GetEventComp().Listen<GameEvents.IntroLoad>(evt =>
		{
			_LoadOneIntro(evt.group, true, evt.enable);
		});		
		
		GetEventComp().Listen<GameEvents.IntroEnable>(evt =>
		{
			_IntroEnable(evt.group, evt.enable);
		});
		
		// With clear set, the paused step is dropped, so IntroResume no longer reaches it and
		// other groups can start steps.
		GetEventComp().Listen<GameEvents.IntroPause>(evt =>
		{
			if (_runningStep != null)
			{
				_runningStep.Pause();
			}

			if (evt.clear)
			{
				_runningStep = null;
			}
		});
		
		GetEventComp().Listen<GameEvents.IntroResume>(evt =>
		{
			if (_runningStep != null)
			{
				_runningStep.Resume();
			}
		});
		
		GetEventComp().Listen<ZUIEvents.DialogPush>(evt =>
		{
			_Trigger(GameEvents.IntroTrigger.DialogPush(evt.dialogName));
		});
		
		GetEventComp().Listen<GameEvents.FteTriggerNextOne>(evt =>
		{
			_Trigger(GameEvents.IntroTrigger.BridgeTriggered(evt.fteName));
		});
		
		GetEventComp().Listen<ZUIEvents.DialogPop>(evt =>
		{
			_Trigger(GameEvents.IntroTrigger.Create(ZIntroManager.Trigger.DialogPopFinish, evt.dialogName));
		});

		GetEventComp().Listen<ZUIEvents.DialogPushFinish>(evt =>
		{
			// Works on a copy, because each matching item is removed inside the loop. An item is
			// removed whether or not it runs; if several run, the last one becomes the running
			// step.
			List<ZIntroBase> allDialogItems = _waitingDialogAppear.Where(item => item.Param() == evt.dialogName).ToList();
			
			foreach (var item in allDialogItems)
			{
				if (item.ShouldExec(GameEvents.IntroTrigger.DialogPush(evt.dialogName)))
				{
					item.Execute();
					_runningStep = item;
					Debug.Log("intro: exec step " + item.stepName);
				}

				_waitingDialogAppear.Remove(item);
			}
		});
		
		GetEventComp().Listen<GameEvents.PopCondition>(evt =>
		{
			if(evt.condition == ZPopDialogLogic.PopCondition.enter_home)
			{
				_Trigger(GameEvents.IntroTrigger.RoomLoaded());
			}
		});
		
		GetEventComp().Listen<GameEvents.GameLevelPageStarted>(evt =>
		{
			_Trigger(GameEvents.IntroTrigger.GamePageEntered(evt.levelPageId));			
		});

		GetEventComp().Listen<GameEvents.PhotoCloseButtonShowUp>(evt =>
		{
			_Trigger(GameEvents.IntroTrigger.PhotoButtonShown());			
		});
		
		GetEventComp().Listen<GameEvents.EraseBoosterItemExpanded>(evt =>
		{
			_Trigger(GameEvents.IntroTrigger.BoosterItemExpanded());			
		});
		
		GetEventComp().Listen<GameEvents.RALVOBEX_AllMainDialogUiElementAnimationCompleted>(evt =>
		{
			_Trigger(GameEvents.IntroTrigger.HomeAnimDone());
		});
		
		GetEventComp().Listen<UserDataProps.Beauty>(evt =>
		{
			_Trigger(GameEvents.IntroTrigger.BeautyValueAchieved());			
		});
		
		GetEventComp().Listen<GameEvents.FteEnd>(evt =>
		{
			Debug.Log("intro: Listen FteEnd");
			_Trigger(GameEvents.IntroTrigger.GroupFinished(evt.fteId));			
		});
		
		GetEventComp().Listen<GameEvents.ObtainFurnitureGroup>(evt =>
		{
			Debug.Log("intro: ObtainFurnitureGroup");
			_Trigger(GameEvents.IntroTrigger.FurnitureUpdated());			
		});
		
		GetEventComp().Listen<GameEvents.ObtainFurniture>(evt =>
		{
			Debug.Log("intro: ObtainFurniture");
			_Trigger(GameEvents.IntroTrigger.FurnitureUpdated());			
		});

		GetEventComp().Listen<GameEvents.ZGH_FirstFurnitureSetInFurnitureGroup>(evt =>
		{
			Debug.Log("intro: ZGH_FirstFurnitureSetInFurnitureGroup");
			_Trigger(GameEvents.IntroTrigger.FurnitureUpdated());
		});
		
		GetEventComp().Listen<GameEvents.MainDecorationSelectOpened>(evt =>
		{
			_Trigger(GameEvents.IntroTrigger.MainDecorationSelectOpened());			
		});

		GetEventComp().Listen<GameEvents.UserDataLoaded>(evt =>
		{
			// A step still running when user data reloads is paused and cleared before the groups
			// are loaded.
			if (_runningStep != null)
			{
				// A step running when user data loads is paused and cleared (IntroPause with clear=true).
				GetEventComp().Send(GameEvents.IntroPause.Create(true));
			}
			
			if (ZGameConfig.BuildEnv == "production" || DebugOpen)
			{
				_LoadIntros();	
			}
		});
		
		GetEventComp().Listen<GameEvents.IsCoordValidInFTE>(evt =>
		{
			evt.validCallback(IsCoordValid(evt.coord));
		});
		
		// Stops at the first invalid coordinate. An empty list is valid.
		GetEventComp().Listen<GameEvents.IsCoordsValidInFTE>(evt =>
		{
			bool isValid = true;
			foreach (ZCoordinate coord in evt.coords)
			{
				isValid = IsCoordValid(coord);
				if (!isValid)
				{
					break;
				}
			}			

			evt.validCallback(isValid);
		});
	}

	/// <summary>
	/// A StepFinished trigger releases the finished step first, so the same call can start the next
	/// step. Within a group, the scan stops at the first unfinished step that does not match, so
	/// steps run in order. The method returns after starting one step.
	/// </summary>
	private void _Trigger(GameEvents.IntroTrigger evt)
	{
		Debug.Log("evt " + evt.trigger);
		if (evt.trigger == ZIntroManager.Trigger.StepFinished)
		{
			_OnStepFinish(evt.group, evt.info);
		}

		foreach (KeyValuePair<ZIntroManager.Group, GroupData> intro in _intros)
		{
			if (!intro.Value.enable)
			{
				continue;
			}

			if (!intro.Value.ignoreFinish && Singleton<ZIntroManager>.Instance.IsGroupFinished(intro.Key))
			{
				continue;
			}

			if (_runningStep != null && _runningStep.Group != intro.Key)
			{
				continue;
			}
			
			foreach (ZIntroBase step in intro.Value.steps)
			{
				if (step.ShouldExec(evt) && !step.IsFinished())
				{
					step.Prepare();
					
					// Steps flagged dialogPushBegin run at once on the push. Other push-triggered
					// steps are queued until DialogPushFinish.
					if (step.dialogPushBegin && evt.trigger == ZIntroManager.Trigger.DialogPush)
					{
						step.Execute();
						_runningStep = step;
						Debug.Log("intro: exec step " + step.stepName);
					}
					else if (evt.trigger == ZIntroManager.Trigger.DialogPush)
					{
						_waitingDialogAppear.Add(step);
						Debug.Log("intro: will exec step " + step.stepName);
					}
					else
					{
						step.Execute();
						_runningStep = step;
						Debug.Log("intro: exec step " + step.stepName);						
					}

					return;
				}

				if (!step.ShouldExec(evt) && !step.IsFinished())
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Case-insensitive scan, so "Step1" and "step1" count as the same step.
	/// </summary>
	public bool IsStepFinished(string stepName)
	{
		foreach (KeyValuePair<string, bool> status in _status)
		{
			if (status.Key.ToLower() == stepName.ToLower() && status.Value)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Only the running step is asked to finish; no other group is touched.
	/// </summary>
	public void ForceFinishAll()
	{
		if (_runningStep != null)
		{
			_runningStep.Finish();
		}
	}
	
	/// <summary>
	/// For a finished group this only releases a matching running step. Otherwise gp must be in
	/// _intros, or the indexer throws. Example: in a three-step group with two steps already
	/// recorded, finishing the third makes the count 3, so the group finishes. Repeatable steps are
	/// never counted, so a group containing one can only finish through a finalStep.
	/// </summary>
	private void _OnStepFinish(ZIntroManager.Group gp, string stepName)
	{
		//don't do anything if group finish, but release the running step of a replayed group
		if (Singleton<ZIntroManager>.Instance.IsGroupFinished(gp))
		{
			if (_runningStep != null && _runningStep.stepName == stepName)
			{
				_runningStep = null;
			}
			return;
		}
		
		//update status
		GroupData intros = _intros[gp];
	    int finishedStepCount = 0;
		bool finalIntro = false;
		foreach (var step in intros.steps)
		{
			string fsName = step.stepName;
			if (fsName == stepName)
			{
				if (_runningStep == null)
				{
					Debug.LogError("intro: running step is null " + stepName);
				}
				else if (_runningStep.stepName != stepName)
				{
					Debug.LogError("intro: finish step not equal to running step" + stepName + "  " + _runningStep.stepName);
				}
				_runningStep = null;
				Debug.Log("intro: finish step " + stepName);
				
				if (!step.canRepeat)
				{
					_status[stepName] = true;
				}

				if (step.finalStep)
				{
					finalIntro = true;
				}

				if (step.saveStep)
				{
					Singleton<ZIntroManager>.Instance.SetSaveBeforeFinish(gp);
				}
			}

			if (_status.ContainsKey(fsName) && _status[fsName])
			{
				finishedStepCount++;
			}
		}

		//update group finish status
		if (finishedStepCount == intros.steps.Count() || finalIntro)
		{
			Debug.Log("intro: finish group " + gp);
			Singleton<ZIntroManager>.Instance.FinishGroup(gp);
			_intros.Remove(gp);
		}
	}
	
	/// <summary>
	/// Disabling a group also pauses and releases its running step. A step in another group keeps
	/// running.
	/// </summary>
	private void _IntroEnable(ZIntroManager.Group group, bool enable)
	{
		GroupData gp;
		if (_intros.TryGetValue(group, out gp))
		{
			gp.enable = enable;
			if (!enable && _runningStep)
			{
				foreach (var step in gp.steps)
				{
					if (step == _runningStep)
					{
						step.Pause();
						_runningStep = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// If the group is already loaded, only ignoreFinish is updated and enable keeps its value.
	/// Otherwise the prefab comes from Prefabs/Intro/ plus the manager's name for the group. Steps
	/// follow the prefab's component order, and the first enabled component is marked as the first
	/// step.
	/// </summary>
	private void _LoadOneIntro(ZIntroManager.Group group, bool ignoreFinsh = false, bool enable=true)
	{
		GroupData gp;
		if (_intros.TryGetValue(group, out gp))
		{
			gp.ignoreFinish = ignoreFinsh;
			return;
		}
	
		string pfbName = Singleton<ZIntroManager>.Instance.IntroPrefabByGroup(group);
		if (string.IsNullOrEmpty(pfbName))
		{
			return;
		}

		GameObject go = Singleton<ZUIManager>.Instance.LoadPrefabToFront("Prefabs/Intro/" + pfbName);
		if (go == null)
		{
			return;
		}

		//create or update intro status
		ZIntroBase[] comps = go.GetComponents<ZIntroBase>();
		if (comps == null)
		{
			return;
		}
		
		Debug.Log("intro: load group " + group);
		gp = new GroupData();
		gp.steps = new List<ZIntroBase>();
		gp.ignoreFinish = ignoreFinsh;
		gp.enable = enable;
		bool isFirstStep = true;
		foreach (ZIntroBase comp in comps)
		{
			if (comp.isActiveAndEnabled)
			{
				// step sequence number == 1
				if (isFirstStep)
				{
					comp.isFirstStep = true;
					isFirstStep = false;
				}
				Debug.Log("intro: load step " + comp.stepName);
				comp.Group = group;
				gp.steps.Add(comp);
			}
		}
		_intros[group] = gp;
		
		// A trigger group is linked to the group named by the first of its steps that has a
		// non-empty nextFteName, or to None.
		if (Singleton<ZIntroManager>.Instance.IsGroupTriggerGroup(group))
		{
			Singleton<ZIntroManager>.Instance.LinkTriggerStepWithNormalStep(group, FindNormalGroup(gp.steps));
		}
	}
	
	private ZIntroManager.Group FindNormalGroup(List<ZIntroBase> intros)
	{
		foreach (var step in intros)
		{
			if (step.nextFteName != String.Empty)
			{
				return Singleton<ZIntroManager>.Instance.PfbNameToType(step.nextFteName);
			}
		}

		return ZIntroManager.Group.None;
	}

	/// <summary>
	/// Each range is (x, y, width, height) with inclusive ends. For example, (2, 3, 4, 2) accepts x
	/// from 2 to 5 and y from 3 to 4. With no running step, or no coords, every coordinate is
	/// valid.
	/// </summary>
	private bool IsCoordValid(ZCoordinate coord)
	{
		if (_runningStep == null)
		{
			return true;
		}

		if (_runningStep.coords == null)
		{
			return true;
		}

		foreach (Vector4 range in _runningStep.coords)
		{
			if (coord.x >= range.x && coord.x <= range.x + range.z - 1 && coord.y >= range.y && coord.y <= range.y + range.w - 1)
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Loads groups in enum order and stops once 80 are loaded; groups without a prefab name add
	/// nothing. Groups that are already loaded get ignoreFinish reset to false.
	/// </summary>
	private void _LoadIntros()
	{
		int count = 80;
		foreach (ZIntroManager.Group type in Enum.GetValues(typeof(ZIntroManager.Group)))
		{
			if (_intros.Count >= count)
			{
				break;
			}
			_LoadOneIntro(type);
		}
	}
}
