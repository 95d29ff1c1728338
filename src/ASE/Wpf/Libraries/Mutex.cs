using ASE.Core;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace ASE.Wpf.Libraries
{
    /// <summary>
    /// One named system mutex per app name, shared by every process that uses the same name.
    /// </summary>
    public sealed class Mutex : Disposable
    {
        static System.Threading.Mutex _mutex;
        static Mutex _instance;
        bool _ownsMutex = false;


        public struct FLASHWINFO
        {
            /// <summary>
            /// The size of the structure in bytes.
            /// </summary>
            public uint cbSize;
            /// <summary>
            /// A Handle to the Window to be Flashed. The window can be either opened or minimized.
            /// </summary>
            public IntPtr hwnd;
            /// <summary>
            /// The Flash Status.
            /// </summary>
            public uint dwFlags;
            /// <summary>
            /// The number of times to Flash the window.
            /// </summary>
            public uint uCount;
            /// <summary>
            /// The rate at which the Window is to be flashed, in milliseconds. If Zero, the function uses the default cursor blink rate.
            /// </summary>
            public uint dwTimeout;
        }

        public const uint FLASHW_STOP = 0;
        public const uint FLASHW_CAPTION = 1;
        public const uint FLASHW_TRAY = 2;
        public const uint FLASHW_ALL = 3;
        public const uint FLASHW_TIMER = 4;
        /// <summary>
        /// FLASHW_TIMERNOFG is TIMER (4) plus 8, which keeps flashing until the window comes to the
        /// foreground.
        /// </summary>
        public const uint FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern int FlashWindowEx(ref FLASHWINFO pwfi);

        public string MultipleAppStartedMessage { get; set; }

        public static Mutex Create(string appName)
        {
            if (_instance == null)
            {
                _instance = new Mutex(appName);
            }
            return _instance;
        }

        private Mutex(string appName)
        {
            // The mutex is created without taking ownership; CheckOne acquires it.
            _mutex = new System.Threading.Mutex(false, appName);
            Application.Current.Exit += (s, e) =>
            {
                Dispose();
            };
        }

        public bool CheckOne()
        {
            // A zero timeout makes this a non-blocking test; false means another process already
            // holds the mutex.
            _ownsMutex = _mutex.WaitOne(0, false);
            if (!_ownsMutex)
            {
                Process prevProcessInstance = GetApplicationProcess();

                if (prevProcessInstance != null)
                {
                    // The earlier copy's window is restored, brought to the front and flashed.
                    WakeupWindow(prevProcessInstance.MainWindowHandle);
                }

                if (!string.IsNullOrWhiteSpace(MultipleAppStartedMessage))
                    WpfHelper.Error(MultipleAppStartedMessage);
            }
            else
            {
                return true;
            }
            return false;
        }


        public Process GetApplicationProcess()
        {
            Process currentProcess = Process.GetCurrentProcess();

            foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
            {
                // Matching the full exe path avoids picking an unrelated process that shares the
                // name.
                if ((process.Id != currentProcess.Id) && (string.Compare(process.MainModule.FileName, currentProcess.MainModule.FileName, true) == 0))
                {
                    return process;
                }
            }

            return null;
        }

        public static void WakeupWindow(IntPtr hWnd)
        {
            if (IsIconic(hWnd))
            {
                ShowWindowAsync(hWnd, 9 /*SW_RESTORE*/);
            }
            SetForegroundWindow(hWnd);

            FLASHWINFO fInfo = new FLASHWINFO();
            // FlashWindowEx requires cbSize to be set to the struct size.
            fInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(fInfo));
            fInfo.hwnd = hWnd;
            fInfo.dwFlags = FLASHW_ALL;
            // Flashes the caption and taskbar button 3 times, 500 ms apart.
            fInfo.uCount = 3;
            fInfo.dwTimeout = 500;

            FlashWindowEx(ref fInfo);
        }

        public static void Close()
        {
            if (_instance != null)
            {
                _instance.Dispose();
            }
        }

        // called from Exit()
        protected override void DisposeManaged()
        {
            if (_mutex != null)
            {
                // Only the instance whose CheckOne acquired the mutex releases it; ReleaseMutex
                // throws for any other.
                if (_ownsMutex)
                    _mutex.ReleaseMutex();
                _mutex.Close();
                _mutex = null;
                _instance = null;
            }
        }
    }
}
