/*
 * A base for logic components: Awake calls the overridable registerEvents hook.
 */
using UnityEngine;

public class ZLogicBase : ZComponentBase
{
	protected virtual void registerEvents ()
	{
	}

	protected virtual void Awake ()
	{
		registerEvents ();
	}
}
