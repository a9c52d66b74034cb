// Missing game code: a button's persistent onClick call as the Inspector sets it (a method of target, with an int when it takes one).
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ZButtonCall : MonoBehaviour
{
	public MonoBehaviour target;
	public string method;
	public int arg;

	void Awake()
	{
		GetComponent<Button>().onClick.AddListener(() =>
		{
			var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			m.Invoke(target, m.GetParameters().Length == 1 ? new object[] { arg } : null);
		});
	}
}
