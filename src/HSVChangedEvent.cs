/*
 * Declares a serializable UnityEvent with three float arguments, so listeners can be wired up in
 * the Inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class HSVChangedEvent : UnityEvent<float,float,float>
{
	
}
