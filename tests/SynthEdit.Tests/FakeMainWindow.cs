using System;
using System.Collections.Generic;
using Xunit;

// The engine keeps one native app: tests that start it run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Stands for the WPF main window: records what the view models ask of it
class FakeMainWindow : IMainWindow
{
	public CugViewModel Shown;
	public CugViewModel Invalidated;
	public bool CanEdit;
	public int ViewsClosed;

	/// <summary>
	/// Keeps only the last module shown; null means the pane was cleared.
	/// </summary>
	public void ShowProperties(CugViewModel datacontext) { Shown = datacontext; }
	public void OnPropertiesInvalidated(CugViewModel datacontext) { Invalidated = datacontext; }
	public void UpdateEditMenus(bool p_CanEdit) { CanEdit = p_CanEdit; }
	/// <summary>
	/// Counts calls rather than keeping a flag.
	/// </summary>
	public void CloseAllViews() { ViewsClosed++; }
	public void AddView(IntPtr fw, int t, int l, int b, int r) { }
	public void UnloadAllViews() { }
	public void ReloadAllViews() { }
	public bool ViewToFront(int objectHandle, int view_flag) { return false; }
	public int closeExcessWindows() { return 0; }
	public IntPtr MainWindowHandle() { return IntPtr.Zero; }
}
