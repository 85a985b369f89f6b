using System;

// View model of a document object: registered with the native object, it hears its notifications
public partial class DocObViewModel : NotifiableManaged
{
	public unsafe CDocOb* docObject_;

	unsafe public DocObViewModel(CDocOb* docObject)
	{
		this.docObject_ = docObject;
		// notifyHelper_ was created by the NotifiableManaged constructor, which runs first, so it
		// can be registered with the native object here.
		OtherModule.Notifier_AddNotifiable((Notifier*)docObject, (Notifiable*)this.notifyHelper_);
	}

	// The main window of the ApplicationViewModel, reached through the native app's bridge
	unsafe public IMainWindow MainWindow()
	{
		IMainWindow result = OtherModule.SEAppManagedBridge_ViewModel(OtherModule.AfxGetApp()->managedBridge_).MainWindow();
		GC.KeepAlive(this);
		return result;
	}
}
