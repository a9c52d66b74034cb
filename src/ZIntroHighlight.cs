/*
 * Holds a list of intro step names; Start and Update do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ZIntroHighlight : ZComponentBase
{
	public List<string> bindIntroSteps = new List<string>();
	
    void Start ()
    {

	}
	
	void Update ()
	{

	}
}
