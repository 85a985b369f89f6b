/*
 * Holds a view's frame window handle, plus an object the document pane leaves null.
 */
using System;
using System.Windows;
using System.Windows.Interop;

public class MdiWindowsInfo
{
    public IntPtr frameHwnd;
    public Object hwndSource;

    public MdiWindowsInfo(IntPtr fhw, object hs)
    {
        frameHwnd = fhw;
        hwndSource = hs;
    }
}
