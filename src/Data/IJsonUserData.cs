// Game code missing from the first commit: user-data parts that save themselves as JSON.
public interface IJsonUserData
{
    JSONObject ToJson();
    void FromJson(JSONObject json);
}

public enum CredentialType
{
    Device,
    Facebook,
}
