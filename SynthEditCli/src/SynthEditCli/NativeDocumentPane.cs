/*
 * Hosts native view frame windows inside WPF. BuildWindowCore makes a plain static child window,
 * and AddView reparents each frame into it, sizes it and records its handle. The recorded list is
 * pruned through IsWindow each time it is read, so hiding and showing all views touch only frames
 * that still exist. Closing windows, reading the front frame and hit-testing walk the host's live
 * child windows in Z order instead of the list. The keyboard sink members pass tab traversal back
 * to the WPF site and take no characters or tab focus themselves, and NativeMethods declares the
 * user32 calls and constants used.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SynthEditCli
{
    public partial class NativeDocumentPane : HwndHost, IKeyboardInputSink, IKeyboardInputSite
    {
        unsafe public NativeDocumentPane()
            : base()
        {
        }

        // The frame windows of the views, as the engine handed them over
        private readonly System.Collections.Generic.List<MdiWindowsInfo> frames_ = new System.Collections.Generic.List<MdiWindowsInfo>();

        /// <summary>
        /// Creates a zero-sized visible "static" child of the WPF parent; WS_CLIPCHILDREN keeps it
        /// from painting over the adopted frames. Its handle becomes Handle, the parent that
        /// AddView, GetFrame and the child walks below depend on.
        /// </summary>
        override protected HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            IntPtr hwnd = NativeMethods.CreateWindowExW(0, "static", "", NativeMethods.WS_CHILD | NativeMethods.WS_VISIBLE | NativeMethods.WS_CLIPCHILDREN, 0, 0, 0, 0, hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

            // GC.KeepAlive(this) recurs through these classes so the object stays reachable until
            // the native calls before it have returned.
            GC.KeepAlive(this);
            return new HandleRef(this, hwnd);
        }

        // Shows a view's frame window in this pane, at that place
        public void AddView(IntPtr fw, Int32 t, Int32 l, Int32 b, Int32 r)
        {
            // The frame must be a child of Handle before it is placed, since SetWindowPos then
            // takes coordinates in this window's client area; with t=10, l=20, b=110, r=220 the
            // frame is 200 wide and 100 high at (20, 10).
            NativeMethods.SetParent(fw, Handle);
            NativeMethods.SetWindowPos(fw, IntPtr.Zero, l, t, r - l, b - t, NativeMethods.SWP_SHOWWINDOW);
            // Only the handle is kept, and entries leave the list only when Frames prunes them.
            frames_.Add(new MdiWindowsInfo(fw, null));

            GC.KeepAlive(this);
        }

        // The frames still open
        private System.Collections.Generic.List<MdiWindowsInfo> Frames()
        {
            // Drops handles that no longer name a window, such as frames closed through WM_CLOSE
            // or destroyed along with the host.
            frames_.RemoveAll(info => !NativeMethods.IsWindow(info.frameHwnd));
            return frames_;
        }

        public void UnloadAllViews()
        {
            // Hides rather than destroys, so ReloadAllViews can show the same windows again.
            foreach (MdiWindowsInfo info in Frames())
                NativeMethods.ShowWindow(info.frameHwnd, NativeMethods.SW_HIDE);

            GC.KeepAlive(this);
        }

        public void ReloadAllViews()
        {
            foreach (MdiWindowsInfo info in Frames())
                NativeMethods.ShowWindow(info.frameHwnd, NativeMethods.SW_SHOW);

            GC.KeepAlive(this);
        }

        // Brings the frame showing that object to the front; false when none shows it
        unsafe public bool ViewToFront(int objectHandle, int view_flag)
        {
            // Asks the native application for the frame of this object and view flag; a zero
            // handle counts as no frame, and nothing is raised.
            IntPtr frame = OtherModule.CSynthEditApp_ViewFrame(OtherModule.AfxGetApp(), objectHandle, view_flag);
            if (frame != IntPtr.Zero)
                NativeMethods.BringWindowToTop(frame);

            GC.KeepAlive(this);
            return frame != IntPtr.Zero;
        }

        // Closes every frame but the front one; returns how many it closed
        public int closeExcessWindows()
        {
            int closed = 0;
            // Starts at the sibling after the topmost child, so the front frame stays open while
            // each later sibling in Z order is closed.
            IntPtr frame = NativeMethods.GetWindow(GetFrame(), NativeMethods.GW_HWNDNEXT);

            while (frame != IntPtr.Zero)
            {
                IntPtr toClose = frame;

                // The next sibling is read before WM_CLOSE, because the closed window may already
                // be destroyed and could not be walked from.
                frame = NativeMethods.GetWindow(frame, NativeMethods.GW_HWNDNEXT);
                // SendMessageW returns only after the frame has handled WM_CLOSE, so each close
                // finishes before the loop moves on.
                NativeMethods.SendMessageW(toClose, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                closed++;
            }

            GC.KeepAlive(this);
            return closed;
        }

        // The view (a child of a frame) under the mouse, and the mouse position in its client area
        public IntPtr GetViewUnderMouse(ref Point p)
        {
            NativeMethods.POINT pt;
            NativeMethods.GetCursorPos(out pt);
            IntPtr view = NativeMethods.WindowFromPoint(pt);

            // Climbs from the window under the cursor until its grandparent is this host, which
            // makes it a direct child of an adopted frame; over the frame itself or outside the
            // pane no ancestor qualifies and the climb ends at zero.
            while (view != IntPtr.Zero && NativeMethods.GetParent(NativeMethods.GetParent(view)) != Handle)
                view = NativeMethods.GetParent(view);

            // On zero, p keeps the value passed in.
            if (view != IntPtr.Zero)
            {
                // Converts screen coordinates to the view's client area: screen (500, 300) with
                // the client origin at (400, 250) gives (100, 50).
                NativeMethods.ScreenToClient(view, ref pt);
                p = new Point(pt.X, pt.Y);
            }

            GC.KeepAlive(this);
            return view;
        }
        public virtual IKeyboardInputSink Sink
        {
            get
            {
              return this;
            }
        }

        public virtual void Unregister()
        {
        }

        [return:MarshalAs(UnmanagedType.U1)]
        public virtual bool OnNoMoreTabStops(TraversalRequest request)
        {
            // Tab navigation that leaves this pane is handed to the WPF keyboard input site, and
            // its answer is returned.
            bool result = ((IKeyboardInputSink)this).KeyboardInputSite.OnNoMoreTabStops(request);

            GC.KeepAlive(this);
            return result;
        }

        public IntPtr GetFrame()
        {
            // GW_CHILD gives the child at the top of the Z order, the frame closeExcessWindows
            // leaves open; zero when the pane has no children.
            IntPtr result = NativeMethods.GetWindow(Handle, NativeMethods.GW_CHILD);

            GC.KeepAlive(this);
            return result;
        }

        public void closeWindows()
        {
            IntPtr frame = NativeMethods.GetWindow(Handle, NativeMethods.GW_CHILD);

            // The guard stops the do-while from sending WM_CLOSE to a zero handle when the pane is
            // empty; unlike closeExcessWindows, the front frame is closed too.
            if (frame != IntPtr.Zero)
                do
                {
                    IntPtr toClose = frame;

                    // As in closeExcessWindows, the next sibling is read before the current one is
                    // closed.
                    frame = NativeMethods.GetWindow(frame, NativeMethods.GW_HWNDNEXT);
                    NativeMethods.SendMessageW(toClose, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
                while (frame != IntPtr.Zero);


            GC.KeepAlive(this);
        }

        override protected void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
        {
            // Destroying the host also destroys every frame still parented to it, as Win32 does
            // for child windows, and Frames then prunes their handles.
            NativeMethods.DestroyWindow(hwnd.Handle);

            GC.KeepAlive(this);
        }


        [return: MarshalAs(UnmanagedType.U1)]
        virtual protected bool TranslateChar(ref System.Windows.Interop.MSG msg, ModifierKeys modifiers)
        {
            // Returning false leaves every character message unhandled here.
            return false;
        }

        /// <summary>
        /// The explicit interface members forward to the virtual ones so a subclass can override
        /// the behaviour.
        /// </summary>
        bool IKeyboardInputSink.TranslateChar(ref System.Windows.Interop.MSG msg, System.Windows.Input.ModifierKeys modifiers)
        {
            return TranslateChar(ref msg, modifiers);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        virtual protected bool TabInto(TraversalRequest request)
        {
            // Returning false declines focus when tabbing into the pane.
            return false;
        }

        bool IKeyboardInputSink.TabInto(TraversalRequest request)
        {
            return TabInto(request);
        }

    }

    /// <summary>
    /// Declares the user32 imports; the constants are the Win32 values for the window commands,
    /// styles and messages used above.
    /// </summary>
    internal static class NativeMethods
    {
        internal const uint GW_HWNDNEXT = 2;
        internal const uint GW_CHILD = 5;
        internal const uint WM_CLOSE = 0x0010;
        internal const uint WS_CHILD = 0x40000000;
        internal const uint WS_VISIBLE = 0x10000000;
        internal const uint WS_CLIPCHILDREN = 0x02000000;
        internal const uint SWP_SHOWWINDOW = 0x0040;
        internal const int SW_HIDE = 0;
        internal const int SW_SHOW = 5;

        /// <summary>
        /// Sequential layout matches the native POINT, so it passes by value to WindowFromPoint and
        /// by reference to GetCursorPos and ScreenToClient.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr CreateWindowExW(uint exStyle, string className, string windowName, uint style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        internal static extern IntPtr WindowFromPoint(POINT point);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ScreenToClient(IntPtr hWnd, ref POINT point);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessageW(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DestroyWindow(IntPtr hWnd);
    }
}
