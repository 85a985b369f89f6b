using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Windows;

public partial class ContainerViewModel : CugViewModel
{
	public unsafe void DeleteChild(DocObViewModel child)
	{
		this.children_.Remove(child);
		DocObViewModel temp = ((DocObViewModel)null);
		if (this.docobLookup_.TryGetValue(((IntPtr)(void*)child.docObject_), out temp)) {
			this.docobLookup_.Remove(((IntPtr)(void*)child.docObject_));
		}
		if (child is not null) {
			child.Dispose();
		}
		GC.KeepAlive(this);
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose(bool A_0)
	{
		try {
			if (A_0) {
				foreach (DocObViewModel c in this.children_) {
					if (c is not null) { c.Dispose(); }
				}
				GC.KeepAlive(this);
			}
		} finally {
			base.Dispose(A_0);
		}
	}

	public readonly List<DocObViewModel> children_;

	private unsafe CContainer* container_;

	private readonly List<IntPtr> views_;

	private readonly Dictionary<IntPtr, DocObViewModel> docobLookup_;
}
