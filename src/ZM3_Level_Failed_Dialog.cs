/*
 * Shows the normal or unlimited panel, then a coroutine waits showtime seconds, closes the dialog
 * and only afterwards invokes the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ZM3_Level_Failed_Dialog : ZGameDialogBase  
{

	public GameObject normal;
	public GameObject unlimited;



	public  void  Init(float showtime,bool isUnlimited,System.Action callback){


		normal.SetActive(!isUnlimited);
		unlimited.SetActive(isUnlimited);
		StartCoroutine(Wait(showtime,callback));

	}

	private  IEnumerator Wait(float time,System.Action callback){
		yield return new WaitForSeconds(time);
		this.OnClose ();
		callback.Invoke ();
	}


}
