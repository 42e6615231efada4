using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Panel = System.Windows.Forms.Panel;

namespace VelbeDor
{
    /// <summary>
    /// Starts an external program (the hand view) and shows its main window inside a WinForms
    /// panel, so MainWindow and HandWindow can host it and hand it to each other.
    /// </summary>
    public class AppContainer
    {
        private const int GWL_STYLE = -16;
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        private Panel _host;
        private Process? _process;
        private bool _fitToHost;

        public AppContainer(Panel host)
        {
            _host = host;
        }

        /// <summary>
        /// Starts the program and waits up to 10 s for its main window, then parents it into the
        /// panel. With fitToHost the window follows the panel's size. False when the program is
        /// missing, fails to start or shows no window.
        /// </summary>
        public bool StartAndEmbedProcess(string exe, bool fitToHost)
        {
            if (!File.Exists(exe))
                return false;
            try
            {
                _process = Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = Path.GetDirectoryName(exe) });
                for (int i = 0; i < 100 && !_process.HasExited && _process.MainWindowHandle == IntPtr.Zero; i++)
                {
                    Thread.Sleep(100);
                    _process.Refresh();
                }
                if (_process.HasExited || _process.MainWindowHandle == IntPtr.Zero)
                {
                    CloseProcess();
                    return false;
                }
            }
            catch (Exception)
            {
                CloseProcess();
                return false;
            }
            _fitToHost = fitToHost;
            ResetHost(_host);
            return true;
        }

        /// <summary>
        /// Moves the program's window into another panel (or back); nothing to move when no program runs.
        /// </summary>
        public void ResetHost(Panel host)
        {
            if (_process == null)
                return;
            IntPtr handle = _process.MainWindowHandle;
            _host.Resize -= Host_Resize;
            _host = host;
            if (_fitToHost)
                _host.Resize += Host_Resize;
            SetWindowLong(handle, GWL_STYLE, WS_CHILD | WS_VISIBLE);
            SetParent(handle, _host.Handle);
            Host_Resize(_host, EventArgs.Empty);
        }

        private void Host_Resize(object? sender, EventArgs e)
        {
            if (_process != null && !_process.HasExited)
                MoveWindow(_process.MainWindowHandle, 0, 0, _host.Width, _host.Height, true);
        }

        public void CloseProcess()
        {
            _host.Resize -= Host_Resize;
            try
            {
                if (_process != null && !_process.HasExited)
                    _process.Kill();
            }
            catch (Exception)
            {
            }
            _process?.Dispose();
            _process = null;
        }
    }
}
