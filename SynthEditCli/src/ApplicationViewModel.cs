/*
 * Connects a WPF main window to the native application object. The constructor builds a native
 * bridge holding a reference back to this view model, fetches the native app and starts it with
 * that bridge. After that, the many pass-through methods call an OtherModule function with MfcApp
 * and return its result. Other methods turn incoming calls into .NET events for the window to
 * handle. Window requests go to the IMainWindow given at construction, and the open document's
 * root container is held as a ContainerViewModel that AttachContainerModel swaps and
 * OnDeleteDocument drops.
 */
using System;
using System.Runtime.ExceptionServices;

/// <summary>
/// Carries an integer handle and a module id; the handle holds a preset index in
/// UpdatePresetBrowser and is -1 in DragNewModule.
/// </summary>
public class ModuleEventArgs : EventArgs
{
	public ModuleEventArgs(int p_handle, string p_module_id)
	{
		this.handle = p_handle;
		this.moduleId = p_module_id;
	}

	public int handle;
	public string moduleId;
}

/// <summary>
/// Text and integer flags for a message box request; the flags are passed on without interpretation
/// here.
/// </summary>
public class MessageBoxEventArgs : EventArgs
{
	public MessageBoxEventArgs(string text, int flags)
	{
		this.text = text;
		this.flags = flags;
	}

	public string text;
	public int flags;
}

public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

public class ApplicationViewModel : NotifiableManaged, System.ComponentModel.INotifyPropertyChanged
{
	unsafe virtual public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// Native application pointer taken from AfxGetApp in the constructor; each pass-through method
	/// hands it to OtherModule unchecked, so it must stay valid for this object's lifetime.
	/// </summary>
	unsafe public CSynthEditApp* MfcApp;

	/// <summary>
	/// Native bridge constructed with a reference to this object and handed to InitInstance.
	/// </summary>
	private unsafe SEAppManagedBridge* managedBridge_;

	private IMainWindow mainWindow_;

	/// <summary>
	/// Root container of the open document; null before the first AttachContainerModel and after
	/// OnDeleteDocument.
	/// </summary>
	private ContainerViewModel mainContainer_;

	private readonly System.Collections.Generic.List<IntPtr> views_;

	private int currentWindowContainerHandle;

	// Starts the native app, which opens a new document
	unsafe public ApplicationViewModel(IMainWindow mainWindow)
	{
		this.mainWindow_ = mainWindow;
		this.views_ = new System.Collections.Generic.List<IntPtr>();
		// The bridge is built first because InitInstance receives it.
		this.managedBridge_ = OtherModule.SEAppManagedBridge_Construct(OtherModule.New<SEAppManagedBridge>(), this);
		// MfcApp is fetched, not allocated: AfxGetApp returns the existing MFC application object.
		this.MfcApp = OtherModule.AfxGetApp();
		OtherModule.CSynthEditApp_InitInstance(this.MfcApp, this.managedBridge_);
	}

	/// INotifyPropertyChanged
	public void NotifyPropertyChanged(String info)
	{
		// Goes through raise_PropertyChanged so a subclass override sees every notification raised
		// here.
		this.raise_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
	}

	protected virtual void raise_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// Copying the event to a local before the null check means a handler removed between the
		// check and the call cannot make the invocation fail; each raise method below does the
		// same.
		System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
		if (handler is not null) {
			handler(sender, e);
		}
	}

	// send a message to be dispatched
	public event MessageBoxEventHandler DoDeferredMessageBox;

	protected void raise_DoDeferredMessageBox(object sender, MessageBoxEventArgs e)
	{
		MessageBoxEventHandler handler = this.DoDeferredMessageBox;
		if (handler is not null) {
			handler(sender, e);
		}
	}

	/// Receives message and relays it to the window owning us...(down the MVVM tree) - view models are nested
	// Used by all Models to show messages
	public void DeferredMessageBox(string msg, int flags)
	{
		// Same as raise_DoDeferredMessageBox, but public and with this object fixed as the sender.
		MessageBoxEventArgs e = new MessageBoxEventArgs(msg, flags);
		MessageBoxEventHandler handler = this.DoDeferredMessageBox;
		if (handler is not null) {
			handler(this, e);
		}
	}

	public event System.EventHandler DoReplaceModuleEvent;

	protected void raise_DoReplaceModuleEvent(object sender, EventArgs e)
	{
		EventHandler handler = this.DoReplaceModuleEvent;
		if (handler is not null) {
			handler(sender, e);
		}
	}

	public event System.EventHandler DoUpdatePresetBrowserEvent;

	protected void raise_DoUpdatePresetBrowserEvent(object sender, EventArgs e)
	{
		EventHandler handler = this.DoUpdatePresetBrowserEvent;
		if (handler is not null) {
			handler(sender, e);
		}
	}

	public event System.EventHandler DoNotifyViewsEvent;

	protected void raise_DoNotifyViewsEvent(object sender, EventArgs e)
	{
		EventHandler handler = this.DoNotifyViewsEvent;
		if (handler is not null) {
			handler(sender, e);
		}
	}

	public event System.EventHandler DoDragNewModuleEvent;

	protected void raise_DoDragNewModuleEvent(object sender, EventArgs e)
	{
		EventHandler handler = this.DoDragNewModuleEvent;
		if (handler is not null) {
			handler(sender, e);
		}
	}

	unsafe virtual public void AttachContainerModel(CContainer* container)
	{
		if (this.mainContainer_ is not null) {
			// The old container view model is disposed before it is replaced, so the children it
			// built are disposed before the new document's are created.
			this.mainContainer_.Dispose();
		}
		this.mainContainer_ = new ContainerViewModel(container);
	}

	// The engine asks for the replace-module dialog
	public void ShowReplaceModuleDialog(int handle, string moduleId)
	{
		this.raise_DoReplaceModuleEvent(this, new ModuleEventArgs(handle, moduleId));
	}

	// The engine's presets changed: the sender is the list of names, handle the current preset
	public void UpdatePresetBrowser(System.Collections.Generic.List<string> presetNames, int currentPreset)
	{
		// The preset name list travels as the event sender instead of this object, so handlers
		// must cast sender to List<string>; the current preset index rides in
		// ModuleEventArgs.handle with an empty module id.
		this.raise_DoUpdatePresetBrowserEvent(presetNames, new ModuleEventArgs(currentPreset, ""));
	}

	// A module is dragged from the module browser ("" when the drag ends)
	public void DragNewModule(string moduleId)
	{
		// The handle is always -1 here, so handlers must take the module from moduleId.
		this.raise_DoDragNewModuleEvent(this, new ModuleEventArgs(-1, moduleId));
	}

	unsafe virtual public HWND__* MainWindowhandle()
	{
		IntPtr h = this.mainWindow_.MainWindowHandle();
		// KeepAlive keeps this instance reachable until the interface call has returned, so it
		// cannot be collected or finalized mid-call; the same pattern follows each native call
		// below.
		GC.KeepAlive(this);
		// The window's IntPtr is reinterpreted as an HWND pointer without checks; a zero handle
		// becomes a null pointer.
		return (HWND__*)h;
	}

	unsafe public void NotifyAllViewsWpf(void* pSender, int lHint, void* pHint)
	{
		// The native hint pointer is wrapped in an IntPtr and sent with obj null; lHint arrives as
		// action_, and pSender is not forwarded.
		IntPtr hHintHandle = new IntPtr(pHint);
		var args = new DocObEventArgs(lHint, null, hHintHandle);
		this.raise_DoNotifyViewsEvent(this, args);
		GC.KeepAlive(this);
	}

	public void CloseAllViews()
	{
		this.mainWindow_.CloseAllViews();
		GC.KeepAlive(this);
	}

	public void UnloadAllViews()
	{
		this.mainWindow_.UnloadAllViews();
		GC.KeepAlive(this);
	}

	public void ReloadAllViews()
	{
		this.mainWindow_.ReloadAllViews();
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Raises the same event as NotifyAllViewsWpf but with any EventArgs, so handlers may get
	/// DocObEventArgs or another type and must check it.
	/// </summary>
	public void NotifyViews(EventArgs e)
	{
		EventHandler handler = this.DoNotifyViewsEvent;
		if (handler is not null) {
			handler(this, e);
		}
	}

	public void OnDeleteDocument()
	{
		// Title listeners are told first; the container is then disposed and cleared, so a later
		// AttachContainerModel has nothing to dispose.
		this.NotifyPropertyChanged("Title");
		if (this.mainContainer_ is not null) {
			this.mainContainer_.Dispose();
			this.mainContainer_ = null;
		}
	}

	unsafe public void EditPreferences()
	{
		// The second argument is always 0 from here.
		OtherModule.CSynthEditApp_Edit_Preferences(this.MfcApp, 0);
		GC.KeepAlive(this);
	}

	unsafe public void DisplayPrivacyPolicy()
	{
		OtherModule.CSynthEditApp_DisplayPrivacyPolicy(this.MfcApp);
		GC.KeepAlive(this);
	}

	unsafe public void SetQuiet()
	{
		OtherModule.CSynthEditApp_SetQuiet(this.MfcApp);
		GC.KeepAlive(this);
	}

	unsafe public void RescanModules()
	{
		OtherModule.CSynthEditApp_RescanModules(this.MfcApp);
		GC.KeepAlive(this);
	}

	unsafe public void setTemporaryRegistration(string name, string file)
	{
		OtherModule.CSynthEditApp_setTemporaryRegistration(this.MfcApp, name, file);
		GC.KeepAlive(this);
	}

	unsafe public bool LoadLastFile()
	{
		bool result = OtherModule.CSynthEditApp_LoadLastFile(this.MfcApp);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public String Save()
	{
		String result = OtherModule.CSynthEditApp_Save(this.MfcApp);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public String SaveAs(string filename)
	{
		String result = OtherModule.CSynthEditApp_SaveAs(this.MfcApp, filename);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public bool ExportAsPlugin(int pluginType, string presetsFolder)
	{
		bool result = OtherModule.CSynthEditApp_ExportAsPlugin(this.MfcApp, pluginType, presetsFolder);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public void SetAutoRender(int sampleRate, int bitDepth, string samplesFolder)
	{
		OtherModule.CSynthEditApp_SetAutoRender(this.MfcApp, sampleRate, bitDepth, samplesFolder);
		GC.KeepAlive(this);
	}

	unsafe public void OnTimer()
	{
		OtherModule.CSynthEditApp_OnTimer(this.MfcApp);
		GC.KeepAlive(this);
	}

	unsafe public void ActivateFrameWindow(IntPtr view)
	{
		OtherModule.CSynthEditApp_ActivateFrameWindow(this.MfcApp, view);
		GC.KeepAlive(this);
	}

	unsafe public void InsertModule(IntPtr frame, string moduleId, System.Windows.Point point, double dpiX, double dpiY)
	{
		// No conversion of point by dpiX and dpiY happens here; all three are passed on unchanged.
		OtherModule.CSynthEditApp_InsertModule(this.MfcApp, frame, moduleId, point, dpiX, dpiY);
		GC.KeepAlive(this);
	}

	unsafe public void ReplaceModule(int handle, string moduleId)
	{
		OtherModule.CSynthEditApp_ReplaceModule(this.MfcApp, handle, moduleId);
		GC.KeepAlive(this);
	}

	unsafe public void EditUndo(IntPtr frame)
	{
		OtherModule.CSynthEditApp_EditUndo(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public void EditRedo(IntPtr frame)
	{
		OtherModule.CSynthEditApp_EditRedo(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public void EditCut(IntPtr frame)
	{
		OtherModule.CSynthEditApp_EditCut(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public void EditCopy(IntPtr frame)
	{
		OtherModule.CSynthEditApp_EditCopy(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public void EditPaste(IntPtr frame)
	{
		OtherModule.CSynthEditApp_EditPaste(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public void EditDelete(IntPtr frame)
	{
		OtherModule.CSynthEditApp_EditDelete(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public void EditSelectAll(IntPtr frame)
	{
		OtherModule.CSynthEditApp_EditSelectAll(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public void EditToFront(IntPtr frame)
	{
		OtherModule.CSynthEditApp_EditToFront(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public void EditToBack(IntPtr frame)
	{
		OtherModule.CSynthEditApp_EditToBack(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public void EditContain(IntPtr frame)
	{
		OtherModule.CSynthEditApp_EditContain(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public bool DoFileClose()
	{
		bool result = OtherModule.CSynthEditApp_DoFileClose(this.MfcApp);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public void OnExit()
	{
		OtherModule.CSynthEditApp_OnExit(this.MfcApp);
		GC.KeepAlive(this);
	}

	unsafe public void SetSnapEnabled(bool enabled)
	{
		OtherModule.CSynthEditApp_SetSnapEnabled(this.MfcApp, enabled);
		GC.KeepAlive(this);
	}

	unsafe public folderInfo getFolderInfo(string extension)
	{
		folderInfo result = OtherModule.CSynthEditApp_getFolderInfo(this.MfcApp, extension);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public string getDefaultPath(string extension)
	{
		string result = OtherModule.CSynthEditApp_getDefaultPath(this.MfcApp, extension);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public void setFolderInfoCurrent(string extension, string folder)
	{
		OtherModule.CSynthEditApp_setFolderInfoCurrent(this.MfcApp, extension, folder);
		GC.KeepAlive(this);
	}

	unsafe public void ImportPrefab(IntPtr frame)
	{
		OtherModule.CSynthEditApp_ImportPrefab(this.MfcApp, frame);
		GC.KeepAlive(this);
	}

	unsafe public void setPreset(int index)
	{
		OtherModule.CSynthEditApp_setPreset(this.MfcApp, index);
		GC.KeepAlive(this);
	}

	unsafe public void setPresetName(int index, string name)
	{
		OtherModule.CSynthEditApp_setPresetName(this.MfcApp, index, name);
		GC.KeepAlive(this);
	}

	unsafe public void AnalyseCancellation()
	{
		OtherModule.CSynthEditApp_AnalyseCancellation(this.MfcApp);
		GC.KeepAlive(this);
	}

	unsafe public void setModuleBrowserFilter(string filter)
	{
		OtherModule.CSynthEditApp_setModuleBrowserFilter(this.MfcApp, filter);
		GC.KeepAlive(this);
	}

	unsafe public void OnFileNew()
	{
		OtherModule.CSynthEditApp_OnFileNew(this.MfcApp);
		GC.KeepAlive(this);
	}

	unsafe public bool OpenDocumentFile(string filename)
	{
		bool result = OtherModule.CSynthEditApp_OpenDocumentFile(this.MfcApp, filename);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public String GetOpenComment()
	{
		String result = OtherModule.CSynthEditApp_GetOpenComment(this.MfcApp);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public bool PlayOnStartup()
	{
		bool result = OtherModule.CSynthEditApp_PlayOnStartup(this.MfcApp);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public String GetFileName()
	{
		String result = OtherModule.CSynthEditApp_GetFileName(this.MfcApp);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public bool isStoreApp()
	{
		bool result = OtherModule.CSynthEditApp_isStoreApp(this.MfcApp);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public String RegisteredUser()
	{
		String result = OtherModule.CSynthEditApp_RegisteredUser(this.MfcApp);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public int ModuleCount()
	{
		int result = OtherModule.CSynthEditApp_ModuleCount(this.MfcApp);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public System.Collections.Generic.List<string> ModuleIds()
	{
		System.Collections.Generic.List<string> result = OtherModule.CSynthEditApp_ModuleIds(this.MfcApp);
		GC.KeepAlive(this);
		return result;
	}

	unsafe public void DocumentProperties()
	{
		OtherModule.CSynthEditApp_DocumentProperties(this.MfcApp);
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Nothing is cached: each read calls into native code.
	/// </summary>
	unsafe public bool IsRegisteredVersion {
		get {
			bool result = OtherModule.CSynthEditApp_IsRegisteredVersion(this.MfcApp);
			GC.KeepAlive(this);
			return result;
		}
	}

	/// <summary>
	/// Both accessors go straight to the native app; this class keeps no copy of the flag.
	/// </summary>
	unsafe public bool EngineRunning {
		get {
			bool result = OtherModule.CSynthEditApp_GetEngineRunning(this.MfcApp);
			GC.KeepAlive(this);
			return result;
		}
		set {
			OtherModule.CSynthEditApp_SetEngineRunning(this.MfcApp, value);
			GC.KeepAlive(this);
		}
	}

	public void OnKeyDown(IntPtr view, int key)
	{
	}

	public void OnKeyUp(IntPtr view, int key)
	{
	}

	public bool CanUndo {
		set {
		}
	}

	public bool CanRedo {
		set {
		}
	}

	// Not implemented here
	public String Title {
		set {
		}
	}

	/// <summary>
	/// Returns the window given at construction, which no shown code reassigns.
	/// </summary>
	public IMainWindow MainWindow()
	{
		return this.mainWindow_;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);
	}
}

/// <summary>
/// Event data for view notifications: action_ holds the numeric hint, obj_ an optional object (null
/// from NotifyAllViewsWpf) and hint_ the raw native hint address, which as an IntPtr carries no
/// ownership.
/// </summary>
public class DocObEventArgs : EventArgs
{
	public DocObEventArgs(int action, object obj, IntPtr hint)
	{
		this.action_ = action;
		this.obj_ = obj;
		this.hint_ = hint;
	}

	public int action_;
	public object obj_;
	public IntPtr hint_;
}
