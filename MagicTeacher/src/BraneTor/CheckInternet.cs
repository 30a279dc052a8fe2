/*
 * Tests network reachability by pinging one fixed IPv4 address with a 500 ms timeout, and
 * optionally tells the user through PromptingUser when the ping fails. A private helper reads the
 * WinINet connected-state flags and logs whether the connection is by modem or by LAN.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Net;

namespace BraneTor
{
    public class CheckInternet
    {
        private const int INTERNET_CONNECTION_MODEM = 0x1;
        private const int INTERNET_CONNECTION_LAN = 0x2;

        [DllImport("winInet.dll")]
        private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);

        // 判断网络是否可达
        public static bool NetworkIsConnected(bool bShowPrompt=true)
        {
            bool b = true;
            // Any exception from Ping or IPAddress.Parse counts as unreachable instead of reaching
            // the caller.
            try
            {
                Ping p = new Ping();
                PingReply pr = p.Send(IPAddress.Parse("202.108.22.5"), 500);
                b = (pr.Status == IPStatus.Success);
            }
            catch
            {
                b = false;
            }
            finally
            {
                // This runs in finally, so the prompt appears both for a failed reply and for an
                // exception, but only when bShowPrompt is true.
                if (bShowPrompt && !b)
                    PromptingUser.Instance.ShowImageLine("网络有异常，请检查网络后再试", 3);
            }
            return b;
        }

        // 判断局域网是否可达
        public static bool NetworkIsLocalConnected()
        {
            return false;
        }

        private static bool LocalConnectionStatus()
        {
            int dwCode = 0;
            // A false return from the API means no connection, and the flags are not examined.
            if (!InternetGetConnectedState(ref dwCode, 0))
            {
                Console.WriteLine("LocalConnectionStatus--未连网!");
                return false;
            }

            // The modem bit is tested first, so flags 0x3 are reported as a modem connection;
            // flags with neither bit set give false.
            if ((dwCode & INTERNET_CONNECTION_MODEM) != 0)
            {
                Console.WriteLine("LocalConnectionStatus--采用调制解调器上网。");
                return true;
            }
            else if ((dwCode & INTERNET_CONNECTION_LAN) != 0)
            { 
                Console.WriteLine("LocalConnectionStatus--采用网卡上网。");
                return true;
            }
            return false;
        }
    }
}
