/*
 * Exposes static facts about the running program and machine: whether the OS name reported by
 * GetOSystem is one of four older Windows names, the assembly version without its last component,
 * a constant application identifier, and the MAC address and computer name supplied by
 * MachineInfo. Only the OS check keeps state, and it queries GetOSystem at most once after it gets
 * a non-null name.
 */
using System.Reflection;

namespace BraneTor
{
    class ApplicationInfo
    {
        /// <summary>
        /// Cached answer for IsXPLower; it stays false until a non-empty OS name is read and
        /// matches one of the four names.
        /// </summary>
        static bool m_IsXP = false;
        private static string s_OsName;

        public static bool IsXPLower
        {
            get
            {
                // The query runs only while s_OsName is null, so a null OSystemName is retried on
                // every call, while an empty name is cached and leaves the answer false for good.
                if (s_OsName == null)
                {
                    // Windows2000  32位  WindowsSP4（3） 5.0
                    GetOSystem gos = new GetOSystem();
                    s_OsName = gos.OSystemName;
                    if (!string.IsNullOrEmpty(s_OsName))
                    {
                        // The comparison is exact and case-sensitive, so any other name, newer
                        // Windows included, gives false.
                        m_IsXP = (s_OsName.Equals("Windows2000") || s_OsName.Equals("WindowsXP") || s_OsName.Equals("Windows2003") || s_OsName.Equals("Windows2008"));
                    }
                }
                return m_IsXP;
            }
        }
        /// <summary>
        /// 客户端版号
        /// </summary>
        public static string version
        {
            get
            {
                string vers = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                if(vers.Contains("."))
                {
                    int n = vers.LastIndexOf(".");
                    vers = vers.Substring(0, n);
                }
                return vers;
            }
        }
        /// <summary>
        /// Application identifier.
        /// </summary>
        public static string identifier
        {
            get
            {
                return "com.lanvonia.sydator";
            }
        }

        /// <summary>
        /// The device's unique identifier, taken from the local MAC address.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                return BraneTor.MachineInfo.GetLocalMac();
            }
        }
        /// <summary>
        /// The name given to the device by the user.
        /// </summary>
        public static string deviceName
        {
            get
            {
                return BraneTor.MachineInfo.GetComputerName();
            }
        }
    }
}
