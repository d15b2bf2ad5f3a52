/*
 * Declares a P/Invoke binding to the FileCoder_DecryptNoPwd entry point in FileCoder.dll, which
 * takes input and output paths as Unicode strings and uses stdcall.
 */
using System.Runtime.InteropServices;

namespace Update.Helper
{
    public static class FileDecoderHelper
    {
        /// <summary>
        /// The DLL is loaded on the first call, which throws DllNotFoundException if it can't be
        /// found.
        /// </summary>
        [DllImportAttribute("FileCoder.dll", EntryPoint = "FileCoder_DecryptNoPwd", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int FileCoder_DecryptNoPwd(string in_file, string out_file);
    }
}
