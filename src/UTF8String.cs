using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ValdeVo.PDFEngine
{
    /// <summary>
    /// Turns managed strings into the zero-terminated UTF-8 strings that the engine reads.
    /// </summary>
    internal static class UTF8String
    {
        /// <summary>
        /// Gives a byte* to the string as UTF-8 with a terminating zero, null for null. The memory is
        /// not freed: the callback wrappers hand it back to the engine, which reads it after they return.
        /// </summary>
        internal static unsafe byte* Alloc(string str)
        {
            if (str == null)
            {
                return null;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            byte* buf = (byte*)Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, (IntPtr)buf, bytes.Length);
            buf[bytes.Length] = 0;
            return buf;
        }
    }
}
