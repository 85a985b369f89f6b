/*
 * Mirrors a native container's children as a list of CugViewModel objects. The constructor wraps
 * each existing native child, and OnNotify keeps the list current: hint 1 adds a child from the
 * pointer in pHint, hint 2 looks that pointer up and removes it, and any other hint goes to the
 * base class. A dictionary keyed by native pointer makes the lookup direct.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Windows;

public partial class ContainerViewModel : CugViewModel
{
	public unsafe ContainerViewModel(CContainer* container) : base((CDocOb*)container)
	{
		this.container_ = container;
		this.children_ = new List<DocObViewModel>();
		this.views_ = new List<IntPtr>();
		this.docobLookup_ = new Dictionary<IntPtr, DocObViewModel>();
		foreach (IntPtr child in OtherModule.CContainer_Children(container)) {
			this.AddChild((CDocOb*)child);
		}
	}

	private unsafe void AddChild(CDocOb* docObject)
	{
		CugViewModel child = new CugViewModel(docObject);
		this.children_.Add(child);
		// Dictionary.Add throws if this native pointer is already present, so each child may be
		// added once.
		this.docobLookup_.Add((IntPtr)docObject, child);
	}

	public override unsafe void OnNotify(Notifier* sender, int lHint, void* pHint)
	{
		switch (lHint) {
		case 1: // child added
			this.AddChild((CDocOb*)pHint);
			break;

		case 2: // child removed
			if (this.docobLookup_.TryGetValue((IntPtr)pHint, out DocObViewModel child)) {
				this.DeleteChild(child);
			}
			break;

		default:
			base.OnNotify(sender, lHint, pHint);
			break;
		}
	}

	public unsafe void DeleteChild(DocObViewModel child)
	{
		this.children_.Remove(child);
		if (this.docobLookup_.TryGetValue((IntPtr)child.docObject_, out _)) {
			this.docobLookup_.Remove((IntPtr)child.docObject_);
		}
		if (child is not null) {
			child.Dispose();
		}
		GC.KeepAlive(this);
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose(bool disposing)
	{
		try {
			if (disposing) {
				// Children are disposed before base.Dispose, which runs in finally even if one of
				// them throws.
				foreach (DocObViewModel c in this.children_) {
					if (c is not null) { c.Dispose(); }
				}
				GC.KeepAlive(this);
			}
		} finally {
			base.Dispose(disposing);
		}
	}

	public readonly List<DocObViewModel> children_;

	private unsafe CContainer* container_;

	private readonly List<IntPtr> views_;

	private readonly Dictionary<IntPtr, DocObViewModel> docobLookup_;
}
