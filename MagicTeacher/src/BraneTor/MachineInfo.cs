/*
 * Reads facts about this machine and starts other programs. Names come from Environment, MAC and
 * IPv4 addresses from the network interfaces and DNS, and hardware text from the private Wmi
 * query, where each hardware getter passes one fixed WMI class and property. Nothing is cached, so
 * every call queries again. GetOSystem works out a Windows name once, in its constructor, from the
 * major and minor version numbers. StartExeHelper builds the path of the program to start, and
 * both of its entry points go through one Start that turns any exception into a logged false.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BraneTor
{
    /// <summary>
    /// Facts about this machine: network addresses from the network interfaces, hardware from WMI ("" where WMI has no answer).
    /// </summary>
    public static class MachineInfo
    {
        /// <summary>
        /// Returns the first non-null value of the property across all instances of the WMI class,
        /// as trimmed text. Instances whose value is null are skipped, so with two disks the second
        /// disk's serial is used when the first has none. Any exception from the query or the
        /// enumeration is logged as a warning and ends in "", the same result as a class with no
        /// instances.
        /// </summary>
        private static string Wmi(string sClass, string sProperty)
        {
            try
            {
                // The searcher is disposed when the using block ends, also when a value is
                // returned from inside the loop.
                using (ManagementObjectSearcher oSearcher = new ManagementObjectSearcher("SELECT " + sProperty + " FROM " + sClass))
                {
                    foreach (ManagementObject oItem in oSearcher.Get())
                    {
                        object oValue = oItem[sProperty];
                        if (oValue != null)
                            return oValue.ToString().Trim();
                    }
                }
            }
            catch (Exception oE)
            {
                LogHelper.LogWarning("WMI " + sClass + "." + sProperty + ": " + oE.Message);
            }
            return "";
        }

        /// <summary>
        /// The MAC address of the first working network card, as 12 hex digits; the device id of this machine.
        /// </summary>
        public static string GetLocalMac()
        {
            // Cards are kept only when they are not loopback and have a 6-byte physical address,
            // which drops adapters without a MAC. OrderByDescending on a bool puts cards that are
            // Up (true) first, and the sort is stable, so the system's interface order holds
            // within each group; a card that is down is chosen only when no eligible card is up.
            NetworkInterface oCard = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6)
                .OrderByDescending(n => n.OperationalStatus == OperationalStatus.Up)
                .FirstOrDefault();
            // PhysicalAddress.ToString gives the bytes as uppercase hex with no separators; ""
            // when no card qualifies.
            return oCard == null ? "" : oCard.GetPhysicalAddress().ToString();
        }

        /// <summary>
        /// Both of these return exactly what GetLocalMac returns.
        /// </summary>
        public static string GetMacAddress() { return GetLocalMac(); }
        public static string GetNetCardMACAddress() { return GetLocalMac(); }
        public static string GetComputerName() { return Environment.MachineName; }
        public static string GetUserName() { return Environment.UserName; }
        /// <summary>
        /// Each hardware getter from here on returns "" when WMI fails or has no value; GetCPUID
        /// and GetCPUSerialNumber read the same ProcessorId property, so they always agree.
        /// </summary>
        public static string GetSystemType() { return Wmi("Win32_ComputerSystem", "SystemType"); }
        /// <summary>
        /// TotalPhysicalMemory is a byte count, so this is decimal text of bytes, not a formatted
        /// size.
        /// </summary>
        public static string GetPhysicalMemory() { return Wmi("Win32_ComputerSystem", "TotalPhysicalMemory"); }
        public static string GetBIOSSerialNumber() { return Wmi("Win32_BIOS", "SerialNumber"); }
        public static string GetBoardID() { return Wmi("Win32_BaseBoard", "SerialNumber"); }
        public static string GetBoardManufacturer() { return Wmi("Win32_BaseBoard", "Manufacturer"); }
        public static string GetBoardType() { return Wmi("Win32_BaseBoard", "Product"); }
        public static string GetCPUID() { return Wmi("Win32_Processor", "ProcessorId"); }
        public static string GetCPUManufacturer() { return Wmi("Win32_Processor", "Manufacturer"); }
        public static string GetCPUName() { return Wmi("Win32_Processor", "Name"); }
        public static string GetCPUSerialNumber() { return Wmi("Win32_Processor", "ProcessorId"); }
        public static string GetCPUVersion() { return Wmi("Win32_Processor", "Version"); }
        public static string GetDiskSerialNumber() { return Wmi("Win32_DiskDrive", "SerialNumber"); }
        public static string GetHardDiskSerialNumber() { return Wmi("Win32_PhysicalMedia", "SerialNumber"); }
        public static string GetSoundPNPID() { return Wmi("Win32_SoundDevice", "PNPDeviceID"); }
        public static string GetVideoPNPID() { return Wmi("Win32_VideoController", "PNPDeviceID"); }

        public static string GetIPAddress()
        {
            // The first IPv4 address the resolver lists for this host's own name; IPv6 addresses
            // are skipped, and "" comes back when there is no IPv4 address.
            IPAddress oAddress = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return oAddress == null ? "" : oAddress.ToString();
        }

        /// <summary>
        /// Returns the same string as GetIPAddress, typed as object.
        /// </summary>
        public static object GetLocalIpAddress() { return GetIPAddress(); }

        /// <summary>
        /// The address the network cards are reached at from outside this machine (the first that is not loopback).
        /// </summary>
        public static object GetExtenalIpAddress()
        {
            // Walks the unicast addresses of every interface in system order, including interfaces
            // that are down, and returns the first IPv4 address that is not loopback as an
            // IPAddress, or null when there is none; unlike GetIPAddress it uses no DNS and never
            // returns "".
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
        }
    }

    /// <summary>
    /// The name of the running Windows version.
    /// </summary>
    public class GetOSystem
    {
        public string OSystemName { get; private set; }

        public GetOSystem()
        {
            Version oVersion = Environment.OSVersion.Version;
            // The key joins major and minor, e.g. Windows 7 reports 6.1, which gives "6.1" and so
            // "Windows7".
            string sKey = oVersion.Major + "." + oVersion.Minor;
            switch (sKey)
            {
                case "5.0": OSystemName = "Windows2000"; break;
                case "5.1": OSystemName = "WindowsXP"; break;
                case "5.2": OSystemName = "Windows2003"; break;
                case "6.0": OSystemName = "WindowsVista"; break;
                case "6.1": OSystemName = "Windows7"; break;
                case "6.2": OSystemName = "Windows8"; break;
                case "6.3": OSystemName = "Windows8.1"; break;
                // Any unlisted version with major 10 or above is named Windows10; older unknown
                // versions fall back to the framework's full version string.
                default: OSystemName = oVersion.Major >= 10 ? "Windows10" : Environment.OSVersion.VersionString; break;
            }
        }
    }

    /// <summary>
    /// Starts another program beside this one (a new copy of it after log out, or a downloaded installer).
    /// </summary>
    public static class StartExeHelper
    {
        public static bool StartNextExe(string sArgument)
        {
            // Starts a fresh copy of the running executable by its full path, with sArgument as
            // its command line; App.UserQuit passes "UserQuit".
            return Start(Process.GetCurrentProcess().MainModule.FileName, sArgument);
        }

        public static bool StartNextWithEXName(string sExeFileName)
        {
            // The file is looked up in the run folder from EnvironmentPath.getRunPath and started
            // with no arguments.
            return Start(System.IO.Path.Combine(EnvironmentPath.getRunPath, sExeFileName), "");
        }

        private static bool Start(string sFile, string sArgument)
        {
            try
            {
                // Process.Start returns null when no new process was started, and that counts as
                // false here.
                return Process.Start(sFile, sArgument) != null;
            }
            catch (Exception oE)
            {
                // Failures such as a missing file are logged as errors and reported as false, so
                // callers never see the exception.
                LogHelper.LogError("Start " + sFile + ": " + oE.Message);
                return false;
            }
        }
    }
}
