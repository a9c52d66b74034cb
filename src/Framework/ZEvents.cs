// Missing game code: the event system (events, pool, manager, per-object event component).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Root of every game event.</summary>
public class ZGameEvent
{
}

/// <summary>
/// Event of type T; Create takes an instance from the pool. Events with data add their own
/// Create(...) that fills the fields of the instance got from Create().
/// </summary>
public class ZGameEventBase<T> : ZGameEvent where T : ZGameEventBase<T>, new()
{
	public static T Create()
	{
		return ZEventObjectPool.Instance.GetNew<T>();
	}
}

/// <summary>
/// Hands out event instances. Every call gives a fresh one, so an event that a handler keeps
/// (or a callback it holds) is never reused by a later Send.
/// </summary>
public class ZEventObjectPool
{
	public static readonly ZEventObjectPool Instance = new ZEventObjectPool();

	public T GetNew<T>() where T : new()
	{
		return new T();
	}
}

/// <summary>One handler registered by a ZGameEventComponent for one event type.</summary>
public class ZEventListener
{
	public readonly ZGameEventComponent owner;
	public readonly Type eventType;
	readonly Action<ZGameEvent> _handler;

	public ZEventListener(ZGameEventComponent owner, Type eventType, Action<ZGameEvent> handler)
	{
		this.owner = owner;
		this.eventType = eventType;
		_handler = handler;
	}

	/// <summary>Runs the handler unless its object is destroyed.</summary>
	public void Invoke(ZGameEvent evt)
	{
		if (owner != null)
		{
			_handler(evt);
		}
	}
}

/// <summary>
/// Delivers every sent event to the listeners registered for its exact type, in registration
/// order. Listeners added while an event is delivered get the next one; those of destroyed objects get no more.
/// </summary>
public class ZEventManager : Singleton<ZEventManager>
{
	readonly Dictionary<Type, List<ZEventListener>> _listeners = new Dictionary<Type, List<ZEventListener>>();

	public void AddListener(ZEventListener listener)
	{
		List<ZEventListener> list;
		if (!_listeners.TryGetValue(listener.eventType, out list))
		{
			list = new List<ZEventListener>();
			_listeners[listener.eventType] = list;
		}
		list.Add(listener);
	}

	public void Send(ZGameEvent evt)
	{
		if (evt == null)
		{
			return;
		}
		List<ZEventListener> list;
		if (!_listeners.TryGetValue(evt.GetType(), out list))
		{
			return;
		}
		// Handlers of destroyed objects are dropped here.
		list.RemoveAll(l => l.owner == null);
		foreach (ZEventListener listener in list.ToArray())
		{
			listener.Invoke(evt);
		}
	}
}

/// <summary>
/// The event side of one GameObject (one per object, see Create): its Listen handlers, which are
/// dropped when the object is destroyed, and the property events it defines.
/// </summary>
public class ZGameEventComponent : MonoBehaviour
{
	readonly Dictionary<Type, Func<ZGameEvent>> _properties = new Dictionary<Type, Func<ZGameEvent>>();
	ZEventManager _manager;

	public static ZGameEventComponent Create(GameObject go)
	{
		ZGameEventComponent comp = go.GetComponent<ZGameEventComponent>();
		if (comp == null)
		{
			comp = go.AddComponent<ZGameEventComponent>();
		}
		return comp;
	}

	/// <summary>
	/// The manager this component works with; null once it is gone (the application shuts down),
	/// so nothing is sent or registered then.
	/// </summary>
	ZEventManager Manager()
	{
		if ((object)_manager == null)
		{
			_manager = Singleton<ZEventManager>.Instance;
		}
		return _manager != null ? _manager : null;
	}

	/// <summary>
	/// Calls callback with every T sent from now on. When some component defines T as a property,
	/// callback gets its current value at once.
	/// </summary>
	public void Listen<T>(Action<T> callback) where T : ZGameEvent
	{
		ZEventListener listener = AddListener(typeof(T), evt => callback((T)evt));
		ZEventManager manager = Manager();
		if (listener != null && manager != null)
		{
			manager.Send(ZGameListenEvent<T>.Create(listener));
		}
	}

	/// <summary>Makes this component the source of the property event T, produced by getter.</summary>
	public void DefineProperty<T>(Func<T> getter) where T : ZGameEvent
	{
		bool known = _properties.ContainsKey(typeof(T));
		_properties[typeof(T)] = () => getter();
		if (!known)
		{
			AddListener(typeof(ZGameListenEvent<T>), evt =>
			{
				ZEventListener newListener = ((ZGameListenEvent)evt).listener;
				newListener.Invoke(_properties[typeof(T)]());
			});
		}
	}

	/// <summary>Sends the current value of the property T to its listeners.</summary>
	public void NotifyProperty<T>() where T : ZGameEvent
	{
		Func<ZGameEvent> getter;
		if (_properties.TryGetValue(typeof(T), out getter))
		{
			Send(getter());
		}
		else
		{
			Debug.LogWarning("NotifyProperty: " + typeof(T).Name + " is not defined on " + name);
		}
	}

	public void Send(ZGameEvent evt)
	{
		ZEventManager manager = Manager();
		if (manager != null)
		{
			manager.Send(evt);
		}
	}

	ZEventListener AddListener(Type type, Action<ZGameEvent> handler)
	{
		ZEventManager manager = Manager();
		if (manager == null)
		{
			return null;
		}
		ZEventListener listener = new ZEventListener(this, type, handler);
		manager.AddListener(listener);
		return listener;
	}
}
