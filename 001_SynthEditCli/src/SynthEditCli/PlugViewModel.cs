using System;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace SynthEditCli
{
	public partial class PlugViewModel : NotifiableManaged, System.ComponentModel.INotifyPropertyChanged
	{
		unsafe virtual public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public override unsafe void OnNotify(Notifier* sender, int lHint, void* pHint)
		{
			switch (lHint) {
			case 8:
				base.OnNotify(sender, 8, pHint);
				this.plug_ = null;
				break;

			case 12:
				string current_selection = this.DefaultValue;
				this.NotifyPropertyChanged("DefaultEnumList");
				this.DefaultValue = current_selection;
				break;

			case 10:
				this.NotifyPropertyChanged("Name");
				break;

			case 57:
				this.NotifyPropertyChanged("DefaultValue");
				break;

			default:
				break;
			}
		}

		unsafe public IPlug* NativePlug()
		{
			return this.plug_;
		}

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

		// from IDisposable
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool A_0)
		{
			try {
				if (A_0) {
					this.ReleasePlug();
				}
			} finally {
				base.Dispose(A_0);
			}
		}

		// Variables
		unsafe private IPlug* plug_;
	}
}
