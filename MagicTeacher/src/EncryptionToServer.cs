/*
 * Returns an empty string whatever JSON object it receives.
 */
using LitJson;

public class EncryptionToServer
{
    public static string GetEncryptionDate(JsonData oJd)
    {
        string sJsonString = "";
        return sJsonString;
    }
}
