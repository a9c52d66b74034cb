/*
 * Declares an empty dialog type that takes all its behaviour from ZGameDialogBase.
 */
using UnityEngine;
using UnityEngine.UI;

using ZFramework;

public class ZGameMainDialog : ZGameDialogBase
{
   
}
