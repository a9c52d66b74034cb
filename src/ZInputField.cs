/*
 * Runs InputField's LateUpdate but catches ArgumentOutOfRangeException from it. In that case it
 * still reports the current text and refreshes the label.
 */
using System;
using UnityEngine.UI;

public class ZInputField : InputField
{
    protected override void LateUpdate()
    {
        try
        {
            base.LateUpdate();
        }
        catch (ArgumentOutOfRangeException)
        {
            if (onValueChanged != null)
            {
                onValueChanged.Invoke(text);
            }
            UpdateLabel();
        }
    }
}
