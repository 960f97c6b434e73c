/*
 * Reports whether the foreground window covers its whole monitor, using user32 calls to get the
 * window and its rectangle. A window counts as full screen only when its width and height equal
 * those of the screen that Screen.FromHandle picks for it; its position is not compared.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TB_Client
{
    class screenDetection
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        static extern IntPtr GetShellWindow();

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowRect(IntPtr hwnd, out RECT rc);

        static IntPtr desktopHandle;
        static IntPtr shellHandle;

        public bool AreApplicationFullScreen()
        {
            desktopHandle = GetDesktopWindow();
            shellHandle = GetShellWindow();

            bool result = false;

            var hWnd = GetForegroundWindow();
            RECT appBounds;
            
            System.Drawing.Rectangle screenBounds;

            if (!hWnd.Equals(IntPtr.Zero))
            {
                // The desktop and shell windows also span the screen, so they are excluded; their
                // handles are read again on every call.
                if (!hWnd.Equals(desktopHandle) && !hWnd.Equals(shellHandle))
                {
                    GetWindowRect(hWnd, out appBounds);
                    screenBounds = Screen.FromHandle(hWnd).Bounds;

                    if ((appBounds.Bottom - appBounds.Top) == screenBounds.Height && (appBounds.Right - appBounds.Left) == screenBounds.Width)
                    {
                      
                        result = true;
                    }
                }
            }

            return result;
        }
    }
}
