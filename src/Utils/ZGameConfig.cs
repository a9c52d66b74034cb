// Game code missing from the first commit: build and server settings.
using System;

public static class ZGameConfig
{
    private const string SERVER_SETTING = "ZGAME_SERVER";
    private const string DEFAULT_SERVER = "http://127.0.0.1:8080/";

    public static string BuildEnv = "production";

    /// <summary>
    /// The game server (ending with "/"): the ZGAME_SERVER environment variable, else the local one.
    /// </summary>
    public static string MainServer
    {
        get
        {
            var server = Environment.GetEnvironmentVariable(SERVER_SETTING);
            return string.IsNullOrEmpty(server) ? DEFAULT_SERVER : server.TrimEnd('/') + "/";
        }
    }

    /// <summary>
    /// Where the game server serves the downloadable asset bundles.
    /// </summary>
    public static string AssetServer
    {
        get { return MainServer + "assets/"; }
    }

    public static string ShopUpdateUrl = string.Empty;
}
