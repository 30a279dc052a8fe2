/*
 * Caches the device token in memory and in a token.n file under the user data path. It writes the
 * file only when the value changes and reads the file back when the cache is empty.
 */
using BraneTor;

public class DeviceTokenCtr
{
    static string m_DeviceToken;

    public static void SetToken(string sToken)
    {
        if (m_DeviceToken != sToken)
        {
            m_DeviceToken = sToken;
            SaveToken();
        }
    }

    static void SaveToken()
    {
        string sPath=EnvironmentPath.persistentUserPath + "\\token.n";
        FileHelper.WriteText(sPath, m_DeviceToken);
    }

    public static string GetToken()
    {
        if (string.IsNullOrEmpty(m_DeviceToken))
        {
            string sPath=EnvironmentPath.persistentUserPath + "\\token.n";
            m_DeviceToken = FileHelper.ReadText(sPath);
        }

        return m_DeviceToken;
    }
}
