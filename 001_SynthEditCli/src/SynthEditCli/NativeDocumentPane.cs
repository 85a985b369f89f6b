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
        public virtual IKeyboardInputSink Sink
        {
            get
            {
              return (IKeyboardInputSink)this;
            }
        }

        public virtual void Unregister()
        {
        }

        [return:MarshalAs(UnmanagedType.U1)]
        public virtual bool OnNoMoreTabStops(TraversalRequest request)
        {
            bool result = ((IKeyboardInputSink)this).KeyboardInputSite.OnNoMoreTabStops(request);

            GC.KeepAlive(this);
            return result;
        }

        public IntPtr GetFrame()
        {
            IntPtr result = NativeMethods.GetWindow(Handle, NativeMethods.GW_CHILD);

            GC.KeepAlive(this);
            return result;
        }

        public void closeWindows()
        {
            IntPtr frame = NativeMethods.GetWindow(Handle, NativeMethods.GW_CHILD);

            if (frame != IntPtr.Zero)
                do
                {
                    IntPtr toClose = frame;

                    frame = NativeMethods.GetWindow(frame, NativeMethods.GW_HWNDNEXT);
                    NativeMethods.SendMessageW(toClose, NativeMethods.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
                while (frame != IntPtr.Zero);


            GC.KeepAlive(this);
        }

        override protected void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
        {
            NativeMethods.DestroyWindow(hwnd.Handle);

            GC.KeepAlive(this);
        }


        [return: MarshalAs(UnmanagedType.U1)]
        virtual protected bool TranslateChar(ref System.Windows.Interop.MSG msg, ModifierKeys modifiers)
        {
            return false;
        }

        bool IKeyboardInputSink.TranslateChar(ref System.Windows.Interop.MSG msg, System.Windows.Input.ModifierKeys modifiers)
        {
            return TranslateChar(ref msg, modifiers);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        virtual protected bool TabInto(TraversalRequest request)
        {
            return false;
        }

        bool IKeyboardInputSink.TabInto(TraversalRequest request)
        {
            return TabInto(request);
        }

    }

    internal static class NativeMethods
    {
        internal const uint GW_HWNDNEXT = 2;
        internal const uint GW_CHILD = 5;
        internal const uint WM_CLOSE = 0x0010;

        [DllImport("user32.dll")]
        internal static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessageW(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DestroyWindow(IntPtr hWnd);
    }
}
