/*
 * Owns a native helper through which a managed object is registered with native notifiers. The
 * constructor allocates and constructs the helper, and frees the memory if construction throws.
 * Dispose(true) destructs and frees the helper, and OnNotify on hint 8 unregisters it from the
 * sender.
 */
using System;

public abstract partial class NotifiableManaged : IDisposable
{
	protected unsafe NotifiableHelper* notifyHelper_;

	public unsafe NotifiableManaged()
	{
		NotifiableHelper* memory = (NotifiableHelper*)OtherModule.@new(40UL);
		bool constructed = false;
		NotifiableHelper* helper;
		try {
			if (memory != null) {
				helper = OtherModule.NotifiableHelper_Construct(memory, this);
			} else {
				helper = null;
			}
			constructed = true;
		} finally {
			if (!constructed) {
				OtherModule.delete(memory, 40UL);
			}
		}
		notifyHelper_ = helper;
	}

	public virtual unsafe void OnNotify(Notifier* sender, int lHint, void* pHint)
	{
		if (lHint == 8) {
			// We have been deleted
			OtherModule.Notifier_RemoveNotifiable(sender, (Notifiable*)this.notifyHelper_);
		}
		GC.KeepAlive(this);
	}

	// Virtual: Implements Dispose pattern
	protected virtual void Dispose(bool explicitDisposing)
	{
		if (explicitDisposing) {
			this.ReleaseNotifyHelper();
		}
	}

	// Leaves every notifier and frees the native helper
	public unsafe void ReleaseNotifyHelper()
	{
		if (this.notifyHelper_ != null) {
			OtherModule.NotifiableHelper_Destruct(this.notifyHelper_);
			// The size given to delete matches the allocation, and nulling the pointer makes later
			// calls do nothing.
			OtherModule.delete(this.notifyHelper_, 40UL);
			this.notifyHelper_ = null;
		}
		GC.KeepAlive(this);
	}

	// Call this from Dispose or from IDisposable defining classes
	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
		GC.KeepAlive(this);
	}
}
