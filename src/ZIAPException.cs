/*
 * Message-only exception type that ZIAPPackageNameNotMatch derives from.
 */
using System;
using UnityEngine;

public class ZIAPException : Exception
{
    public ZIAPException(string message) : base(message) { }
}
