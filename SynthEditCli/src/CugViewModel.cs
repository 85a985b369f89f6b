/*
 * Wraps one native document object with lists of plug and parameter view models built from it.
 * Plugs are rebuilt eagerly in the constructor and on hint 29. Parameters are cached lazily:
 * RefreshParameters disposes and nulls the cache, and the Parameters getter rebuilds it on next
 * access. The shuffle and index methods adjust VstParameterIndex by reading through Parameters, so
 * the cache exists first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Windows;
using SynthEditCli;

public partial class CugViewModel : DocObViewModel
{
	public List<SynthEditCli.PlugViewModel> Plugs_;

	public List<SynthEditCli.ParameterViewModel> Parameters_;

	unsafe public CugViewModel(CDocOb* docObject) : base(docObject)
	{
		bool constructed = false;
		try {
			this.Plugs_ = new List<SynthEditCli.PlugViewModel>();
			this.RefreshPlugs();
			this.RefreshParameters();
			constructed = true;
		} finally {
			// If building the plug list throws, the base resources are released here, because the
			// caller never gets an object to dispose.
			if (!constructed) {
				base.Dispose(true);
			}
		}
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose(bool disposing)
	{
		try {
			if (disposing) {
				if (this.Parameters_ is not null) {
					foreach (ParameterViewModel p in this.Parameters_) {
						if (p is not null) {
							p.Dispose();
						}
					}
					this.Parameters_.Clear();
				}
				foreach (PlugViewModel p in this.Plugs_) {
					if (p is not null) {
						p.Dispose();
					}
				}
				this.Plugs_.Clear();
				GC.KeepAlive(this);
			}
		} finally {
			base.Dispose(disposing);
		}
	}

	public List<ParameterViewModel> Parameters {
		get {
			if (this.Parameters_ is null) {
				this.RebuildParameterCache();
			}
			return this.Parameters_;
		}
	}

	public List<PlugViewModel> Plugs {
		get {
			return this.Plugs_;
		}
	}

	public override unsafe void OnNotify(Notifier* sender, int lHint, void* pHint)
	{
		switch (lHint) {
		case 8:
			this.MainWindow().ShowProperties(null);
			base.OnNotify(sender, 8, pHint);
			break;

		case 10:
			break;

		case 11:
			this.MainWindow().ShowProperties(this);
			break;

		case 24:
			this.RefreshParameters();
			break;

		case 29:
			this.RefreshPlugs();
			this.MainWindow().OnPropertiesInvalidated(this);
			break;

		default:
			base.OnNotify(sender, lHint, pHint);
			break;
		}
	}

	// A PlugViewModel per plug of the native module
	public unsafe void RefreshPlugs()
	{
		foreach (PlugViewModel p in this.Plugs_) {
			p.Dispose();
		}
		this.Plugs_.Clear();
		foreach (IntPtr plug in OtherModule.CDocOb_Plugs(this.docObject_)) {
			this.Plugs_.Add(new PlugViewModel((IPlug*)plug));
		}
		GC.KeepAlive(this);
	}

	// A ParameterViewModel per parameter of the native module
	public unsafe void RebuildParameterCache()
	{
		// A fresh list replaces the field, so instances from an earlier cache must already have
		// been disposed by RefreshParameters.
		this.Parameters_ = new List<ParameterViewModel>();
		foreach (IntPtr parameter in OtherModule.CDocOb_Parameters(this.docObject_)) {
			this.Parameters_.Add(new ParameterViewModel((PatchParameter_base*)parameter));
		}
		GC.KeepAlive(this);
	}

	public void RefreshParameters()
	{
		if (this.Parameters_ is not null) {
			foreach (ParameterViewModel p in this.Parameters_) {
				if (p is not null) {
					p.Dispose();
				}
			}
			this.Parameters_ = null;
		}
	}

	public void ShuffleParametersDown(int parameterIndex)
	{
		foreach (ParameterViewModel p in this.Parameters) {
			if (p.VstParameterIndex >= parameterIndex) {
				// Example: with indices 2, 3 and 5 and parameterIndex 3, the result is 2, 2 and 4;
				// ShuffleParametersUp would give 2, 4 and 6.
				p.VstParameterIndex -= 1;
			}
		}
		GC.KeepAlive(this);
	}

	public void ShuffleParametersUp(int parameterIndex)
	{
		foreach (ParameterViewModel p in this.Parameters) {
			if (p.VstParameterIndex >= parameterIndex) {
				p.VstParameterIndex += 1;
			}
		}
		GC.KeepAlive(this);
	}

	public void IndexParameters(int parameterIndex)
	{
		// Sort so that the order of the list matches the intended VST parameter index
		static int comparison(ParameterViewModel a, ParameterViewModel b)
		{
			if (a.VstParameterIndex == b.VstParameterIndex)
				return 0;
			return a.VstParameterIndex < b.VstParameterIndex ? -1 : 1;
		}
		this.Parameters.Sort(comparison);
		// After sorting, entries above -1000 are renumbered: public ones get consecutive indices
		// from parameterIndex, private ones get -1, and the rest keep theirs. Example with
		// parameterIndex 0 and indices -1000, 3, 7 (private), 9: they become -1000, 0, -1, 1.
		// List.Sort is unstable, so equal indices may change order.
		foreach (ParameterViewModel p in this.Parameters_) {
			if (p.VstParameterIndex > -1000) {
				// if not a preset parameter
				if (!p.Private) {
					p.VstParameterIndex = parameterIndex++;
				} else {
					p.VstParameterIndex = -1;
				}
			}
		}
		GC.KeepAlive(this);
	}
}
