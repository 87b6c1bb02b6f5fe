using UnityEngine;

/// <summary>
///     The scene's own settings that point the game at this machine, and the host's choices.
/// </summary>
public class HostSettings
{
    public string protocol = "http";
    // The game server stand-in, host:port (NetworkApi.host).
    public string serverHost = "127.0.0.1:5080";
    // The address SocialManager pings.
    public string pingAddress = "127.0.0.1";
    public Store store = Store.GooglePlay;
    public RuntimePlatform platform = RuntimePlatform.Android;
    public string version = "1.0";
    public string storeUrl = "market://details?id=solitaire";
    // Where PlayerPrefs are kept; null keeps them in memory.
    public string prefsFile;
    public string levelsFile = "Levels.json";
    public PackObject[] surprisePacks;
    // The user the Facebook stand-in signs in.
    public string facebookId = "100001";
    public string facebookFirstName = "Anna";
    public string facebookLastName = "Petrova";
}
