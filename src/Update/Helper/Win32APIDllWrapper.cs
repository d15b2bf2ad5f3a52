/*
 * Declares kernel32 entry points for setting the DLL search directory and reading a process's full
 * executable path.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Update.Helper
{
    /// <summary>
    /// Helping processing Win32API
    /// </summary>
    public class Win32APIDllWrapper
    {
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern bool SetDllDirectory(string lpPathName);

		/// <summary>
		/// The size argument passes in the buffer capacity and comes back with the path length;
		/// zero means failure.
		/// </summary>
		[DllImport("Kernel32.dll")]
		public static extern uint QueryFullProcessImageName(
		   [In] IntPtr hProcess,
		   [In] uint flags,
		   [Out] StringBuilder text,
		   out uint size
	   );
	}
}
