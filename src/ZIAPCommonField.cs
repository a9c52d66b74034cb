using UnityEngine;

public class ZIAPCommonField
{
    public const string STORE_IOS = "Ios";
    public const string STORE_ANDROID = "GooglePlay";
    public const string STORE_FACEBOOK = "Facebook";
    public const string STORE_AMAZON = "Amazon";
    public const string STORE_UNKNOWN = "unknown";


    public ZIAPCommonField(string userId, string gameId, int nativeVersion, string buildEnv, int buildNo, string googlePublicKey)
    {
        this.userId = userId;
        this.gameId = gameId;
        this.googlePublicKey = googlePublicKey;
        this.version = nativeVersion;
        this.buildEnv = buildEnv;
        this.buildNo = buildNo;
#if UNITY_IOS
        this.store = STORE_IOS;
#elif UNITY_ANDROID
        this.store = STORE_ANDROID;
#elif UNITY_EDITOR
        this.store = STORE_ANDROID;
#endif
    }

    public string store { get; private set; } // google | apple | facebook
    public string userId { get; set; } // 钥匙ID
    public string gameId { get; private set; } // 游戏标志
    public string googlePublicKey { get; private set; } // android: Unity:AndroidManifest.xml
    public int version { get; private set; } // 本地版本号
    public string buildEnv { get; private set; } // 测试，线上
    public int buildNo { get; private set; } // 编译号
}
