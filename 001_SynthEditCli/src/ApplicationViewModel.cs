using System;
using System.Runtime.ExceptionServices;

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

public class MessageBoxEventArgs : EventArgs
{
	public MessageBoxEventArgs(string t, int f)
	{
		this.text = t;
		this.flags = f;
	}

	public string text;
	public int flags;
}

public class ApplicationViewModel : NotifiableManaged, System.ComponentModel.INotifyPropertyChanged
{
	unsafe virtual public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

	unsafe public CSynthEditApp* MfcApp;

	private unsafe SEAppManagedBridge* managedBridge_;

	private IMainWindow mainWindow_;

	private ContainerViewModel mainContainer_;

	private readonly System.Collections.Generic.List<IntPtr> views_;

	private int currentWindowContainerHandle;

	/// INotifyPropertyChanged
	public void NotifyPropertyChanged(String info)
	{
		this.raise_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
	}

	protected virtual void raise_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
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
		MessageBoxEventArgs e = new MessageBoxEventArgs(msg, flags);
		MessageBoxEventHandler handler = this.DoDeferredMessageBox;
		if (((object)(handler)) is not null) {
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
	}

	unsafe virtual public HWND__* MainWindowhandle()
	{
		IntPtr h = this.mainWindow_.MainWindowHandle();
		void* ptr = h.ToPointer();
		GC.KeepAlive(this);
		return ((HWND__*)ptr);
	}

	unsafe public void NotifyAllViewsWpf(void* pSender, int lHint, void* pHint)
	{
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

	public void NotifyViews(EventArgs e)
	{
		EventHandler handler = this.DoNotifyViewsEvent;
		if (((object)(handler)) is not null) {
			handler(this, e);
		}
	}

	public void OnDeleteDocument()
	{
		this.NotifyPropertyChanged("Title");
		if (this.mainContainer_ is not null) {
			this.mainContainer_.Dispose();
			this.mainContainer_ = null;
		}
	}

	unsafe public void EditPreferences()
	{
		OtherModule.CSynthEditApp_Edit_Preferences(this.MfcApp, 0);
		GC.KeepAlive(this);
	}

	unsafe public void DisplayPrivacyPolicy()
	{
		OtherModule.CSynthEditApp_DisplayPrivacyPolicy(this.MfcApp);
		GC.KeepAlive(this);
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

	public IMainWindow MainWindow()
	{
		return this.mainWindow_;
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose(bool A_0)
	{
		base.Dispose(A_0);
	}
}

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
