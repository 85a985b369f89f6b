using System;

// What the view models ask of the main window
public interface IMainWindow
{
	/// <summary>
	/// The argument order is top, left, bottom, right; the pane places fw at (l, t), sized r - l by
	/// b - t.
	/// </summary>
	void AddView(IntPtr fw, Int32 t, Int32 l, Int32 b, Int32 r);

	void CloseAllViews();

	void UnloadAllViews();

	void ReloadAllViews();

	bool ViewToFront(int objectHandle, int view_flag);

	int closeExcessWindows();

	IntPtr MainWindowHandle();

	void ShowProperties(CugViewModel datacontext);

	void OnPropertiesInvalidated(CugViewModel datacontext);

	// Whether a module is selected (To Front, To Back and Contain apply to it)
	void UpdateEditMenus(bool p_CanEdit);
}
