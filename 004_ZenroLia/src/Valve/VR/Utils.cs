/*
 * Copies a managed string into unmanaged memory as null-terminated UTF-8, staging bytes in a
 * static buffer that only grows. The caller owns the returned pointer, which Marshal.FreeHGlobal
 * releases; null input yields IntPtr.Zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Valve.VR
{
    public class Utils
    {
        private static byte[] buffer = new byte[1024];

        public static IntPtr ToUtf8(string managedString)
        {
            if (managedString == null)
            {
                return IntPtr.Zero;
            }

            // The extra byte holds the terminating zero: "héllo" encodes to 6 bytes, so 7 are
            // needed.
            int requiredSize = Encoding.UTF8.GetByteCount(managedString) + 1;
            if (buffer.Length < requiredSize)
            {
                buffer = new byte[requiredSize];
            }

            int writtenBytes = Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, buffer, 0);
            buffer[writtenBytes] = 0;
            IntPtr nativeString = Marshal.AllocHGlobal(writtenBytes + 1);
            Marshal.Copy(buffer, 0, nativeString, writtenBytes + 1);
            return nativeString;
        }
    }
}
