/*
 * Turns a local or mapped-drive path into a UNC network path. Both public methods first ask the
 * Windows networking API for the remote name of a mapped drive letter and, failing that, fall back
 * to WMI's Win32_Share list of local disk shares. GetUNCPath2 picks the longest matching share
 * path and uses the DNS host name and share name; GetUNCPath needs an exact share path and uses
 * the machine name and share name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace AlsaNex.Setup.Shared.Helper
{
	public class AppHelper
	{
		/// <summary>
		/// Returns 0 when localName, such as "Z:", is a mapped network drive and fills remoteName
		/// with its remote name; length passes the buffer capacity in.
		/// </summary>
		[DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int WNetGetConnection(
			[MarshalAs(UnmanagedType.LPTStr)] string localName,
			[MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
			ref int length);
		public static string GetUNCPath2(string originalPath)
		{
			string result = originalPath;
			StringBuilder remoteName = new StringBuilder(4096);
			int length = remoteName.Capacity;
			// must be a drive mapped to a letter
			if ((originalPath.Length > 2) && (originalPath[1] == ':'))
			{
				char c = originalPath[0];
				if ((c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z'))
				{
					if (WNetGetConnection(originalPath.Substring(0, 2), remoteName, ref length) == 0)
					{
						string pathroot = Path.GetPathRoot(originalPath);
						// Example: Z:\Data\Cfg with Z: mapped to \\srv\share gives root Z:\,
						// suffix Data\Cfg and result \\srv\share\Data\Cfg.
						string pathSuffix = Path.GetFullPath(originalPath).Substring(pathroot.Length);
						result = Path.Combine(remoteName.ToString().TrimEnd(), pathSuffix);
					}
				}
				// An unchanged result means the drive was not mapped, including a local drive, so
				// local shares are tried instead.
				if (result == originalPath)
				{
					result = GetNetworkPath(originalPath);
				}
			}
			return result;
		}
		private static string GetNetworkPath(string path)
		{
			string result = path;
			using ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from win32_share");

			Dictionary<string, string> sharedData = new Dictionary<string, string>();
			try
			{
				using ManagementObjectCollection shares = searcher.Get();
				foreach (ManagementObject o in shares)
				{
					if (o["Type"].ToString() == "0")
					{
						string shareName = (o["Name"] ?? "").ToString();
						string sharePath = (o["Path"] ?? "").ToString();
						// A share matches its own folder and the folders below it, in any letter
						// case; a second share with the same path makes Add throw, which the catch
						// below swallows, ending the scan with the shares collected so far.
						if (!string.IsNullOrWhiteSpace(sharePath) && (path + "\\").StartsWith(sharePath.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase))
						{
							sharedData.Add(sharePath, shareName);
						}
					}
				}
			}
			catch (Exception)
			{
				//Ignore
			}
			if (sharedData.Any())
			{
				int maxLength = 0;
				string key = "";
				string value = "";
				// Example: shares C:\Data named Data and C:\Data\Cfg named Cfg with path
				// C:\Data\Cfg\x keep the longer key and yield \\host\Cfg\x.
				foreach (var item in sharedData.Keys)
				{
					if (item.Length > maxLength)
					{
						maxLength = item.Length;
						value = sharedData[item];
						key = item;
					}
				}
				result = $"\\\\{Dns.GetHostEntry("").HostName}\\{value + path.Substring(key.TrimEnd('\\').Length)}";

			}

			return result;
		}
		public static string GetUNCPath(string originalPath)
		{
			string result = originalPath;
			StringBuilder remoteName = new StringBuilder(4096);
			int length = remoteName.Capacity;
			// must be a drive mapped to a letter
			if ((originalPath.Length > 2) && (originalPath[1] == ':'))
			{
				char c = originalPath[0];
				if ((c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z'))
				{
					if (WNetGetConnection(originalPath.Substring(0, 2), remoteName, ref length) == 0)
					{
						string pathroot = Path.GetPathRoot(originalPath);
						string pathSuffix = Path.GetFullPath(originalPath).Substring(pathroot.Length);
						result = Path.Combine(remoteName.ToString().TrimEnd(), pathSuffix);
					}
				}
				if (result == originalPath)
				{
					result = GetNetworkSharedPath(originalPath);
				}
			}
			return result;
		}
		public static string GetNetworkSharedPath(string path)
		{
			string pathroot = Path.GetPathRoot(path);
			string machineName = Environment.MachineName;
			if (!string.IsNullOrWhiteSpace(pathroot) || pathroot.Contains(":"))
			{
				// Only a path equal to a share's local path converts, to the share name: D:\Shared
				// shared as Data becomes \\MACHINE\Data.
				if (IsSharedFolder(path, out string shareName))
				{
					path = Path.Combine($"\\\\{machineName}", shareName);
				}
			}
			return path;
		}
		private static bool IsSharedFolder(string sharePath, out string shareName)
		{
			var result = false;
			shareName = null;
			using var shares = new ManagementObjectSearcher("select * from win32_share");
			using var sharesFound = shares.Get();
			foreach (ManagementObject mo in sharesFound)
			{
				//Type property specifies the type of the resource being shared
				//Type = 0 File sharing, Type = 1 Print sharing
				//Path property specifies the local path for the shared resource.
				if (mo["Type"].ToString() == "0" && string.Equals(mo["Path"].ToString(), sharePath, StringComparison.OrdinalIgnoreCase))
				{
					shareName = mo["Name"].ToString();
					result = true;
					break;
				}
			}
			return result;
		}
	}
}
