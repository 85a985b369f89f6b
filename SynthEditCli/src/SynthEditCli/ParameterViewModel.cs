/*
 * Wraps a native patch parameter as a bindable view model. The typed properties read and write
 * named fields through GetField and SetField, which copy raw bytes to and from the native
 * parameter. The constructor registers a native helper built with this object;
 * OnParamUpdateFromHost turns a changed field into PropertyChanged for the matching property,
 * picking value and range names by the parameter's datatype code. ReleaseResources, reached
 * through Dispose, unregisters and deletes the helper and drops the parameter pointer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SynthEditCli
{
    public partial class ParameterViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Not owned here: ReleaseResources clears the pointer but never deletes the parameter.
        /// </summary>
        unsafe PatchParameter_base* parameter_ = null;

        unsafe public ParameterViewModel(PatchParameter_base* parameter)
        {
            parameter_ = parameter;
            // The helper is built with this object and registered with the parameter;
            // ReleaseResources undoes this by unregistering first and deleting second.
            ParameterNotificationHelper = OtherModule.IPluginGuiHelper_Construct(OtherModule.New<IPluginGuiHelper>(), this);
            OtherModule.PatchParameter_base_RegisterGui(parameter_, ParameterNotificationHelper);
        }

        unsafe public int Datatype()
        {
            // An integer code; OnParamUpdateFromHost treats 1 and 12 as text, 3 and 6 as double, 4
            // as bool and 8 as int.
            int result = OtherModule.PatchParameter_base_getDataType(parameter_);

            GC.KeepAlive(this);
            return result;
        }

        // Typed fields are stored as their bytes
        unsafe private T GetField<T>(ParameterFieldType field) where T : unmanaged
        {
            // The native side gets this local's address and its byte size, 8 for double, 4 for int
            // and 1 for bool; the unmanaged constraint gives T a fixed layout, and the default is
            // returned if nothing is written.
            T value = default;
            OtherModule.PatchParameter_base_GetField(parameter_, field, &value, sizeof(T));

            GC.KeepAlive(this);
            return value;
        }

        unsafe private void SetField<T>(ParameterFieldType field, T value) where T : unmanaged
        {
            // value is a by-value copy, so its address on this stack frame serves for the call.
            OtherModule.PatchParameter_base_SetField(parameter_, field, &value, sizeof(T));

            GC.KeepAlive(this);
        }

        public double GetFieldDouble(ParameterFieldType field)
        {
            return GetField<double>(field);
        }

        public void SetFieldDouble(ParameterFieldType field, double value)
        {
            SetField(field, value);
        }

        public int GetFieldInt(ParameterFieldType field)
        {
            return GetField<int>(field);
        }

        public void SetFieldInt(ParameterFieldType field, int value)
        {
            SetField(field, value);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetFieldBool(ParameterFieldType field)
        {
            return GetField<bool>(field);
        }

        public void SetFieldBool(ParameterFieldType field, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            SetField(field, value);
        }

        // Text fields are UTF-16
        unsafe public string GetFieldString(ParameterFieldType field)
        {
            // A first call with a null buffer and size 0 gives the field's length in bytes;
            // halving it gives UTF-16 characters, so 10 bytes make 5 chars, and the second call
            // fills the array.
            char[] text = new char[OtherModule.PatchParameter_base_GetField(parameter_, field, null, 0) / sizeof(char)];
            // fixed pins the array so the collector cannot move it while native code writes into
            // it.
            fixed (char* p = text)
            {
                OtherModule.PatchParameter_base_GetField(parameter_, field, p, text.Length * sizeof(char));
            }

            GC.KeepAlive(this);
            return new string(text);
        }

        unsafe public void SetFieldString(ParameterFieldType field, string value)
        {
            fixed (char* p = value)
            {
                // The size is the string's length in bytes with no terminator, so "Gain" sends 8
                // bytes.
                OtherModule.PatchParameter_base_SetField(parameter_, field, p, value.Length * sizeof(char));
            }

            GC.KeepAlive(this);
        }

        public string Name
        {
            // Read from the native field on every get; nothing is cached here.
            get { return GetFieldString(ParameterFieldType.eName); }
        }

        public bool Private
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return GetFieldBool(ParameterFieldType.ePrivate); }
        }

        // Unregisters from the native parameter
        unsafe public void ReleaseResources()
        {
            // The null check makes a second call skip the unregister and delete, and unregistering
            // happens before the helper is deleted.
            if (ParameterNotificationHelper != null)
            {
                OtherModule.PatchParameter_base_UnRegisterGui(parameter_, ParameterNotificationHelper);
                OtherModule.IPluginGuiHelper_Delete(ParameterNotificationHelper);
                ParameterNotificationHelper = null;
            }
            parameter_ = null;

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Maps a changed native field to the property name that bindings listen for. Value and
        /// range changes depend on Datatype, so ePinValue on a datatype 6 parameter raises
        /// "ValueDouble", while a datatype with no case, or an unlisted field, raises nothing. The
        /// result is always 0.
        /// </summary>
        unsafe public virtual int OnParamUpdateFromHost(int handle, ParameterFieldType field, int voice, void* data, int size)
        {
            string propertyName = null;

            switch( field )
            {
                case ParameterFieldType.ePinValue:
                    switch (Datatype())
                    {
                        case 1:
                        case 12:
                            propertyName = "ValueString";
                            break;
                        case 3:
                        case 6:
                            propertyName = "ValueDouble";
                            break;
                        case 4:
                            propertyName = "ValueBool";
                            break;
                        case 8:
                            propertyName = "ValueInt";
                            break;
                    }
                    break;

                case ParameterFieldType.eName:
                    propertyName = "Name";
                    break;

                case ParameterFieldType.eHostSpecificDataString:
                    propertyName = "HostCommands";
                    break;

                case ParameterFieldType.eHostSpecificDataHeader:
                    propertyName = "HostCommand";
                    break;

                case ParameterFieldType.eRangeLo:
                    switch ( Datatype() )
                    {
                        case 3:
                        case 6:
                            propertyName = "RangeLoDouble";
                            break;

                        case 8:
                            propertyName = "RangeLoInt";
                            break;
                    }
                    break;
                case ParameterFieldType.eRangeHi:
                    switch (Datatype())
                    {
                        case 3:
                        case 6:
                            propertyName = "RangeHiDouble";
                            break;

                        case 8:
                            propertyName = "RangeHiInt";
                            break;
                    }
                    break;
                case ParameterFieldType.eEnumList:
                    propertyName = "EnumList";
                    break;

                case ParameterFieldType.eFlagIgnoresProgramChange:
                    propertyName = "IgnoreProgramChange";
                    break;

                case ParameterFieldType.ePrivate:
                    propertyName = "Private";
                    break;

                case ParameterFieldType.eHostSpecificDataHeaderString:
                    propertyName = "HostCommandsHeader";
                    break;

                case ParameterFieldType.eVstParameterIndex:
                    propertyName = "VstParameterIndex";
                    break;
                case ParameterFieldType.eVstDisplayType:
                    propertyName = "VstDisplayType";
                    break;
                case ParameterFieldType.eVstDisplayMin:
                    propertyName = "VstDisplayMin";
                    break;
                case ParameterFieldType.eVstDisplayMax:
                    propertyName = "VstDisplayMax";
                    break;
            }

            if (null != propertyName)
                this.NotifyPropertyChanged(propertyName);

            return 0;
        }
        /// <summary>
        /// Null before construction finishes and again after ReleaseResources, which is what its
        /// null check relies on.
        /// </summary>
        unsafe private IPluginGuiHelper* ParameterNotificationHelper = null;

        /// <summary>
        /// All value properties read and write the same ePinValue field as different types; the
        /// setters raise no event themselves.
        /// </summary>
        public double ValueDouble
        {
            get { return GetFieldDouble(ParameterFieldType.ePinValue ); }
            set { SetFieldDouble(ParameterFieldType.ePinValue, value); }
        }

        public int ValueInt
        {
            get { return GetFieldInt(ParameterFieldType.ePinValue ); }
            set { SetFieldInt(ParameterFieldType.ePinValue, value ); }
        }

        public string ValueString
        {
            get { return GetFieldString(ParameterFieldType.ePinValue ); }
            set { SetFieldString(ParameterFieldType.ePinValue, value ); }
        }

        public bool ValueBool
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return GetFieldBool(ParameterFieldType.ePinValue ); }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set { SetFieldBool(ParameterFieldType.ePinValue, value ); }
        }

        /// <summary>
        /// The range properties follow the same split as the value ones: double for datatypes 3 and
        /// 6, int for 8, matching the names OnParamUpdateFromHost raises.
        /// </summary>
        public double RangeHiDouble
        {
            get { return GetFieldDouble(ParameterFieldType.eRangeHi ); }
            set { SetFieldDouble(ParameterFieldType.eRangeHi, value ); }
        }

        public double RangeLoDouble
        {
            get { return GetFieldDouble(ParameterFieldType.eRangeLo ); }
            set { SetFieldDouble(ParameterFieldType.eRangeLo, value ); }
        }

        public int RangeLoInt
        {
            get { return GetFieldInt(ParameterFieldType.eRangeLo ); }
            set { SetFieldInt(ParameterFieldType.eRangeLo, value ); }
        }

        public int RangeHiInt
        {
            get { return GetFieldInt(ParameterFieldType.eRangeHi ); }
            set { SetFieldInt(ParameterFieldType.eRangeHi, value ); }
        }

        unsafe public PatchParameter_base* NativeParameter()
        {
            // Null after ReleaseResources.
            return parameter_;
        }

        public void NotifyPropertyChanged(string info)
        {
            // Copied to a local so an unsubscribe on another thread between the check and the call
            // cannot leave a null delegate to invoke.
            System.ComponentModel.PropertyChangedEventHandler handler = propertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(info));
        }

        public bool isStateful
        {
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set{ }
        }

        public bool isHostControl
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return GetFieldBool(ParameterFieldType.eFlagIsHostControl); }
        }

        public bool isVisibleInPropertiesPane
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get { return isHostControl == true && GetFieldBool(ParameterFieldType.ePrivate) == false; }
        }

        public int HostCommand
        {
            set { SetFieldInt(ParameterFieldType.eHostSpecificDataHeader, value); }
        }

        /// <summary>
        /// The Vst properties each map to their own field, and OnParamUpdateFromHost raises each
        /// under the same name.
        /// </summary>
        public int VstParameterIndex
        {
            get { return GetFieldInt( ParameterFieldType.eVstParameterIndex ); }
            set { SetFieldInt(ParameterFieldType.eVstParameterIndex, value); }
        }

        public int VstDisplayType
        {
            get { return GetFieldInt(ParameterFieldType.eVstDisplayType); }
            set { SetFieldInt(ParameterFieldType.eVstDisplayType, value); }
        }

        public double VstDisplayMin
        {
            get { return GetFieldDouble(ParameterFieldType.eVstDisplayMin); }
            set { SetFieldDouble(ParameterFieldType.eVstDisplayMin, value); }
        }

        public double VstDisplayMax
        {
            get { return GetFieldDouble(ParameterFieldType.eVstDisplayMax); }
            set { SetFieldDouble(ParameterFieldType.eVstDisplayMax, value); }
        }

        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot lose
            // a combined delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                propertyChanged = (System.ComponentModel.PropertyChangedEventHandler)Delegate.Combine(propertyChanged, value);
                GC.KeepAlive(this);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                propertyChanged = (System.ComponentModel.PropertyChangedEventHandler)Delegate.Remove(propertyChanged, value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Only the disposing path releases native resources; called with false, it does nothing.
        /// </summary>
        virtual protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
