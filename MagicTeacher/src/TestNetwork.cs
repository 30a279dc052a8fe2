/*
 * Singleton holding ad hoc checks against app services: a counter, a path test, a command-shell
 * query, calls to the MachineInfo getters and a phone-number logon post. The shell query starts
 * cmd with redirected input and types a FOR /F command that writes the third token of each line of
 * a script's output to a temp file. It then sends Exit, waits, reads the file and deletes it. Only
 * GetSumIndex returns anything.
 */
using BraneTor;
using MagicTeacher;
using System;
using System.Diagnostics;
using System.IO;

internal class TestNetwork
{
	private static TestNetwork s_Instance;

	private int m_Index = 1;

	public static TestNetwork Instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = new TestNetwork();
			}
			return s_Instance;
		}
	}

	private TestNetwork()
	{
	}

	/// <summary>
	/// Returns the current value and then increments it, so the first call gives "1" and the next
	/// "2".
	/// </summary>
	public string GetSumIndex()
	{
		return (m_Index++).ToString();
	}

	public void TestPath()
	{
		EnvironmentPath.Test();
	}

	public void Test()
	{
		string text = Path.GetTempFileName();
		string arguments = string.Format("FOR/F \"tokens=3\" %I IN('CSCRIPT %WINDIR%\\SYSTEM64\\SLMGR.VBS /DTI') DO ECHO %I > {0}", text);
		Process process = new Process();
		process.StartInfo.FileName = "CMD.exe";
		process.StartInfo.UseShellExecute = false;
		process.StartInfo.RedirectStandardInput = true;
		process.StartInfo.RedirectStandardOutput = true;
		process.StartInfo.RedirectStandardError = true;
		process.StartInfo.CreateNoWindow = true;
		process.Start();
		process.StandardInput.WriteLine(arguments);
		// The Exit line ends cmd, so WaitForExit can return.
		process.StandardInput.WriteLine("Exit");
		process.StandardInput.AutoFlush = true;
		process.WaitForExit();
		process.Close();
		// Trims trailing whitespace and removes CRLF pairs, so several output lines join into one
		// string.
		string text2 = File.ReadAllText(text).TrimEnd().Replace("\r\n", "");
		File.Delete(text);
	}

	private static void TestID()
	{
		MachineInfo.GetBIOSSerialNumber();
		MachineInfo.GetBoardID();
		MachineInfo.GetBoardManufacturer();
		MachineInfo.GetBoardType();
		MachineInfo.GetComputerName();
		MachineInfo.GetCPUID();
		MachineInfo.GetCPUManufacturer();
		MachineInfo.GetCPUName();
		MachineInfo.GetCPUSerialNumber();
		MachineInfo.GetCPUVersion();
		MachineInfo.GetDiskSerialNumber();
		MachineInfo.GetExtenalIpAddress().ToString();
		MachineInfo.GetHardDiskSerialNumber();
		MachineInfo.GetIPAddress();
		MachineInfo.GetLocalIpAddress().ToString();
		MachineInfo.GetLocalMac();
		MachineInfo.GetMacAddress();
		MachineInfo.GetNetCardMACAddress();
		MachineInfo.GetPhysicalMemory();
		MachineInfo.GetSoundPNPID();
		MachineInfo.GetSystemType();
		MachineInfo.GetUserName();
		MachineInfo.GetVideoPNPID();
	}

	private void DoDownloadEnd(string sMsg)
	{
		LogHelper.Log("Ok");
		string s = ApplicationInfo.deviceUniqueIdentifier + TimeStampCtrl.GetCurSystemTimeStamp();
		string.Concat(ChangeToServerUrl.GetUrlForWeChatLogon(), s);
	}

	private void ButtonLogon()
	{
		UserInfo oUserInfo = new UserInfo(null, null, null, "10000000000", "YOUR_PASSWORD", "", null);
		UserMsgToServer.Instance.PhoneNumLogonPost(oUserInfo);
	}
}
