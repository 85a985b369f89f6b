/*
 * Presents one native plug to WPF binding. The constructor registers the inherited notify helper
 * with the plug, and OnNotify turns plug hints into PropertyChanged events: 10 for Name, 57 for
 * DefaultValue and 12 for DefaultEnumList. The properties read and write the plug directly. Hint 8
 * or Dispose drops the plug pointer.
 */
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
				// Cleared after the base handler unregisters from the sender, so no later call
				// reaches the deleted plug through this object.
				this.plug_ = null;
				break;

			case 12:
				// The default is saved before the list change is announced and written back
				// afterwards, so the plug keeps its value whatever the list handlers do to it.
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

		unsafe public PlugViewModel(IPlug* plug)
		{
			this.plug_ = plug;
			OtherModule.Notifier_AddNotifiable((Notifier*)plug, (Notifiable*)this.notifyHelper_);
		}

		// Lets go of the native plug (the notifier itself is left with the notify helper)
		unsafe public void ReleasePlug()
		{
			this.plug_ = null;
		}

		unsafe public string Name {
			get {
				return OtherModule.IPlug_GetName(this.plug_);
			}
		}

		unsafe public string DefaultValue {
			get {
				return OtherModule.IPlug_GetDefault(this.plug_);
			}
			set {
				OtherModule.IPlug_SetDefault(this.plug_, value);
			}
		}

		// The plug's enum list: items "name" or "name=id", comma separated, ids counting up from the last one given
		unsafe public System.Collections.Generic.List<EnumValue> DefaultEnumList {
			get {
				var result = new System.Collections.Generic.List<EnumValue>();
				string enumList = OtherModule.IPlug_GetEnumList(this.plug_);
				int id = 0;
				// Empty items are dropped, and an item with '=' resets the counter. Example:
				// a,b=5,c gives a=0, b=5, c=6. A non-numeric id makes int.Parse throw.
				foreach (string item in enumList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
					string[] parts = item.Split('=');
					if (parts.Length > 1) {
						id = int.Parse(parts[1]);
					}
					result.Add(new EnumValue { Name = parts[0].Trim(), Id = id++ });
				}
				return result;
			}
		}

		unsafe public bool isVisibleInPropertiesPane {
			get {
				return OtherModule.IPlug_isVisibleInPropertiesPane(this.plug_);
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
		protected override void Dispose(bool disposing)
		{
			try {
				if (disposing) {
					this.ReleasePlug();
				}
			} finally {
				base.Dispose(disposing);
			}
		}

		// Variables
		unsafe private IPlug* plug_;
	}
}
