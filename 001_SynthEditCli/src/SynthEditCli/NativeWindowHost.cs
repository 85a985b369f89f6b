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

            if (Double.IsInfinity(availableSize.Width))
                w = 40000;
            else
                w = (int)availableSize.Width;
            result.Width = (double)w;

            if (Double.IsInfinity(availableSize.Height))
                h = 40000;
            else
                h = (int)availableSize.Height;
            result.Height = (double)h;

            GC.KeepAlive(this);
            return result;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        unsafe private DrawingFrame* gmpiFrame = null;
    };
}
