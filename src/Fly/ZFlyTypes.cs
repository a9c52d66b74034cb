// Missing game code: the fly-path kinds, the label-update kinds and the animation-event relay of the prompt layer.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The default (Curve) makes a flying icon move along an arc.</summary>
public enum FlyCurveType
{
	Curve,
	Line,
}

/// <summary>Label update without a counting animation (type argument of UserResSyncAnim).</summary>
public class LableUpdateAnimNone
{
}

/// <summary>
/// Animation events of the clip call OnAnimationEvent; the n-th event since the object was enabled
/// runs the n-th callback added (a slot already passed is skipped).
/// </summary>
public class ZAnimationEvent : MonoBehaviour
{
	readonly List<Action> _events = new List<Action>();
	int _fired;

	void OnEnable()
	{
		_fired = 0;
	}

	public void AddEvent(Action callback)
	{
		_events.Add(callback);
	}

	public void ClearEvent()
	{
		_events.Clear();
	}

	public void OnAnimationEvent()
	{
		int index = _fired++;
		if (index < _events.Count && _events[index] != null)
		{
			_events[index]();
		}
	}
}
