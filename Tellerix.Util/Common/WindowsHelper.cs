/*
 * Forces a window to the foreground through native calls, with one path for Windows through user32
 * and one for X through libX11. The X path opens its own display connection on each call and
 * installs a do-nothing X error handler held in a static delegate field. It then restores the
 * previous handler and closes the display before returning.
 */
using System;
using System.Runtime.InteropServices;

namespace Tellerix.Util.Common
{
    public static class WindowsHelper
    {
        private delegate int XErrorHandler(IntPtr display, IntPtr error);

        /// <summary>
        /// Kept in a static field so the delegate stays alive while X holds its function pointer;
        /// returning 0 makes X errors from calls on stale or foreign windows be ignored instead of
        /// reaching the previous handler.
        /// </summary>
        private static readonly XErrorHandler IgnoreXError = (display, error) => 0;

        /// <summary>
        /// Brings the window to the front and gives it the focus, also when another program's
        /// window is in front: on Windows by joining the input of the foreground window's thread,
        /// under X by asking the window manager (_NET_ACTIVE_WINDOW) and raising and focusing the
        /// window. False for no window, or when it could not be done.
        /// </summary>
        public static bool ForceForegroundWindow(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
                return false;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The foreground thread's input is joined only when that thread differs from this
                // one, and attach records whether joining succeeded so that only a join actually
                // made is undone below.
                uint foregroundThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
                uint thisThread = GetCurrentThreadId();
                bool attach = foregroundThread != thisThread && AttachThreadInput(thisThread, foregroundThread, true);
                BringWindowToTop(hWnd);
                ShowWindow(hWnd, 5);
                // Only SetForegroundWindow decides the return value; the results of
                // BringWindowToTop and ShowWindow are ignored.
                bool done = SetForegroundWindow(hWnd);
                if (attach)
                    AttachThreadInput(thisThread, foregroundThread, false);
                return done;
            }
            // A null name opens the display named by the DISPLAY environment variable; with no
            // display there is no X server to talk to, so the result is false.
            IntPtr display = XOpenDisplay(null);
            if (display == IntPtr.Zero)
                return false;
            // The previous handler is kept so the finally block can put it back for the rest of
            // the process.
            IntPtr previous = XSetErrorHandler(Marshal.GetFunctionPointerForDelegate(IgnoreXError));
            try
            {
                // The top-level window (toolkits hand out a child's handle) is activated and raised.
                IntPtr top = hWnd, root, parent, children;
                bool exists = false;
                // Walks up one parent per step until the parent is the root or none. Each
                // successful query shows the window exists, and the child list X allocates is
                // freed at once because only parent is used. A handle X cannot query ends the loop
                // before exists is set.
                while (XQueryTree(display, top, out root, out parent, out children, out int count) != 0)
                {
                    exists = true;
                    if (children != IntPtr.Zero)
                        XFree(children);
                    if (parent == root || parent == IntPtr.Zero)
                        break;
                    top = parent;
                }
                // When XQueryTree rejects the handle on the first step, nothing is sent.
                if (!exists)
                    return false;
                // XClientMessageEvent as longs: type, serial, send_event, display, window,
                // message_type, format, data (source 2: a pager, which the window manager obeys).
                var message = new IntPtr[24];
                message[0] = (IntPtr)33;
                message[2] = (IntPtr)1;
                message[3] = display;
                message[4] = top;
                message[5] = XInternAtom(display, "_NET_ACTIVE_WINDOW", false);
                message[6] = (IntPtr)32;
                message[7] = (IntPtr)2;
                // The message goes to the root window, where the window manager listens; sent
                // tells only whether Xlib could send the request, not whether activation happened.
                int sent = XSendEvent(display, XDefaultRootWindow(display), false, (IntPtr)0x180000, message);
                XRaiseWindow(display, top);
                // Focus goes to the handle given, which may be a child, while activation and
                // raising used the top-level window found above.
                XSetInputFocus(display, hWnd, 2, IntPtr.Zero);
                // XSync flushes the requests and waits for the server before the display is
                // closed, so any resulting errors reach the ignoring handler while it is still
                // installed.
                XSync(display, false);
                return sent != 0;
            }
            finally
            {
                XSetErrorHandler(previous);
                XCloseDisplay(display);
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach);

        [DllImport("user32.dll")]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int command);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XSetErrorHandler(IntPtr handler);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);

        [DllImport("libX11.so.6")]
        private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr eventMask, IntPtr[] sentEvent);

        [DllImport("libX11.so.6")]
        private static extern int XRaiseWindow(IntPtr display, IntPtr window);

        [DllImport("libX11.so.6")]
        private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);

        [DllImport("libX11.so.6")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

        [DllImport("libX11.so.6")]
        private static extern int XFree(IntPtr data);

        [DllImport("libX11.so.6")]
        private static extern int XSync(IntPtr display, bool discard);
    }
}
