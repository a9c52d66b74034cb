/*
 * A test panel that numbers and wires eighteen buttons under btnList to onClick, which logs the
 * number. MakeHTTPRequest turns HttpPost's status code into a success flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ZLocalTest : MonoBehaviour
{
	void Start ()
	{
		for (int i = 1; i <= 18; i++) {
			// The loop variable is copied so each listener captures its own number, not the shared
			// i.
			int buttonID = i;
			// Children are expected to be named "btnInit (1)" through "btnInit (18)".
			transform.Find ("btnList/btnInit (" + buttonID + ")/Text").GetComponent<Text> ().text = i.ToString();
			transform.Find ("btnList/btnInit (" + buttonID + ")").GetComponent<Button> ().onClick.AddListener (delegate
				{
					onClick(buttonID);
				}
			);
		}
	}

	private void onClick(int buttonID)
	{
		Debug.Log( buttonID.ToString() );
		switch(buttonID)
		{
		case 1:
			break;
		}
	}

	private void testIosVerification ()
	{
	}

	void Update ()
	{
	}

	/// <summary>Posts param to url; answers whether the server replied 200, with its reply text.</summary>
	public void MakeHTTPRequest(string url, string param, Action<bool,string> onRequestResult)
	{
		this.HttpPost(url, param, (code, text) => onRequestResult(code == 200, text));
	}
}
