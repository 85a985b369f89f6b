// Stand-in for SynthEdit's native engine, which is not rebuilt here: the GMPI drawing frame
// that renders the module browser. Nothing is rendered: it opens a plain child window (Windows
// only) so that the NativeWindowHost hosting it can run.
using System;
using SynthEditCli;

namespace GmpiGuiHosting
{
	public struct DrawingFrame
	{
		public IntPtr hwnd_;
	}
}

public static unsafe partial class OtherModule
{
	public static HWND__* DrawingFrame_Open(GmpiGuiHosting.DrawingFrame* frame, HWND__* parent)
	{
		frame->hwnd_ = NativeMethods.CreateWindowExW(0, "static", "", NativeMethods.WS_CHILD | NativeMethods.WS_VISIBLE, 0, 0, 0, 0, (IntPtr)parent, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
		return (HWND__*)frame->hwnd_;
	}

	public static void DrawingFrame_Close(GmpiGuiHosting.DrawingFrame* frame)
	{
		NativeMethods.DestroyWindow(frame->hwnd_);
		delete(frame, (ulong)sizeof(GmpiGuiHosting.DrawingFrame));
	}
}
