// Stand-in for SynthEdit's native engine, which is not rebuilt here: native memory, and the
// Notifier/Notifiable plumbing by which native objects tell their managed view models of changes.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// A notifier keeps the notifiables registered with it.
public struct Notifier
{
	public IntPtr notifiables_; // List<IntPtr> of Notifiable*
}

// A notifiable keeps the notifiers it is registered with, to leave them when it goes.
public struct Notifiable
{
	public IntPtr notifiers_; // List<IntPtr> of Notifier*
}

// The notifiable of a managed view model: relays each notification to its owner.
public struct NotifiableHelper
{
	public Notifiable notifiable_;
	public IntPtr owner_; // NotifiableManaged
}

public static unsafe partial class OtherModule
{
	// operator new: zeroed native memory
	public static void* @new(ulong size)
	{
		byte* memory = (byte*)Marshal.AllocHGlobal((IntPtr)(long)size);
		for (ulong i = 0; i < size; i++) {
			memory[i] = 0;
		}
		return memory;
	}

	public static void delete(void* memory, ulong size)
	{
		Marshal.FreeHGlobal((IntPtr)memory);
	}

	public static T* New<T>() where T : unmanaged
	{
		return (T*)@new((ulong)sizeof(T));
	}

	// A native object's hold on managed data (std::vector, std::wstring, gcroot)
	public static T Managed<T>(IntPtr handle)
	{
		return handle == IntPtr.Zero ? default : (T)GCHandle.FromIntPtr(handle).Target;
	}

	public static void SetManaged(ref IntPtr handle, object value)
	{
		if (handle != IntPtr.Zero) {
			GCHandle.FromIntPtr(handle).Free();
		}
		handle = value is null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(value));
	}

	public static void Notifier_Construct(Notifier* notifier)
	{
		SetManaged(ref notifier->notifiables_, new List<IntPtr>());
	}

	// Leaves the notifiables still registered
	public static void Notifier_Destruct(Notifier* notifier)
	{
		foreach (IntPtr client in Managed<List<IntPtr>>(notifier->notifiables_).ToArray()) {
			Notifier_RemoveNotifiable(notifier, (Notifiable*)client);
		}
		SetManaged(ref notifier->notifiables_, null);
	}

	public static void Notifier_AddNotifiable(Notifier* notifier, Notifiable* client)
	{
		Managed<List<IntPtr>>(notifier->notifiables_).Add((IntPtr)client);
		Managed<List<IntPtr>>(client->notifiers_).Add((IntPtr)notifier);
	}

	public static void Notifier_RemoveNotifiable(Notifier* notifier, Notifiable* client)
	{
		Managed<List<IntPtr>>(notifier->notifiables_).Remove((IntPtr)client);
		Managed<List<IntPtr>>(client->notifiers_).Remove((IntPtr)notifier);
	}

	// Calls OnNotify of the owner of each notifiable that is still registered when its turn comes
	public static void Notifier_Notify(Notifier* notifier, int lHint, void* pHint)
	{
		List<IntPtr> clients = Managed<List<IntPtr>>(notifier->notifiables_);
		foreach (IntPtr client in clients.ToArray()) {
			if (clients.Contains(client)) {
				Managed<NotifiableManaged>(((NotifiableHelper*)client)->owner_).OnNotify(notifier, lHint, pHint);
			}
		}
	}

	public static NotifiableHelper* NotifiableHelper_Construct(NotifiableHelper* memory, NotifiableManaged owner)
	{
		SetManaged(ref memory->notifiable_.notifiers_, new List<IntPtr>());
		SetManaged(ref memory->owner_, owner);
		return memory;
	}

	// Leaves every notifier it is registered with
	public static void NotifiableHelper_Destruct(NotifiableHelper* helper)
	{
		foreach (IntPtr notifier in Managed<List<IntPtr>>(helper->notifiable_.notifiers_).ToArray()) {
			Notifier_RemoveNotifiable((Notifier*)notifier, (Notifiable*)helper);
		}
		SetManaged(ref helper->notifiable_.notifiers_, null);
		SetManaged(ref helper->owner_, null);
	}
}
