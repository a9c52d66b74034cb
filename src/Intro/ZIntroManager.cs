// Missing game code: the intro groups, their prefabs under Prefabs/Intro/ and which are finished (PlayerPrefs).
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZIntroManager : Singleton<ZIntroManager>
{
	/// <summary>Each group's prefab is Prefabs/Intro/Intro_&lt;name&gt;; names ending in "Trigger" are trigger groups.</summary>
	public enum Group
	{
		None,
		Welcome,
		FirstFurniture,
	}

	public enum Trigger
	{
		DialogPush,
		DialogPopFinish,
		StepFinished,
		BridgeTriggered,
		RoomLoaded,
		GamePageEntered,
		PhotoButtonShown,
		BoosterItemExpanded,
		HomeAnimDone,
		BeautyValueAchieved,
		GroupFinished,
		FurnitureUpdated,
		MainDecorationSelectOpened,
	}

	const string PREFAB_PREFIX = "Intro_";
	const string KEY_FINISHED = "intro.finished.";

	HashSet<Group> _finished;
	// trigger group -> the normal group it leads to
	readonly Dictionary<Group, Group> _links = new Dictionary<Group, Group>();

	/// <summary>True while the intro logic has a running step.</summary>
	public bool IsIntroRunning
	{
		get
		{
			var runtime = FindObjectOfType<ZGameRuntime>();
			return runtime != null && runtime.IsIntroRunning();
		}
	}

	HashSet<Group> Finished
	{
		get
		{
			if (_finished == null)
			{
				// Read once per run: a group saved early (SetSaveBeforeFinish) still runs to its end now.
				_finished = new HashSet<Group>();
				foreach (Group g in Enum.GetValues(typeof(Group)))
				{
					if (g != Group.None && PlayerPrefs.GetInt(KEY_FINISHED + g, 0) == 1)
					{
						_finished.Add(g);
					}
				}
			}
			return _finished;
		}
	}

	public string IntroPrefabByGroup(Group group)
	{
		return group == Group.None ? null : PREFAB_PREFIX + group;
	}

	public Group PfbNameToType(string prefabName)
	{
		Group g;
		if (!string.IsNullOrEmpty(prefabName) && prefabName.StartsWith(PREFAB_PREFIX) && Enum.TryParse(prefabName.Substring(PREFAB_PREFIX.Length), out g))
		{
			return g;
		}
		return Group.None;
	}

	/// <summary>A trigger group also counts as finished once the group it leads to is finished.</summary>
	public bool IsGroupFinished(Group group)
	{
		if (Finished.Contains(group))
		{
			return true;
		}
		Group normal;
		return _links.TryGetValue(group, out normal) && normal != Group.None && Finished.Contains(normal);
	}

	public bool IsGroupTriggerGroup(Group group)
	{
		return group.ToString().EndsWith("Trigger");
	}

	public void LinkTriggerStepWithNormalStep(Group triggerGroup, Group normalGroup)
	{
		_links[triggerGroup] = normalGroup;
	}

	public void SetSaveBeforeFinish(Group group)
	{
		PlayerPrefs.SetInt(KEY_FINISHED + group, 1);
	}

	/// <summary>Saves the group as finished and sends FteEnd (the welcome's end first sends Intro0_WelcomeFinished).</summary>
	public void FinishGroup(Group group)
	{
		Finished.Add(group);
		PlayerPrefs.SetInt(KEY_FINISHED + group, 1);
		if (group == Group.Welcome)
		{
			GetEventComp().Send(IntroEvents.Intro0_WelcomeFinished.Create());
		}
		GetEventComp().Send(GameEvents.FteEnd.Create(group));
	}
}
