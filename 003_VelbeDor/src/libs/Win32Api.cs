/*
 * Declares user32 window functions as static P/Invoke externs, each taking a window handle as
 * nint.
 */
using System.Runtime.InteropServices;

namespace VelbeDor.libs
{
    /// <summary>
    /// The user32 calls App.RaiseOtherProcess makes to bring the running instance's window forward.
    /// </summary>
    public static class Win32Api
    {
        /// <summary>
        /// Returns true when the window is minimized.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool IsIconic(nint hWnd);

        /// <summary>
        /// Queues the show request to the window's own thread without waiting for it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(nint hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(nint hWnd, int nCmdShow);

        /// <summary>
        /// Blocks until the target window has processed the message.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern nint SendMessage(nint hWnd, uint msg, nint wParam, nint lParam);

        /// <summary>
        /// Windows may refuse the request, and then it returns false.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(nint hWnd);
    }
}
