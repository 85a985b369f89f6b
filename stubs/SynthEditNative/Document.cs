// Stand-in for SynthEdit's native engine, which is not rebuilt here: the document model.
// A container holds modules; a module has plugs and parameters. Each is a notifier, and
// tells its view models of changes with SynthEdit's hints (8 deleted, 10 name, 11 selected,
// 12 enum list, 24 parameters, 29 plugs, 57 default value; on a container 1 child added,
// 2 child removed). No DSP, no real module types: a module's plugs and parameters come from
// its description, the XML of a .sem file or of a saved document's <Module> element.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SynthEditCli;

public enum ParameterFieldType
{
	ePinValue,
	eName,
	eRangeLo,
	eRangeHi,
	eEnumList,
	ePrivate,
	eFlagIsHostControl,
	eFlagIgnoresProgramChange,
	eHostSpecificDataString,
	eHostSpecificDataHeader,
	eHostSpecificDataHeaderString,
	eVstParameterIndex,
	eVstDisplayType,
	eVstDisplayMin,
	eVstDisplayMax,
}

// A module of the document
public struct CDocOb
{
	public Notifier notifier_;
	public int handle_;
	public IntPtr moduleId_;   // string
	public IntPtr plugs_;      // List<IntPtr> of IPlug*
	public IntPtr parameters_; // List<IntPtr> of PatchParameter_base*
}

// The document's structure: a module holding modules
public unsafe struct CContainer
{
	public CDocOb docOb_;
	public IntPtr children_; // List<IntPtr> of CDocOb*
	public CDocOb* selected_;
	public int lastHandle_;
}

public struct IPlug
{
	public Notifier notifier_;
	public IntPtr name_;         // string
	public IntPtr defaultValue_; // string
	public IntPtr enumList_;     // string
	public bool isVisibleInPropertiesPane_;
}

// A parameter: its datatype and a value per ParameterFieldType, as raw bytes
public struct PatchParameter_base
{
	public int handle_;
	public int datatype_;
	public IntPtr fields_; // Dictionary<ParameterFieldType, byte[]>
	public IntPtr guis_;   // List<IntPtr> of IPluginGuiHelper*
}

// Tells a ParameterViewModel of its parameter's updates
public struct IPluginGuiHelper
{
	public IntPtr owner_; // ParameterViewModel
}

public static unsafe partial class OtherModule
{
	public static CDocOb* CDocOb_Construct(CDocOb* module, string moduleId, int handle)
	{
		Notifier_Construct(&module->notifier_);
		module->handle_ = handle;
		SetManaged(ref module->moduleId_, moduleId);
		SetManaged(ref module->plugs_, new List<IntPtr>());
		SetManaged(ref module->parameters_, new List<IntPtr>());
		return module;
	}

	// Deletes its plugs and parameters
	public static void CDocOb_Destruct(CDocOb* module)
	{
		foreach (IntPtr plug in CDocOb_Plugs(module)) {
			IPlug_Delete((IPlug*)plug);
		}
		foreach (IntPtr parameter in CDocOb_Parameters(module)) {
			PatchParameter_base_Delete((PatchParameter_base*)parameter);
		}
		Notifier_Destruct(&module->notifier_);
		SetManaged(ref module->moduleId_, null);
		SetManaged(ref module->plugs_, null);
		SetManaged(ref module->parameters_, null);
	}

	public static string CDocOb_ModuleId(CDocOb* module)
	{
		return Managed<string>(module->moduleId_);
	}

	public static List<IntPtr> CDocOb_Plugs(CDocOb* module)
	{
		return Managed<List<IntPtr>>(module->plugs_);
	}

	public static List<IntPtr> CDocOb_Parameters(CDocOb* module)
	{
		return Managed<List<IntPtr>>(module->parameters_);
	}

	// Adds a plug, then tells the module its plugs changed (29)
	public static IPlug* CDocOb_AddPlug(CDocOb* module, string name, string defaultValue, string enumList, bool isVisibleInPropertiesPane)
	{
		IPlug* plug = New<IPlug>();
		Notifier_Construct(&plug->notifier_);
		SetManaged(ref plug->name_, name);
		SetManaged(ref plug->defaultValue_, defaultValue);
		SetManaged(ref plug->enumList_, enumList);
		plug->isVisibleInPropertiesPane_ = isVisibleInPropertiesPane;
		CDocOb_Plugs(module).Add((IntPtr)plug);
		Notifier_Notify(&module->notifier_, 29, plug);
		return plug;
	}

	// Adds a parameter, then tells the module its parameters changed (24)
	public static PatchParameter_base* CDocOb_AddParameter(CDocOb* module, int handle, int datatype)
	{
		PatchParameter_base* parameter = New<PatchParameter_base>();
		parameter->handle_ = handle;
		parameter->datatype_ = datatype;
		SetManaged(ref parameter->fields_, new Dictionary<ParameterFieldType, byte[]>());
		SetManaged(ref parameter->guis_, new List<IntPtr>());
		CDocOb_Parameters(module).Add((IntPtr)parameter);
		Notifier_Notify(&module->notifier_, 24, parameter);
		return parameter;
	}

	// Adds the plugs and parameters that a description holds:
	// <Plug name default enumList visible />, <Parameter name datatype value hostControl private />
	public static void CDocOb_Read(CDocOb* module, XElement description)
	{
		foreach (XElement plug in description.Elements("Plug")) {
			CDocOb_AddPlug(module, (string)plug.Attribute("name") ?? "", (string)plug.Attribute("default") ?? "",
				(string)plug.Attribute("enumList") ?? "", (bool?)plug.Attribute("visible") == true);
		}
		foreach (XElement element in description.Elements("Parameter")) {
			PatchParameter_base* parameter = CDocOb_AddParameter(module, CDocOb_Parameters(module).Count, (int?)element.Attribute("datatype") ?? 0);
			Dictionary<ParameterFieldType, byte[]> fields = Managed<Dictionary<ParameterFieldType, byte[]>>(parameter->fields_);
			fields[ParameterFieldType.eName] = Encoding.Unicode.GetBytes((string)element.Attribute("name") ?? "");
			fields[ParameterFieldType.eFlagIsHostControl] = BitConverter.GetBytes((bool?)element.Attribute("hostControl") == true);
			fields[ParameterFieldType.ePrivate] = BitConverter.GetBytes((bool?)element.Attribute("private") == true);
			fields[ParameterFieldType.ePinValue] = ValueBytes(parameter->datatype_, element.Attribute("value"));
		}
	}

	// The module's description, with its plugs' default values and its parameters' values as they are now
	public static XElement CDocOb_Write(CDocOb* module)
	{
		return new XElement("Module", new XAttribute("id", CDocOb_ModuleId(module)),
			CDocOb_Plugs(module).Select(p => PlugElement((IPlug*)p)),
			CDocOb_Parameters(module).Select(p => ParameterElement((PatchParameter_base*)p)));
	}

	private static XElement PlugElement(IPlug* plug)
	{
		return new XElement("Plug", new XAttribute("name", IPlug_GetName(plug)), new XAttribute("default", IPlug_GetDefault(plug)),
			new XAttribute("enumList", IPlug_GetEnumList(plug)), new XAttribute("visible", plug->isVisibleInPropertiesPane_));
	}

	private static XElement ParameterElement(PatchParameter_base* parameter)
	{
		byte[] value = Field(parameter, ParameterFieldType.ePinValue);
		return new XElement("Parameter",
			new XAttribute("name", Encoding.Unicode.GetString(Field(parameter, ParameterFieldType.eName))),
			new XAttribute("datatype", parameter->datatype_),
			value.Length == 0 ? null : new XAttribute("value", ValueText(parameter->datatype_, value)),
			new XAttribute("hostControl", Field(parameter, ParameterFieldType.eFlagIsHostControl).Any(b => b != 0)),
			new XAttribute("private", Field(parameter, ParameterFieldType.ePrivate).Any(b => b != 0)));
	}

	// A field's bytes, none when it was never set
	private static byte[] Field(PatchParameter_base* parameter, ParameterFieldType field)
	{
		Managed<Dictionary<ParameterFieldType, byte[]>>(parameter->fields_).TryGetValue(field, out byte[] value);
		return value ?? new byte[0];
	}

	// A value as ParameterViewModel reads it by datatype: 1 and 12 text, 3 and 6 double, 4 bool, 8 int
	private static byte[] ValueBytes(int datatype, XAttribute value)
	{
		switch (datatype) {
		case 3:
		case 6:
			return BitConverter.GetBytes((double?)value ?? 0);
		case 4:
			return BitConverter.GetBytes((bool?)value == true);
		case 8:
			return BitConverter.GetBytes((int?)value ?? 0);
		default:
			return Encoding.Unicode.GetBytes((string)value ?? "");
		}
	}

	private static object ValueText(int datatype, byte[] value)
	{
		switch (datatype) {
		case 3:
		case 6:
			return BitConverter.ToDouble(value, 0);
		case 4:
			return BitConverter.ToBoolean(value, 0);
		case 8:
			return BitConverter.ToInt32(value, 0);
		default:
			return Encoding.Unicode.GetString(value);
		}
	}

	public static CContainer* CContainer_Construct(CContainer* container)
	{
		CDocOb_Construct(&container->docOb_, "Container", 0);
		SetManaged(ref container->children_, new List<IntPtr>());
		return container;
	}

	public static void CContainer_Delete(CContainer* container)
	{
		foreach (IntPtr child in CContainer_Children(container)) {
			CDocOb_Destruct((CDocOb*)child);
			delete((void*)child, (ulong)sizeof(CDocOb));
		}
		SetManaged(ref container->children_, null);
		CDocOb_Destruct(&container->docOb_);
		delete(container, (ulong)sizeof(CContainer));
	}

	public static List<IntPtr> CContainer_Children(CContainer* container)
	{
		return Managed<List<IntPtr>>(container->children_);
	}

	// Adds a module quietly, as a document being loaded does, with what its description (or null) holds
	public static CDocOb* CContainer_AddChild(CContainer* container, string moduleId, XElement description)
	{
		CDocOb* module = CDocOb_Construct(New<CDocOb>(), moduleId, ++container->lastHandle_);
		if (description != null) {
			CDocOb_Read(module, description);
		}
		CContainer_Children(container).Add((IntPtr)module);
		return module;
	}

	// Adds a module and tells the container (1, child added), then selects it (11)
	public static CDocOb* CContainer_InsertModule(CContainer* container, string moduleId, XElement description)
	{
		CDocOb* module = CContainer_AddChild(container, moduleId, description);
		Notifier_Notify(&container->docOb_.notifier_, 1, module);
		container->selected_ = module;
		Notifier_Notify(&module->notifier_, 11, null);
		return module;
	}

	// Tells the module it is deleted (8), then the container (2, child removed), then frees it
	public static void CContainer_DeleteModule(CContainer* container, CDocOb* module)
	{
		if (container->selected_ == module) {
			container->selected_ = null;
		}
		Notifier_Notify(&module->notifier_, 8, null);
		CContainer_Children(container).Remove((IntPtr)module);
		Notifier_Notify(&container->docOb_.notifier_, 2, module);
		CDocOb_Destruct(module);
		delete(module, (ulong)sizeof(CDocOb));
	}

	public static string IPlug_GetName(IPlug* plug)
	{
		return Managed<string>(plug->name_);
	}

	public static void IPlug_SetName(IPlug* plug, string name)
	{
		SetManaged(ref plug->name_, name);
		Notifier_Notify(&plug->notifier_, 10, null);
	}

	public static string IPlug_GetDefault(IPlug* plug)
	{
		return Managed<string>(plug->defaultValue_);
	}

	public static void IPlug_SetDefault(IPlug* plug, string value)
	{
		SetManaged(ref plug->defaultValue_, value);
		Notifier_Notify(&plug->notifier_, 57, null);
	}

	public static string IPlug_GetEnumList(IPlug* plug)
	{
		return Managed<string>(plug->enumList_);
	}

	public static void IPlug_SetEnumList(IPlug* plug, string enumList)
	{
		SetManaged(ref plug->enumList_, enumList);
		Notifier_Notify(&plug->notifier_, 12, null);
	}

	public static bool IPlug_isVisibleInPropertiesPane(IPlug* plug)
	{
		return plug->isVisibleInPropertiesPane_;
	}

	// Tells the plug's notifiables it is deleted (8), then frees it
	public static void IPlug_Delete(IPlug* plug)
	{
		Notifier_Notify(&plug->notifier_, 8, null);
		Notifier_Destruct(&plug->notifier_);
		SetManaged(ref plug->name_, null);
		SetManaged(ref plug->defaultValue_, null);
		SetManaged(ref plug->enumList_, null);
		delete(plug, (ulong)sizeof(IPlug));
	}

	public static int PatchParameter_base_getDataType(PatchParameter_base* parameter)
	{
		return parameter->datatype_;
	}

	// Copies at most size bytes of the field into data; returns the field's whole size
	public static int PatchParameter_base_GetField(PatchParameter_base* parameter, ParameterFieldType field, void* data, int size)
	{
		byte[] value = Field(parameter, field);
		for (int i = 0; i < size && i < value.Length; i++) {
			((byte*)data)[i] = value[i];
		}
		return value.Length;
	}

	// Sets the field, then informs each registered gui helper's ParameterViewModel
	public static void PatchParameter_base_SetField(PatchParameter_base* parameter, ParameterFieldType field, void* data, int size)
	{
		byte[] value = new byte[size];
		for (int i = 0; i < size; i++) {
			value[i] = ((byte*)data)[i];
		}
		Managed<Dictionary<ParameterFieldType, byte[]>>(parameter->fields_)[field] = value;
		foreach (IntPtr gui in Managed<List<IntPtr>>(parameter->guis_).ToArray()) {
			Managed<ParameterViewModel>(((IPluginGuiHelper*)gui)->owner_).OnParamUpdateFromHost(parameter->handle_, field, 0, data, size);
		}
	}

	public static void PatchParameter_base_RegisterGui(PatchParameter_base* parameter, IPluginGuiHelper* gui)
	{
		Managed<List<IntPtr>>(parameter->guis_).Add((IntPtr)gui);
	}

	public static void PatchParameter_base_UnRegisterGui(PatchParameter_base* parameter, IPluginGuiHelper* gui)
	{
		Managed<List<IntPtr>>(parameter->guis_).Remove((IntPtr)gui);
	}

	public static void PatchParameter_base_Delete(PatchParameter_base* parameter)
	{
		SetManaged(ref parameter->fields_, null);
		SetManaged(ref parameter->guis_, null);
		delete(parameter, (ulong)sizeof(PatchParameter_base));
	}

	public static IPluginGuiHelper* IPluginGuiHelper_Construct(IPluginGuiHelper* gui, ParameterViewModel owner)
	{
		SetManaged(ref gui->owner_, owner);
		return gui;
	}

	public static void IPluginGuiHelper_Delete(IPluginGuiHelper* gui)
	{
		SetManaged(ref gui->owner_, null);
		delete(gui, (ulong)sizeof(IPluginGuiHelper));
	}
}
