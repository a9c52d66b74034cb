// Missing game code: the Delay and PlayObjectAnimation extensions.
using System;
using System.Collections;
using UnityEngine;

public static class ZMonoBehaviourExtension
{
	/// <summary>
	/// Runs callback after the given seconds of game time (0 = next frame) through a coroutine of
	/// owner, so it does not run once owner is destroyed.
	/// </summary>
	public static void Delay(this MonoBehaviour owner, float seconds, Action callback)
	{
		owner.StartCoroutine(DelayRoutine(seconds, callback));
	}

	static IEnumerator DelayRoutine(float seconds, Action callback)
	{
		if (seconds > 0f)
		{
			yield return new WaitForSeconds(seconds);
		}
		else
		{
			yield return null;
		}
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>Plays the named clip of target's Animation; nothing when target has none.</summary>
	public static void PlayObjectAnimation(this MonoBehaviour owner, GameObject target, string animName)
	{
		if (target == null)
		{
			return;
		}
		Animation anim = target.GetComponent<Animation>();
		if (anim != null)
		{
			anim.Play(animName);
		}
	}
}
