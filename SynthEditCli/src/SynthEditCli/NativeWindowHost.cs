/*
 * Hosts a native drawing frame in WPF. BuildWindowCore allocates and opens the frame under the WPF
 * parent and hands its window to HwndHost, and DestroyWindowCore closes it and clears the pointer.
 * Layout asks for all the space offered and accepts whatever it is given.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using GmpiGuiHosting;

namespace SynthEditCli
{
    public partial class NativeWindowHost : HwndHost
    {
        protected override System.Windows.Size MeasureOverride(Size availableSize)
        {
            int h;
            int w;
            Size result = new Size();

            // An unbounded dimension becomes 40000 so the desired size stays finite, as WPF layout
            // requires; a bounded one is truncated, so 300.7 gives 300.
            if (Double.IsInfinity(availableSize.Width))
                w = 40000;
            else
                w = (int)availableSize.Width;
            result.Width = w;

            if (Double.IsInfinity(availableSize.Height))
                h = 40000;
            else
                h = (int)availableSize.Height;
            result.Height = h;

            GC.KeepAlive(this);
            return result;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        /// <summary>
        /// Non-null only between BuildWindowCore and DestroyWindowCore.
        /// </summary>
        unsafe private DrawingFrame* gmpiFrame = null;

        // The stand-in's module browser renders nothing, so it needs nothing of the view model
        public void Init(ApplicationViewModel applicationViewModel)
        {
        }

        // Opens the native module browser in a child window
        unsafe protected override System.Runtime.InteropServices.HandleRef BuildWindowCore(System.Runtime.InteropServices.HandleRef hwndParent)
        {
            gmpiFrame = OtherModule.New<DrawingFrame>();
            HWND__* hwnd = OtherModule.DrawingFrame_Open(gmpiFrame, (HWND__*)hwndParent.Handle);

            GC.KeepAlive(this);
            return new System.Runtime.InteropServices.HandleRef(this, (IntPtr)hwnd);
        }

        unsafe protected override void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
        {
            OtherModule.DrawingFrame_Close(gmpiFrame);
            // Cleared after closing so no later call reaches the closed frame.
            gmpiFrame = null;

            GC.KeepAlive(this);
        }
    };
}
