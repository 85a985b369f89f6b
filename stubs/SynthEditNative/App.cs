// Stand-in for SynthEdit's native engine, which is not rebuilt here: the application (one
// instance) and its bridge to the ApplicationViewModel. It keeps what the view model reads
// back, and saves a document as plain XML (no real .se1 format). A module is described by the
// XML in its .sem file in the modules folder. Registration always refuses.
// The native UI (preferences, privacy policy, document properties, plugin export, undo,
// clipboard, z-order, audio) has nothing to show here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

public struct HWND__
{
}

// Holds the ApplicationViewModel, that the engine calls back
public struct SEAppManagedBridge
{
	public IntPtr viewModel_; // ApplicationViewModel
}

public unsafe struct CSynthEditApp
{
	public SEAppManagedBridge* managedBridge_;
	public CContainer* container_; // the open document's, or null
	public IntPtr fileName_;       // string
	public IntPtr comment_;        // string
	public IntPtr presets_;        // List<string>
	public IntPtr folders_;        // Dictionary<string, folderInfo> by extension
	public IntPtr moduleIds_;      // List<string>, found by the last rescan
	public IntPtr moduleBrowserFilter_; // string
	public int currentPreset_;
	public bool playOnStartup_;
	public bool engineRunning_;
	public bool snapEnabled_;
	public bool quiet_;
	public bool presetsChanged_; // the preset browser hears of it on the next OnTimer
}

public static unsafe partial class OtherModule
{
	private static CSynthEditApp* theApp;

	public static CSynthEditApp* AfxGetApp()
	{
		if (theApp == null) {
			theApp = New<CSynthEditApp>();
			SetManaged(ref theApp->presets_, new List<string>());
			SetManaged(ref theApp->folders_, new Dictionary<string, folderInfo>());
		}
		return theApp;
	}

	public static SEAppManagedBridge* SEAppManagedBridge_Construct(SEAppManagedBridge* bridge, ApplicationViewModel viewModel)
	{
		SetManaged(ref bridge->viewModel_, viewModel);
		return bridge;
	}

	public static ApplicationViewModel SEAppManagedBridge_ViewModel(SEAppManagedBridge* bridge)
	{
		return Managed<ApplicationViewModel>(bridge->viewModel_);
	}

	private static ApplicationViewModel ViewModel(CSynthEditApp* app)
	{
		return SEAppManagedBridge_ViewModel(app->managedBridge_);
	}

	// Takes the view model's bridge, letting go of the one before, and opens a new document
	public static void CSynthEditApp_InitInstance(CSynthEditApp* app, SEAppManagedBridge* bridge)
	{
		CSynthEditApp_OnExit(app);
		app->managedBridge_ = bridge;
		CSynthEditApp_OnFileNew(app);
	}

	public static void CSynthEditApp_OnExit(CSynthEditApp* app)
	{
		CSynthEditApp_DoFileClose(app);
		app->engineRunning_ = false;
		if (app->managedBridge_ != null) {
			SetManaged(ref app->managedBridge_->viewModel_, null);
			delete(app->managedBridge_, (ulong)sizeof(SEAppManagedBridge));
			app->managedBridge_ = null;
		}
	}

	// Replaces the open document with one holding these modules, and gives its container to the view model
	private static void OpenDocument(CSynthEditApp* app, string fileName, string comment, bool playOnStartup, List<string> presets, IEnumerable<XElement> modules)
	{
		CSynthEditApp_DoFileClose(app);
		SetManaged(ref app->fileName_, fileName);
		SetManaged(ref app->comment_, comment);
		SetManaged(ref app->presets_, presets);
		app->playOnStartup_ = playOnStartup;
		app->currentPreset_ = 0;
		app->container_ = CContainer_Construct(New<CContainer>());
		foreach (XElement module in modules) {
			CContainer_AddChild(app->container_, (string)module.Attribute("id"), module);
		}
		ViewModel(app).AttachContainerModel(app->container_);
		app->presetsChanged_ = true;
	}

	// A new document: no modules, a bank of 128 presets
	public static void CSynthEditApp_OnFileNew(CSynthEditApp* app)
	{
		OpenDocument(app, "", "", false, Enumerable.Range(0, 128).Select(i => "Preset " + i).ToList(), new XElement[0]);
	}

	public static bool CSynthEditApp_OpenDocumentFile(CSynthEditApp* app, string fileName)
	{
		XElement document = Load(fileName, "Document", out string error);
		if (document == null) {
			if (!app->quiet_) {
				ViewModel(app).DeferredMessageBox("Could not open " + fileName + ": " + error, 0);
			}
			return false;
		}
		OpenDocument(app, fileName, (string)document.Attribute("comment"), (bool)document.Attribute("playOnStartup"),
			document.Elements("Preset").Select(p => (string)p.Attribute("name")).ToList(),
			document.Elements("Module"));
		return true;
	}

	// Closes the open document: the view model lets go of its container, the views close
	public static bool CSynthEditApp_DoFileClose(CSynthEditApp* app)
	{
		if (app->container_ != null) {
			ViewModel(app).OnDeleteDocument();
			ViewModel(app).CloseAllViews();
			CContainer_Delete(app->container_);
			app->container_ = null;
			SetManaged(ref app->fileName_, null);
			SetManaged(ref app->comment_, null);
			SetManaged(ref app->presets_, new List<string>());
		}
		return false;
	}

	public static string CSynthEditApp_Save(CSynthEditApp* app)
	{
		return CSynthEditApp_SaveAs(app, CSynthEditApp_GetFileName(app));
	}

	// Writes the open document as XML under that name; returns the name, or "" when there is nothing to write
	public static string CSynthEditApp_SaveAs(CSynthEditApp* app, string fileName)
	{
		if (app->container_ == null || fileName == "") {
			return "";
		}
		new XElement("Document",
			new XAttribute("comment", CSynthEditApp_GetOpenComment(app)),
			new XAttribute("playOnStartup", app->playOnStartup_),
			Presets(app).Select(p => new XElement("Preset", new XAttribute("name", p))),
			CContainer_Children(app->container_).Select(m => CDocOb_Write((CDocOb*)m))
		).Save(fileName);
		SetManaged(ref app->fileName_, fileName);
		return fileName;
	}

	public static string CSynthEditApp_GetFileName(CSynthEditApp* app)
	{
		return Managed<string>(app->fileName_) ?? "";
	}

	public static string CSynthEditApp_GetOpenComment(CSynthEditApp* app)
	{
		return Managed<string>(app->comment_) ?? "";
	}

	public static bool CSynthEditApp_PlayOnStartup(CSynthEditApp* app)
	{
		return app->playOnStartup_;
	}

	private static List<string> Presets(CSynthEditApp* app)
	{
		return Managed<List<string>>(app->presets_);
	}

	public static void CSynthEditApp_setPreset(CSynthEditApp* app, int index)
	{
		if (index >= 0 && index < Presets(app).Count && index != app->currentPreset_) {
			app->currentPreset_ = index;
			app->presetsChanged_ = true;
		}
	}

	public static void CSynthEditApp_setPresetName(CSynthEditApp* app, int index, string name)
	{
		if (index >= 0 && index < Presets(app).Count) {
			Presets(app)[index] = name;
			app->presetsChanged_ = true;
		}
	}

	// Sends the preset browser the presets and the current one, when they changed since the last tick
	public static void CSynthEditApp_OnTimer(CSynthEditApp* app)
	{
		if (app->presetsChanged_) {
			app->presetsChanged_ = false;
			ViewModel(app).UpdatePresetBrowser(Presets(app), app->currentPreset_);
		}
	}

	public static bool CSynthEditApp_GetEngineRunning(CSynthEditApp* app)
	{
		return app->engineRunning_;
	}

	public static void CSynthEditApp_SetEngineRunning(CSynthEditApp* app, bool running)
	{
		if (app->engineRunning_ != running) {
			app->engineRunning_ = running;
			ViewModel(app).NotifyPropertyChanged("EngineRunning");
		}
	}

	// The XML in a file whose root is that element; null, with the reason, when it is unreadable or something else
	private static XElement Load(string fileName, string root, out string error)
	{
		try {
			XElement element = XElement.Load(fileName);
			error = element.Name == root ? null : "not a SynthEdit " + root.ToLowerInvariant();
			return error == null ? element : null;
		} catch (Exception e) when (e is IOException || e is XmlException) {
			error = e.Message;
			return null;
		}
	}

	// A module's description: the XML in its .sem file, or null when that is missing or not such XML (a plugin binary)
	private static XElement ModuleDescription(CSynthEditApp* app, string moduleId)
	{
		return Load(Path.Combine(CSynthEditApp_getDefaultPath(app, "sem"), moduleId + ".sem"), "Module", out _);
	}

	// Adds a module of that id to the document, as its description makes it, and selects it
	public static void CSynthEditApp_InsertModule(CSynthEditApp* app, IntPtr frame, string moduleId, Point point, double dpiX, double dpiY)
	{
		if (app->container_ != null) {
			CContainer_InsertModule(app->container_, moduleId, ModuleDescription(app, moduleId));
			ViewModel(app).MainWindow().UpdateEditMenus(true);
		}
	}

	// Deletes the selected module
	public static void CSynthEditApp_EditDelete(CSynthEditApp* app, IntPtr frame)
	{
		if (app->container_ != null && app->container_->selected_ != null) {
			CContainer_DeleteModule(app->container_, app->container_->selected_);
			ViewModel(app).MainWindow().UpdateEditMenus(false);
		}
	}

	// Puts a module of that id in place of module handle (-1: none, as from Find)
	public static void CSynthEditApp_ReplaceModule(CSynthEditApp* app, int handle, string moduleId)
	{
		if (app->container_ == null) {
			return;
		}
		foreach (IntPtr module in CContainer_Children(app->container_).ToArray()) {
			if (((CDocOb*)module)->handle_ == handle) {
				CContainer_DeleteModule(app->container_, (CDocOb*)module);
			}
		}
		CSynthEditApp_InsertModule(app, IntPtr.Zero, moduleId, new Point(-1, -1), 1.0, 1.0);
	}

	public static string CSynthEditApp_getDefaultPath(CSynthEditApp* app, string extension)
	{
		string projects = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "SynthEdit Projects");
		return (extension == "sem" ? Path.Combine(projects, "modules") : projects) + Path.DirectorySeparatorChar;
	}

	// The last folder used per extension, at first its default path
	public static folderInfo CSynthEditApp_getFolderInfo(CSynthEditApp* app, string extension)
	{
		Dictionary<string, folderInfo> folders = Managed<Dictionary<string, folderInfo>>(app->folders_);
		if (!folders.TryGetValue(extension, out folderInfo info)) {
			info = new folderInfo();
			info.extensions = new List<string> { extension };
			info.description = extension.ToUpperInvariant() + " files";
			info.current_folder = CSynthEditApp_getDefaultPath(app, extension);
			folders[extension] = info;
		}
		return info;
	}

	public static void CSynthEditApp_setFolderInfoCurrent(CSynthEditApp* app, string extension, string folder)
	{
		CSynthEditApp_getFolderInfo(app, extension).current_folder = folder;
	}

	// Lists the module files (.sem) in the modules folder
	public static void CSynthEditApp_RescanModules(CSynthEditApp* app)
	{
		string folder = CSynthEditApp_getDefaultPath(app, "sem");
		List<string> moduleIds = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.sem").Select(Path.GetFileNameWithoutExtension).ToList() : new List<string>();
		SetManaged(ref app->moduleIds_, moduleIds);
	}

	public static List<string> CSynthEditApp_ModuleIds(CSynthEditApp* app)
	{
		if (app->moduleIds_ == IntPtr.Zero) {
			CSynthEditApp_RescanModules(app);
		}
		return Managed<List<string>>(app->moduleIds_);
	}

	public static int CSynthEditApp_ModuleCount(CSynthEditApp* app)
	{
		return CSynthEditApp_ModuleIds(app).Count;
	}

	public static void CSynthEditApp_setModuleBrowserFilter(CSynthEditApp* app, string filter)
	{
		SetManaged(ref app->moduleBrowserFilter_, filter);
	}

	public static void CSynthEditApp_SetSnapEnabled(CSynthEditApp* app, bool enabled)
	{
		app->snapEnabled_ = enabled;
	}

	public static void CSynthEditApp_SetQuiet(CSynthEditApp* app)
	{
		app->quiet_ = true;
	}

	public static bool CSynthEditApp_LoadLastFile(CSynthEditApp* app)
	{
		return true;
	}

	// Registration always refuses: no name, key file or date passes it
	public static void CSynthEditApp_setTemporaryRegistration(CSynthEditApp* app, string name, string file)
	{
	}

	public static bool CSynthEditApp_IsRegisteredVersion(CSynthEditApp* app)
	{
		return false;
	}

	public static string CSynthEditApp_RegisteredUser(CSynthEditApp* app)
	{
		return "Unregistered";
	}

	public static bool CSynthEditApp_isStoreApp(CSynthEditApp* app)
	{
		return false;
	}

	// Nothing is exported here
	public static bool CSynthEditApp_ExportAsPlugin(CSynthEditApp* app, int pluginType, string presetsFolder)
	{
		return false;
	}

	// The frame showing that object's view: none, as nothing is rendered here
	public static IntPtr CSynthEditApp_ViewFrame(CSynthEditApp* app, int objectHandle, int view_flag)
	{
		return IntPtr.Zero;
	}

	// Native UI with nothing to show here
	public static void CSynthEditApp_Edit_Preferences(CSynthEditApp* app, int page) { }
	public static void CSynthEditApp_DisplayPrivacyPolicy(CSynthEditApp* app) { }
	public static void CSynthEditApp_DocumentProperties(CSynthEditApp* app) { }
	public static void CSynthEditApp_AnalyseCancellation(CSynthEditApp* app) { }
	public static void CSynthEditApp_SetAutoRender(CSynthEditApp* app, int sampleRate, int bitDepth, string samplesFolder) { }
	public static void CSynthEditApp_ActivateFrameWindow(CSynthEditApp* app, IntPtr view) { }
	public static void CSynthEditApp_ImportPrefab(CSynthEditApp* app, IntPtr frame) { }
	public static void CSynthEditApp_EditUndo(CSynthEditApp* app, IntPtr frame) { }
	public static void CSynthEditApp_EditRedo(CSynthEditApp* app, IntPtr frame) { }
	public static void CSynthEditApp_EditCut(CSynthEditApp* app, IntPtr frame) { }
	public static void CSynthEditApp_EditCopy(CSynthEditApp* app, IntPtr frame) { }
	public static void CSynthEditApp_EditPaste(CSynthEditApp* app, IntPtr frame) { }
	public static void CSynthEditApp_EditSelectAll(CSynthEditApp* app, IntPtr frame) { }
	public static void CSynthEditApp_EditToFront(CSynthEditApp* app, IntPtr frame) { }
	public static void CSynthEditApp_EditToBack(CSynthEditApp* app, IntPtr frame) { }
	public static void CSynthEditApp_EditContain(CSynthEditApp* app, IntPtr frame) { }
}
