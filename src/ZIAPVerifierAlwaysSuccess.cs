/*
 * Used in the editor, it skips the server and feeds OnVerifyResponse a built reply of result "ok"
 * with the success flag set, so every editor purchase comes back VALID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class ZIAPVerifierAlwaysSuccess : ZIAPVerifier
{
    public ZIAPVerifierAlwaysSuccess(ZIAPRecord record, Action<ZIAPServerVerifyResult, string> onFinish)
        : base(record, onFinish)
    {
    }

    public override void Verify()
    {
        Debug.LogFormat("IAP >> DEBUG Verify Always success");
        Dictionary<string, string> retDict = new Dictionary<string, string>();
        retDict.Add("result", "ok");
        retDict.Add("message", "ok");
        JSONObject retObj = new JSONObject(retDict);

        OnVerifyResponse(true, retObj.ToString());
    }
}
