/*
 * Runs the editor's main window. The constructor restores window geometry and the recent-files
 * menu from saved settings, and the Loaded handler reads command-line switches, creates the
 * application view model, hooks up its events and bindings, and opens a file. A 24 ms dispatcher
 * timer drives the view model's periodic work. Most menu and command handlers pass straight
 * through to the view model, and edit commands also pass the handle of the current document frame.
 * The window keeps some state of its own: the last-used folder, the module being dragged in from
 * the browser, and the preset name list. On closing it detaches everything and saves its geometry
 * back to the settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Elsavex.Controls;
using Microsoft.Win32;
using SynthEditWpf;
using SynthEditWpf.Dialogs;
using System.Windows.Input;
using Point = System.Windows.Point;
using Path = System.IO.Path;
using System.Reflection;
using System.Windows.Shapes;
using System.Windows.Media;

namespace Elsavex.Application
{
    /// <summary>
    /// Main window of the editor.
    /// </summary>
    public partial class MainWindow : System.Windows.Window, IMainWindow
    {
        /// <summary>
        /// Created in WindowOnLoaded and set to null at the end of MainWindow_Closing. Almost every
        /// handler dereferences it, so they only work between those two points.
        /// </summary>
        private ApplicationViewModel applicationViewModel = null;
        /// <summary>
        /// Holds the persisted settings that the constructor reads. AddRecentFile changes them, and
        /// closing saves them unless quiet is set.
        /// </summary>
        public ApplicationSettings Settings = null;
        /// <summary>
        /// AddRecentFile keeps at most this many entries by dropping index 0, the oldest. For
        /// example, adding a 17th distinct file removes the first one.
        /// </summary>
        private static int maxRecentFiles = 16;
        /// <summary>
        /// Zero means an interactive session. Command-line switches set 3 or 4 (plugin export
        /// types) or 5 (re-save). Any nonzero value makes WindowOnLoaded save or export the loaded
        /// file and then close the window.
        /// </summary>
        private int autoSaveType = 0;
        /// <summary>
        /// Filled only by the /autosavepresets switch and otherwise left null. It is passed
        /// unchanged to ExportAsPlugin.
        /// </summary>
        private String autosavePresetsFolder;
        /// <summary>
        /// Filled by /samplesfolder and handed to SetAutoRender when auto-rendering.
        /// </summary>
        private String overrideSamplesFolder = null;
        public String PresetList_Text;
        /// <summary>
        /// The starting folder for the open and save dialogs. It begins as the user's Personal
        /// folder and then follows the folder of each file opened or saved.
        /// </summary>
        private string saveDocumentLocation = null;

        /// <summary>
        /// This collection is the PresetList ItemsSource. UpdatePresetBrowser refills it, and the
        /// Return key handler renames entries in place.
        /// </summary>
        public ObservableCollection<string> presetNames { get; private set; }

        /// <summary>
        /// Defaults to false; UpdateEditMenus sets it.
        /// </summary>
        public static DependencyProperty CanEditModuleProperty = DependencyProperty.Register(
            "CanEditModule",
            typeof(Boolean),
            typeof(MainWindow),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// CanUndo and CanRedo are always set together by UpdateUndoMenus.
        /// </summary>
        public static DependencyProperty CanUndoProperty = DependencyProperty.Register(
            "CanUndo",
            typeof(Boolean),
            typeof(MainWindow),
            new FrameworkPropertyMetadata(false));

        public static DependencyProperty CanRedoProperty = DependencyProperty.Register(
            "CanRedo",
            typeof(Boolean),
            typeof(MainWindow),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Shows the plain text "Undo" until UpdateUndoMenus supplies a description.
        /// </summary>
        public static DependencyProperty UndoMenuTextProperty = DependencyProperty.Register(
            "UndoMenuText",
            typeof(String),
            typeof(MainWindow),
            new FrameworkPropertyMetadata("Undo"));

        public static DependencyProperty RedoMenuTextProperty = DependencyProperty.Register(
            "RedoMenuText",
            typeof(String),
            typeof(MainWindow),
            new FrameworkPropertyMetadata("Redo"));

        /// <summary>
        /// Defaults to true. WindowOnLoaded overwrites it from Settings, and MainWindow_Closing
        /// writes it back.
        /// </summary>
        public static DependencyProperty SnapEnabledProperty = DependencyProperty.Register(
            "SnapEnabled",
            typeof(Boolean),
            typeof(MainWindow),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Created in WindowOnLoaded; its Tick handler is removed during closing before the view
        /// model is dropped.
        /// </summary>
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Set by /autorender. While it is set, the window closes itself as soon as the engine
        /// stops running.
        /// </summary>
        bool autoRender = false;
        /// <summary>
        /// Set by /quiet or by either plugin-export switch. It puts the view model in quiet mode
        /// and stops the settings from being written at startup and on close.
        /// </summary>
        bool quiet = false;
        /// <summary>
        /// Set by /rescan. It forces a module rescan even when the stored program version matches.
        /// </summary>
        bool rescanModules = false;

        public MainWindow()
        {
            InitializeComponent();

            // The fresh instance is replaced at once by the one ApplicationSettings.Load returns.
            Settings = new ApplicationSettings();
            Settings = ApplicationSettings.Load();

            // Must follow loading, because it builds menu entries from Settings.recentFiles.
            UpdateRecentFilesMenu();

            //...restore window location
            this.Top = Settings.WindowTop;
            // A top and left restored from a layout with different screens are applied as stored,
            // without any adjustment.
            this.Left = Settings.WindowLeft;
            this.Width = Settings.WindowWidth;
            this.Height = Settings.WindowHeight;
            // The stored state is an int where 1 means maximized. Any other value restores a
            // Normal window.
            if (Settings.WindowState == 1)
                this.WindowState = System.Windows.WindowState.Maximized;
            else
                this.WindowState = System.Windows.WindowState.Normal;

            this.Closing += MainWindow_Closing;

            // Most setup waits for Loaded. The drag cursor needs a presentation source, which a
            // window only gets once it is shown.
            this.Loaded += WindowOnLoaded;


            this.presetNames = new ObservableCollection<string>();
            // Binding the collection here means UpdatePresetBrowser only has to change its
            // contents, not replace it.
            this.PresetList.ItemsSource = presetNames;

            // The Personal folder is the user's Documents folder.
            saveDocumentLocation = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        }

        // Adds a file to the shell's recent documents list.
        [DllImport("shell32.dll")]
        public static extern void SHAddToRecentDocs(
            uint uFlags,    // essentially an enum
            [MarshalAs(UnmanagedType.LPWStr)] string pv);


        // Command line processing
        private void WindowOnLoaded(object sender, RoutedEventArgs args)
        {
            // Switches are read first, and only then is the view model built, bound, and used to
            // open a file or run an unattended export or render.
            Console.WriteLine("WindowOnLoaded()");
            // An argument that does not start with '/' is the file to open. If several are given,
            // the last one wins.
            String newfile = null;
            String regoFile = null;
            String regoName = null;

            // Switches that take a value advance i to consume the next argument, so that value is
            // never read as a file name or another switch.
            for (int i = 0; i < SynthEditWpf.App.mArgs.Count(); ++i)
            {
                String carg = SynthEditWpf.App.mArgs[i];
                if (carg.StartsWith("/"))
                {
                    // Both plugin-export switches choose type 3 and also force quiet mode.
                    if (carg == "/autosavevst" || carg == "/autosavevst3")
                    {
                        autoSaveType = 3;
                        quiet = true;
                    }
                    if (carg == "/autosavejuce")
                    {
                        autoSaveType = 4;
                        quiet = true;
                    }
                    if (carg == "/upgrade")
                    {
                        autoSaveType = 5;
                    }
                    // This switch checks its own bounds before taking the next argument as the
                    // presets folder.
                    if (carg == "/autosavepresets" && (SynthEditWpf.App.mArgs.Count() > (i + 1)) )
                    {
                        ++i;
                        autosavePresetsFolder = SynthEditWpf.App.mArgs[i];
                    }
                    // The remaining value switches share one bounds check. For example, {"/rego",
                    // "key.dat"} sets regoFile to "key.dat" and skips past it, while a lone
                    // trailing "/rego" is ignored.
                    if (SynthEditWpf.App.mArgs.Count() > (i + 1) ) // has param
                    {
                        if (carg == "/samplesfolder")
                        {
                            ++i;
                            overrideSamplesFolder = SynthEditWpf.App.mArgs[i];
                        }
                        if (carg == "/rego")
                        {
                            ++i;
                            regoFile = SynthEditWpf.App.mArgs[i];
                        }
                        if (carg == "/regoname")
                        {
                            ++i;
                            regoName = SynthEditWpf.App.mArgs[i];
                        }
                    }
                    if (carg == "/autorender")
                    {
                        autoRender = true;
                    }
                    if (carg == "/rescan")
                    {
                        rescanModules = true;
                    }
                    if (carg == "/quiet")
                    {
                        quiet = true;
                    }
                }
                else
                {
                    newfile = carg;
                }
            }

            // Init app view model
            applicationViewModel = new ApplicationViewModel(this);
            // Quiet mode is set before any other call into the view model, including the rescan
            // below.
            if (quiet)
                applicationViewModel.SetQuiet();

            // Closing stores the running assembly version in Settings. The first start after the
            // version changes therefore rescans, just as /rescan does.
            if (rescanModules || Settings.ProgramVersion != Assembly.GetExecutingAssembly().GetName().Version.ToString())
            {
                Console.WriteLine("Rescanning modules...");
                applicationViewModel.RescanModules();
            }
            // The module browser is initialised only after any rescan has finished.
            moduleBrowser2.Init(applicationViewModel);

            // Every handler added here is removed again in MainWindow_Closing, so keep both lists
            // in step. SnapEnabled is set just after this and must come after the view model
            // exists, because its setter calls into it.
            applicationViewModel.DoDeferredMessageBox += DeferredMessageBox;
            applicationViewModel.DoReplaceModuleEvent += ReplaceModuleDialog;
            applicationViewModel.DoUpdatePresetBrowserEvent += UpdatePresetBrowser;
            applicationViewModel.PropertyChanged += ApplicationViewModel_PropertyChanged;
            applicationViewModel.DoDragNewModuleEvent += DragNewModule;

            // set dependency properties from settings
            SnapEnabled = Settings.SnapEnabled;

            // Bind power button
            Binding bindPower = new Binding("EngineRunning");
            // The binding is one-way, so the power button shows EngineRunning but does not write
            // to it through the binding.
            bindPower.Source = applicationViewModel;
            bindPower.Mode = BindingMode.OneWay;
            this.PowerButton.SetBinding(ToggleButton.IsCheckedProperty, bindPower);

            // Bind title
            Binding bindTitle = new Binding("Title");
            // The window title follows the view model's Title, one-way.
            bindTitle.Source = applicationViewModel;
            bindTitle.Mode = BindingMode.OneWay;
            this.SetBinding(Window.TitleProperty, bindTitle);

            // Reregistration
            if (regoFile != null && regoName != null)
            {
                // Only applies when both /rego and /regoname were given. A name wrapped in quotes
                // loses its first and last characters, so "\"A B\"" becomes A B.
                if (regoName[0] == '"')
                    regoName = regoName.Substring(1, regoName.Length - 2);

                applicationViewModel.setTemporaryRegistration(regoName, regoFile);
            }

            // For an unregistered copy, the item named "_HideMe_" is removed from the first
            // top-level menu.
            if (applicationViewModel.IsRegisteredVersion == false)
            {
                MenuItem _HelpMenu = (MenuItem)this.mainMenu.Items[0];

                // begrudgingly hide that menu item again
                int idx = 0;
                // The index is tracked by hand because a foreach cannot remove items. The loop
                // stops right after the removal so the changed collection is not enumerated
                // further.
                foreach (var mobj in _HelpMenu.Items)
                {
                    var item = mobj as FrameworkElement;
                    if (item.Name == "_HideMe_")
                    {
                        _HelpMenu.Items.RemoveAt(idx);
                        break;
                    }
                    idx++;
                }
            }


            // A file named on the command line wins. Otherwise the most recent file is reopened if
            // LoadLastFile says so, and always in autosave mode.
            if (newfile != null)
            {
                Console.WriteLine("Loading File:" + newfile);
                AddRecentFile(newfile);
                OpenFile(newfile);
            }
            else if (applicationViewModel.LoadLastFile() == true || autoSaveType != 0)
            {
                // A marker file in local app data guards the reopen. It is written before opening
                // and deleted after OpenFile returns. If the marker already exists at startup, the
                // previous reopen never returned, so the newest recent entry is dropped (and saved
                // unless quiet) and the next one is opened instead.
                if (Settings.recentFiles.Count > 0) // VSTs always want to try open something
                {
                    // Flag filename for dialog on next run
                    string lockup_filename = System.IO.Path.Combine(
                             Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                             "SynthEdit\\crashed-on-load.txt");
                    // An IOException while checking or writing the marker is swallowed so that the
                    // file still opens.
                    try
                    {
                        if (System.IO.File.Exists(lockup_filename))
                        {
                            Settings.recentFiles.RemoveAt(Settings.recentFiles.Count() - 1);  // Remove File!
                            if (quiet == false)
                                Settings.Save();
                        }
                        else
                        {
                            using (FileStream fs = File.OpenWrite(lockup_filename))
                            using (StreamWriter write = new StreamWriter(fs))
                            {
                                write.Write("SynthEdit crashed while loading the most recent file.");
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }

                    // Checked again because dropping the crashed entry may have emptied the list.
                    if (Settings.recentFiles.Count > 0)
                        OpenFile(Settings.recentFiles.Last());

                    // Because this runs only after OpenFile returns, the marker is left behind
                    // only by a load that never completed.
                    File.Delete(lockup_filename);
                }
            }


            // Start timer that runs every 24 milliseconds
            dispatcherTimer = new DispatcherTimer();
            // The 24 ms interval gives about 41.7 ticks per second.
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 24);
            dispatcherTimer.Start();

            // VST Export option
            if (autoSaveType != 0)
            {
                // Type 5 re-saves the loaded document. Every other nonzero type is passed to
                // ExportAsPlugin together with the presets folder.
                if (autoSaveType == 5)
                {
                    applicationViewModel.Save();
                }
                else
                {
                    if (autoSaveType == 4)
                        Console.WriteLine("Exporting JUCE...");
                    applicationViewModel.ExportAsPlugin(autoSaveType, autosavePresetsFolder);
                }
                Console.WriteLine("Done.");
                // Close is queued at ApplicationIdle priority, so the window closes only after the
                // dispatcher has worked through higher-priority pending items.
                this.Dispatcher.BeginInvoke(new Action(this.Close), DispatcherPriority.ApplicationIdle);
            }

            // Renders at 44100 Hz with bit-depth code 2, writing to the optional samples folder.
            // Starting the engine begins the render, and ApplicationViewModel_PropertyChanged
            // closes the window once the engine stops.
            if (autoRender)
            {
                int renderSamplerate = 44100;
                int renderBitdepth = 2;
                applicationViewModel.SetAutoRender(renderSamplerate, renderBitdepth, overrideSamplesFolder);
                applicationViewModel.EngineRunning = true;
            }

            // Make cursor(s)
            dragNewModuleCursor = CreateNewModuleCursor(this);

        }   // end window loaded
        
        /// <summary>
        /// Builds the cursor shown while a module is dragged from the browser. It is called last in
        /// WindowOnLoaded, when the window has a presentation source. A rounded 40-unit module
        /// rectangle is scaled to device pixels and drawn over a shadow offset by 3, with the
        /// native arrow image at the 5,5 hotspot. For example, at a scale of 1.5 the rectangle is
        /// 60x60 on a 66x66 canvas.
        /// </summary>
        private static Cursor CreateNewModuleCursor(FrameworkElement mainwindow)
        {

            // FromVisual gives no source for a window that is not yet shown, which is why this
            // only runs after loading.
            var source = PresentationSource.FromVisual(mainwindow);

            // Screen DPI adjustment
            var dpiXadjust = source.CompositionTarget.TransformToDevice.M11;
            // M11 and M22 are device pixels per device-independent unit: 1.0 at 96 DPI and 1.25 at
            // 120 DPI.
            var dpiYadjust = source.CompositionTarget.TransformToDevice.M22;

            double cursor_widthd  = 40 * dpiXadjust;
            double cursor_heightd = 40 * dpiYadjust;

            //...Create the cursor.
            var rectModule = new Rectangle();
            // The size is in device pixels because the canvas becomes a bitmap cursor.
            rectModule.Width = cursor_widthd;
            rectModule.Height = cursor_heightd;
            rectModule.RadiusX = rectModule.RadiusY = 4;
            rectModule.Stroke = (Brush)mainwindow.FindResource("ModuleOutlineBrush");
            rectModule.Fill = (Brush)mainwindow.FindResource("moduleFillBrush");

            // The shadow is added to the canvas first, so it draws beneath the module rectangle.
            var blurEffect = new Rectangle();
            blurEffect.Width = cursor_widthd;
            blurEffect.Height = cursor_heightd;
            blurEffect.RadiusX = blurEffect.RadiusY = 4;
            blurEffect.Fill = (Brush)mainwindow.FindResource("ModuleShadowBrush");

            var canvas = new Canvas();
            canvas.Children.Add(blurEffect);
            canvas.Children.Add(rectModule);
            // The canvas is 10% larger to make room for the offset shadow. At scale 1.0 the canvas
            // is 44x44 and the shadow reaches from 3 to 43.
            canvas.Width = cursor_widthd * 1.1;
            canvas.Height = cursor_heightd * 1.1;
            Canvas.SetLeft(blurEffect, 3);
            Canvas.SetTop(blurEffect, 3);

            // Add arrow symbol
            Image image = CursorHelper.NativeCursorToBitmap(32512);
            canvas.Children.Add(image);
            // The image's top-left corner and the cursor hotspot are the same 5,5 point.
            Point hotspot = new Point(5, 5);
            Canvas.SetLeft(image, hotspot.X);
            Canvas.SetTop(image, hotspot.Y);

            // The same coordinates go to CreateCursor as the hotspot, so the drop point matches
            // where the arrow image sits.
            return CursorHelper.CreateCursor(canvas, (int)hotspot.X, (int)hotspot.Y);

        }

        // Handle autosRender
        private void ApplicationViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only an engine stop during auto-render closes the window. The close is deferred to
            // idle, just like the autosave exit.
            if (e.PropertyName == "EngineRunning")
            {
                if (applicationViewModel.EngineRunning == false && autoRender)
                    this.Dispatcher.BeginInvoke(new Action(this.Close), DispatcherPriority.ApplicationIdle);
            }
        }

        // Timer
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // A DispatcherTimer ticks on the UI thread, so OnTimer always runs there.
            applicationViewModel.OnTimer();
        }

        // Replace dialog
        ReplaceDialog currentDialog = null;
        /// <summary>
        /// currentDialog allows one replace dialog at a time from this event. Further requests are
        /// ignored while it is open, and its Closed handler clears the field so the next request
        /// can open a new one.
        /// </summary>
        private void ReplaceModuleDialog(object sender, EventArgs e)
        {
            // e must be a ModuleEventArgs; its handle and moduleId are passed to the dialog.
            if (currentDialog == null)
            {
                // Might be null but that's OK
                currentDialog = new ReplaceDialog(this.applicationViewModel, ((ModuleEventArgs)e).handle, ((ModuleEventArgs)e).moduleId);
                // Setting Owner keeps the dialog above the main window and closes it with that
                // window.
                currentDialog.Owner = this;
                currentDialog.Closed += (x, y) =>
                {
                    currentDialog = null;
                };
                // Shown modeless, so editing can go on while it is open.
                currentDialog.Show();
            }
        }

        // Update presets
        private void UpdatePresetBrowser(object sender, EventArgs e)
        {
            // The sender carries the new preset name list, and the args' handle is the index to
            // select.
            List<string> list = sender as List<string>;

            // As with the other view model events, e must be a ModuleEventArgs.
            var handle = ((ModuleEventArgs)e).handle;

            // Update output source list
            presetNames.Clear();
            // The collection is refilled item by item so the existing ItemsSource binding stays in
            // place.
            foreach (var p in list)
            {
                presetNames.Add(p);
            }
            // When this changes the index, SelectionChanged fires and passes the index back to
            // setPreset.
            this.PresetList.SelectedIndex = handle;
        }

        // Release Capture when mouse released view captured when dragging a module from the browser on to the view.
        private String draggingNewModuleId = "";
        /// <summary>
        /// Records when the drag began, so a quick release over the browser can be treated as a
        /// click rather than a drop.
        /// </summary>
        DateTime mouseClickTime;
        /// <summary>
        /// Built once in WindowOnLoaded and reused for every drag.
        /// </summary>
        Cursor dragNewModuleCursor;
        /// <summary>
        /// An empty module id ends a drag: it releases the capture and restores the default cursor.
        /// Any other id starts one, capturing the mouse on the window so the button release is seen
        /// wherever it happens.
        /// </summary>
        private void DragNewModule(object sender, EventArgs e)
        {
            draggingNewModuleId = ((ModuleEventArgs)e).moduleId;

            if (draggingNewModuleId == "")
            {
                this.ReleaseMouseCapture();
                this.Cursor = null;
            }
            else
            {
                // Save off stuff and wait for MouseUp()
                this.CaptureMouse();
                this.Cursor = dragNewModuleCursor;
                mouseClickTime = DateTime.Now;
            }

        }

        /// <summary>
        /// A drop happens only while a module id is pending and this window still holds the mouse
        /// capture.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (draggingNewModuleId.Length > 0 && IsMouseCaptured)
            {
                this.ReleaseMouseCapture();

                Rect bounds = new Rect(moduleBrowser2.RenderSize);
                // A release inside the module browser within 300 ms of the drag starting counts as
                // a click. For example, a 120 ms release over the browser keeps the drag pending,
                // while the same release after 400 ms goes on to DropModule.
                if ((bounds.Contains(Mouse.GetPosition(moduleBrowser2))) && ((DateTime.Now.Subtract(mouseClickTime).TotalMilliseconds) < 300.0) )
                {
                    // Might be a click in the module browser not a drag so just ignore it (no capture).
                    CaptureMouse();
                    // The capture is taken back so that the next left-button release still ends
                    // the pending drag.
                    return;
                }

                this.Cursor = null;

                // DropModule inserts the module only when a document view is under the pointer.
                DropModule(draggingNewModuleId);
            }
        }

        /// <summary>
        /// Matches InvokeMethod so that the dispatcher can call it with a message and flags.
        /// </summary>
        public delegate void InvokeDelegate(String msg, int flags);

        // When IDpObject needs to display an error to the user
        // Best to call this from a background thread
        public void InvokeMethod(String msg, int flags)
        {
            // Must run on the UI thread; DeferredMessageBox gets it there.
            MessageBox.Show(this, msg);
        }

        // C++ alert
        private void DeferredMessageBox(object sender, MessageBoxEventArgs args)
        {
            // BeginInvoke queues the box at Send, the highest dispatcher priority, and returns
            // without waiting. The raising thread is therefore not blocked while the box is open.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                new InvokeDelegate(this.InvokeMethod), args.text, args.flags);
        }

        // Refresh the properties pane when the module it shows has changed.
        public void OnPropertiesInvalidated(CugViewModel datacontext)
        {
            // Only the module currently shown in the pane is refreshed.
            if (this.modulePropertyPane.DataContext != datacontext)
                return;

            // Clearing first is needed because ShowProperties ignores a request for the context it
            // already shows. The pair of calls forces both item views to be rebuilt.
            this.ShowProperties(null);
            this.ShowProperties(datacontext);
        }

        /// <summary>
        /// Sets the module shown in the properties pane; null empties it. Nothing is rebuilt when
        /// the same context is already shown.
        /// </summary>
        public void ShowProperties(CugViewModel datacontext)
        {
            if (this.modulePropertyPane.DataContext == datacontext)
                return;

            this.modulePropertyPane.DataContext = datacontext;
            if (datacontext != null)
            {
                // A new view is made over the module's own collections each time, so collection
                // changes still pass through the filters.
                var pssView = new ListCollectionView(datacontext.Plugs_);
                pssView.Filter = PropertiesPaneHelper.FilterPropertyPlugs;
                this.modulePropertyPane.ModulePlugs.ItemsSource = pssView;

                var paraView = new ListCollectionView(datacontext.Parameters);
                paraView.Filter = PropertiesPaneHelper.FilterParameters;
                // Parameters are listed in ascending order by Name; plugs keep their collection
                // order.
                paraView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                this.modulePropertyPane.ModuleParameters.ItemsSource = paraView;
            }
            else
            {
                // With no module, both lists are detached so the pane shows nothing.
                this.modulePropertyPane.ModulePlugs.ItemsSource = null;
                this.modulePropertyPane.ModuleParameters.ItemsSource = null;
            }
        }


        #region TopLevelCommandHandlers

        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The properties pane is cleared before the document is replaced.
            this.ShowProperties(null);

            // New File
            Mouse.OverrideCursor = Cursors.Wait;
            // The wait cursor overrides every element's cursor until it is reset to null.
            applicationViewModel.OnFileNew();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Opens a document and, only on success, records its folder, shows any comment stored with
        /// it, and starts the engine if the document asks to play on startup.
        /// </summary>
        private void OpenFile(String filename)
        {
            // The pane is detached before the old document goes away.
            this.ShowProperties(null);

            if (applicationViewModel.OpenDocumentFile(filename))
            {
                saveDocumentLocation = Path.GetDirectoryName(filename);

                // Comment on load?
                String comment = applicationViewModel.GetOpenComment();
                // A comment is shown only when the view model returns a non-empty one.
                if (comment.Count() > 0)
                    MessageBox.Show(comment);

                // Play at launch
                if (applicationViewModel.PlayOnStartup())
                {
                    applicationViewModel.EngineRunning = true;
                }
            }
        }

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A standard open dialog that starts in the last-used folder.
            var win = new Microsoft.Win32.OpenFileDialog();

            win.InitialDirectory = saveDocumentLocation;

            win.DefaultExt = ".synthedit"; // Default file extension
            // Each filter is a display text and a pattern list joined by '|'. The next line adds a
            // second pair for backup files.
            win.Filter = "SynthEdit projects (.se1)|*.se1;*.synthedit"; // Filter files by extension

            win.Filter = win.Filter + @"|SynthEdit Backups (*.se1backup)|*.se1backup";

            if (win.ShowDialog() == true)
            {
                String filename = win.FileName;
                saveDocumentLocation = Path.GetDirectoryName(win.FileName);
                // The file joins the recent list before the open is tried, so it is listed even if
                // opening fails.
                this.AddRecentFile(filename);
                this.OpenFile(filename);
            }
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowProperties(null);
            // The result is not used here, whereas in MainWindow_Closing a true result cancels the
            // close.
            applicationViewModel.DoFileClose();
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // An empty name means the document has never been saved, so the command falls back to
            // Save As.
            if (applicationViewModel.GetFileName() == "")
            {
                this.SaveAs_Executed(sender, e);
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Wait;
                String filename = applicationViewModel.Save();
                Mouse.OverrideCursor = null;
                // The recent list is updated only when Save returns a non-empty name.
                if (filename != "")
                    AddRecentFile(filename);
            }
        }

        private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var win = new SaveFileDialog();
            // The suggested name is the current file name without its extension, or "Project" for
            // a new document.
            win.FileName = Path.GetFileNameWithoutExtension(applicationViewModel.GetFileName());
            if (win.FileName == "")
                win.FileName = "Project";
            win.InitialDirectory = saveDocumentLocation;

            win.DefaultExt = ".synthedit"; // Default file extension
            // The .synthedit pair comes first, so it is the dialog's default choice; .se1 can be
            // picked as the second.
            win.Filter = "SynthEdit projects (.synthedit)|*.synthedit"; // Filter files by extension
            win.Filter = win.Filter + "|SynthEdit projects (*.se1)|*.se1";

            if (win.ShowDialog() == true)
            {
                String filename = win.FileName;
                saveDocumentLocation = Path.GetDirectoryName(win.FileName);
                // As with opening, the file is listed before the save is attempted.
                this.AddRecentFile(filename);
                Mouse.OverrideCursor = Cursors.Wait;
                applicationViewModel.SaveAs(filename);
                Mouse.OverrideCursor = null;
            }

        }

        private void HelpAbout_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            String vers;
            String year;
            {
                String version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                String short_version = version.Substring(0, version.IndexOf(".", 5));  // Should be MMMM.YYYY
                year = short_version.Substring(0, version.IndexOf(".", 3));
                String month = short_version.Substring(version.IndexOf(".", 2) + 1);

                vers = year + " Build: " + month;
            }

            // Shown modeless with the registered user name and the module count filled in.
            dlgHelpAbout help = new dlgHelpAbout(vers, year, applicationViewModel.isStoreApp());
            help.Owner = this;
            help.UserName.Text = applicationViewModel.RegisteredUser();
            help.ModuleCount.Text = "Modules Available: " + applicationViewModel.ModuleCount().ToString();
            help.Show();
        }

        // Add file to recent files
        private void AddRecentFile(String filename)
        {
            // The newest entry is kept at the end. Removing the name and adding it again moves an
            // existing entry there, so [a, b, c] plus a becomes [b, c, a].
            Settings.recentFiles.Remove(filename);  // remove dupes
            Settings.recentFiles.Add(filename);
            if (Settings.recentFiles.Count > maxRecentFiles)
                Settings.recentFiles.RemoveAt(0);

            UpdateRecentFilesMenu();

            // Also adds the file to the shell's recent documents, passing flag value 3 with the
            // path as a UTF-16 string.
            SHAddToRecentDocs(3, filename);
        }

        // Needs call each time a file gets opened
        private void UpdateRecentFilesMenu()
        {
            // Grab and init the recent-files menu
            MenuItem menuFile = (MenuItem)this.mainMenu.Items[0];

            // Remove old the new
            int removeCount = -1;
            // The entries between the items named RecentFilesTop and RecentFilesBottom in the
            // first top-level menu are replaced. For [Open, RecentFilesTop, x, y,
            // RecentFilesBottom], removeEnd becomes 2 and removeCount 2, so x and y are removed.
            // Without RecentFilesTop nothing is removed and the entries go in at index 0.
            int removeEnd = 0;
            int clcount = 0;
            foreach (var mobj in menuFile.Items)
            {
                var item = mobj as FrameworkElement;
                if (item.Name == "RecentFilesBottom")
                    break;
                if (removeCount >= 0)
                    removeCount++;
                if (item.Name == "RecentFilesTop")
                {
                    removeCount = 0;
                    removeEnd = clcount + 1;
                }
                clcount++;
            }

            // Removing at the same index each time takes out consecutive items, because the ones
            // after them shift down.
            for (int i = 0; i < removeCount; i++)
                menuFile.Items.RemoveAt(removeEnd);

            int insertIdx = removeEnd;
            foreach (var recentFile in Settings.recentFiles)
            {
                MenuItem mi = new MenuItem();
                mi.Header = recentFile;
                // Every entry is inserted at the same index, so later ones land above earlier ones
                // and the menu shows the newest file first.
                menuFile.Items.Insert(insertIdx, mi);
                mi.Click += OpenRecentDocument;
            }
        }



        /// <summary>
        /// A recent-file item's Header holds the full path. The file is opened and then moved to
        /// the end of the list, which also rebuilds the menu.
        /// </summary>
        private void OpenRecentDocument(object sender, RoutedEventArgs args)
        {
            var item = sender as MenuItem;

            this.OpenFile(item.Header as String);
            this.AddRecentFile(item.Header as String);
        }

        private void ReloadCurrentProject()
        {
            // Close_Executed does not use its arguments, so nulls are passed.
            this.Close_Executed(null, null);

            // Reopens the last recent entry, which AddRecentFile makes the most recently opened or
            // saved file.
            if (Settings.recentFiles.Count > 0)
                OpenFile(Settings.recentFiles.Last());
        }

        private void SaveAsVst_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            String presetsFolder = "";
            // Export type 0 with no presets folder.
            if (applicationViewModel.ExportAsPlugin(0, presetsFolder)) // auto
            {
                // After a successful export the project is reloaded at Background priority, which
                // runs after the current command and any pending rendering.
                this.Dispatcher.BeginInvoke(new Action(this.ReloadCurrentProject), DispatcherPriority.Background);
            }
            Mouse.OverrideCursor = null;
        }

        private void Properties_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.DocumentProperties();
        }

        private void Exit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region EditCommandHandlers

        /// <summary>
        /// Edit commands pass this handle to the view model unchecked; only DropModuleInCurrent
        /// skips a zero handle.
        /// </summary>
        private IntPtr CurrentFrame()
        {
            return DocumentPane.GetFrame();
        }

        public void DropModule(String uniqueid)
        {
            Point p = new Point();
            // Fills p with the pointer position and returns the view under it, or IntPtr.Zero when
            // there is none.
            IntPtr view = DocumentPane.GetViewUnderMouse(ref p);
            if (view != IntPtr.Zero)
            {
                // Screen DPI adjustment
                PresentationSource presentationSource = PresentationSource.FromVisual(this);
                // The device-independent-to-device factors are passed along with p (both 1.0 at 96
                // DPI), and the frame that received the module is then activated.
                double dpiXadjust = presentationSource.CompositionTarget.TransformToDevice.M11;
                double dpiYadjust = presentationSource.CompositionTarget.TransformToDevice.M22;

                applicationViewModel.InsertModule(view, uniqueid, p, dpiXadjust, dpiYadjust);
                applicationViewModel.ActivateFrameWindow(view);
            }
        }

        public void DropModuleInCurrent(String uniqueid)
        {
            IntPtr frameW = CurrentFrame();
            if (frameW != IntPtr.Zero)
            {
                // Passes (-1, -1) instead of a pointer position, with unit scale factors.
                applicationViewModel.InsertModule(frameW, uniqueid, new Point(-1, -1), 1.0, 1.0);
            }
        }

        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditUndo(CurrentFrame());
        }

        private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditRedo(CurrentFrame());
        }

        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditCut(CurrentFrame());
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditCopy(CurrentFrame());
        }

        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditPaste(CurrentFrame());
        }

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditDelete(CurrentFrame());
        }

        private void Find_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens a modal replace dialog with handle -1 and an empty module id. It is
            // independent of currentDialog, so both kinds can exist.
            ReplaceDialog wind = new ReplaceDialog(this.applicationViewModel, -1, "");
            wind.Owner = this;			// so it centers on the owner
            wind.ShowDialog();
        }

        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditSelectAll(CurrentFrame());
        }

        private void EditToFront_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditToFront(CurrentFrame());
        }

        private void EditToBack_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditToBack(CurrentFrame());
        }

        private void EditContain_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditContain(CurrentFrame());
        }

        private void EditPreferences_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EditPreferences();
        }

        private void EditRescanModules_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.RescanModules();
        }

        private void EditSnapToGrid_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Assigning through the property also calls SetSnapEnabled on the view model. The
            // value is stored in Settings on close.
            SnapEnabled = !SnapEnabled;
        }

        /// <summary>
        /// The power button follows EngineRunning through its binding, so these commands and the
        /// button stay in step.
        /// </summary>
        private void AudioStart_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EngineRunning = true;
        }

        private void AudioStop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EngineRunning = false;
        }

        private void ToggleAudioStart_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.EngineRunning = !applicationViewModel.EngineRunning;
        }

        #endregion

        private void DisplayPrivacyPolicy_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.DisplayPrivacyPolicy();
        }

        // First chance to abort closing
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Hide properties window
            this.ShowProperties(null);	// detach properties window

            // A true result from DoFileClose cancels the window close and leaves all handlers and
            // the view model in place.
            if (applicationViewModel.DoFileClose())
            {
                e.Cancel = true;
                return;
            }

            // Kill event handlers
            applicationViewModel.DoDeferredMessageBox -= DeferredMessageBox;
            // Handlers and the timer tick are detached before the view model is set to null, so no
            // callback can reach the null field.
            applicationViewModel.DoReplaceModuleEvent -= ReplaceModuleDialog;
            applicationViewModel.DoUpdatePresetBrowserEvent -= UpdatePresetBrowser;
            applicationViewModel.DoDragNewModuleEvent -= DragNewModule;
            applicationViewModel.PropertyChanged -= ApplicationViewModel_PropertyChanged;
            dispatcherTimer.Tick -= dispatcherTimer_Tick;
            // CheckBox.IsCheckedProperty is the ToggleButton property bound in WindowOnLoaded,
            // reached through a derived class.
            BindingOperations.ClearBinding(PowerButton, CheckBox.IsCheckedProperty);

            // Save Window location
            Settings.SnapEnabled = SnapEnabled;
            // SnapEnabled and the geometry are read while the window still exists.
            Settings.WindowTop = this.Top;
            Settings.WindowLeft = this.Left;
            Settings.WindowWidth = this.Width;
            Settings.WindowHeight = this.Height;
            // Maximized is stored as 1 and Normal as 0. A minimized window leaves the stored value
            // unchanged.
            if (WindowState == System.Windows.WindowState.Maximized)
                Settings.WindowState = 1;
            else if (WindowState == System.Windows.WindowState.Normal)
                Settings.WindowState = (int)System.Windows.WindowState.Normal;

            // Lets the next start detect a version change and rescan modules.
            Settings.ProgramVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Quiet runs never write settings.
            if (quiet == false)
                Settings.Save();
            e.Cancel = false; // continue close.

            applicationViewModel.OnExit();
            // After this, handlers and the SnapEnabled setter would dereference null, which is why
            // everything is detached first.
            applicationViewModel = null;
        }


        #region IMainWindow Members

        /// <summary>
        /// The extra arguments are given in top, left, bottom, right order.
        /// </summary>
        public void AddView(IntPtr fw, Int32 t, Int32 l, Int32 b, Int32 r)
        {
            DocumentPane.AddView(fw, t, l, b, r);
        }

        public void CloseAllViews()
        {
            DocumentPane.closeWindows();
        }

        public void UnloadAllViews()
        {
            DocumentPane.UnloadAllViews();
        }

        public void ReloadAllViews()
        {
            DocumentPane.ReloadAllViews();
        }

        public bool ViewToFront(int objectHandle, int view_flag)
        {
            return DocumentPane.ViewToFront(objectHandle, view_flag);
        }

        public int closeExcessWindows()
        {
            return DocumentPane.closeExcessWindows();
        }

        public IntPtr MainWindowHandle()
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the native window has been created.
            var w = new System.Windows.Interop.WindowInteropHelper(this);
            return w.Handle;
        }

        #endregion

        /// <summary>
        /// These wrappers read and write the dependency properties. Bindings use the dependency
        /// properties directly and skip the wrappers.
        /// </summary>
        public bool CanUndo
        {
            get { return (bool)GetValue(CanUndoProperty); }
            set { SetValue(CanUndoProperty, value); }
        }

        public bool CanEditModule
        {
            get { return (bool)GetValue(CanEditModuleProperty); }
            set { SetValue(CanEditModuleProperty, value); }
        }

        public bool CanRedo
        {
            get { return (bool)GetValue(CanRedoProperty); }
            set { SetValue(CanRedoProperty, value); }
        }

        public String UndoMenuText
        {
            get { return (String)GetValue(UndoMenuTextProperty); }
            set { SetValue(UndoMenuTextProperty, value); }
        }

        public String RedoMenuText
        {
            get { return (String)GetValue(RedoMenuTextProperty); }
            set { SetValue(RedoMenuTextProperty, value); }
        }

        public bool SnapEnabled
        {
            get { return (bool)GetValue(SnapEnabledProperty); }
            // Only code that assigns this property informs the view model. A binding that sets
            // SnapEnabledProperty directly does not call SetSnapEnabled.
            set { SetValue(SnapEnabledProperty, value); applicationViewModel.SetSnapEnabled(value); }
        }

        /// <summary>
        /// Sets all four undo and redo properties in one call, so menu state and text change
        /// together.
        /// </summary>
        public void UpdateUndoMenus(bool p_CanUndo, bool p_CanRedo, String undo_description, String redo_description)
        {
            CanUndo = p_CanUndo;
            CanRedo = p_CanRedo;
            UndoMenuText = undo_description;
            RedoMenuText = redo_description;
        }

        public void UpdateEditMenus(bool p_CanEdit)
        {
            CanEditModule = p_CanEdit;
        }

        /// <summary>
        /// Passes a web address to Process.Start to open it.
        /// </summary>
        private void OnlineQA_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.vendor-site.example/qa/");
        }

        private void OnlineNews_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://groups.io/g/user-group");
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Looks for the help file next to the executable, then three folders up from it. If
            // neither exists, nothing happens.
            var path = AppDomain.CurrentDomain.BaseDirectory + "synthedit.chm";
            if (File.Exists(path))
            {
                System.Diagnostics.Process.Start(path);
                return;
            }
            var path2 = AppDomain.CurrentDomain.BaseDirectory + @"..\..\..\synthedit.chm";
            if (File.Exists(path2))
            {
                System.Diagnostics.Process.Start(path2);
            }
        }

        private bool isSkinImageFile(string extension)
        {
            // The extension is compared without a dot and case-sensitively, so "png" matches but
            // ".png" and "PNG" do not.
            return (extension == "bmp") || (extension == "png") || (extension == "jpg") || (extension == "svg");
        }

        /// <summary>
        /// Shows an open or save dialog for one extension and returns true when a file was chosen.
        /// filename is in/out: the incoming name picks the starting folder, and the chosen path
        /// comes back relative to the search folder when it lies inside it. On cancel, filename
        /// keeps only the slash-to-backslash change.
        /// </summary>
        public bool FileDialog(bool isOpenDialog, String extension, ref String filename)
        {
            Microsoft.Win32.FileDialog win;
            if (isOpenDialog)
            {
                // Turning off CheckFileExists lets the open dialog return a name that does not
                // exist yet.
                win = new Microsoft.Win32.OpenFileDialog();
                ((OpenFileDialog)win).CheckFileExists = false;
            }
            else
                win = new Microsoft.Win32.SaveFileDialog();

            // The folder info supplies the description, the extension list and the last-used
            // folder. Its first extension is the key under which a new folder is remembered.
            folderInfo info = applicationViewModel.getFolderInfo(extension);

            win.FileName = filename;
            win.DefaultExt = extension;
            // Builds "description (*.a,*.b)|*.a;*.b|All Files (*.*)|*.*". For a description
            // "Audio" with extensions wav and aiff, that gives "Audio
            // (*.wav,*.aiff)|*.wav;*.aiff|All Files (*.*)|*.*".
            string file_filter = string.Format("{0} (", info.description, info.extensions[0]);

            bool notfirst = false;
            foreach (var e in info.extensions)
            {
                if (notfirst) file_filter = file_filter + ",";
                notfirst = true;
                file_filter = file_filter + string.Format("*.{0}", e);
            }

            // Commas separate the patterns in the display text; semicolons separate them in the
            // pattern list that follows.
            file_filter = file_filter + ")|";
            notfirst = false;
            foreach (var e in info.extensions)
            {
                if (notfirst) file_filter = file_filter + ";";
                notfirst = true;
                file_filter = file_filter + string.Format("*.{0}", e);
            }

            file_filter = file_filter + "|All Files (*.*)|*.*";

            win.Filter = file_filter; // Filter files by extension

            // make relative path full.
            filename = filename.Replace('/', '\\'); // because RTF
            // folder is everything before the last backslash, so "knobs/big.png" gives "knobs",
            // and a bare "big.png" gives "".
            string folder = "";
            var i = filename.LastIndexOf('\\');
            if (i > -1)
            {
                folder = filename.Substring(0, i);
            }
            // The trailing backslash lets the prefix checks below strip the separator along with
            // the folder.
            var skins_folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "SynthEdit Projects", "skins") + '\\';
            string search_path;
            // Skin images are searched in the shared skins folder, and other types in the view
            // model's default path for that extension.
            if (isSkinImageFile(extension))
            {
                search_path = skins_folder;
            }
            else
            {
                search_path = applicationViewModel.getDefaultPath(extension);
            }

            // fill dialog path
            if (filename == "")
                folder = info.current_folder;
            else if (folder.IndexOf(':') < 0)
            {
                // Reached only for a non-empty name whose folder has no ':'. An empty name instead
                // starts in info.current_folder, and a folder with a drive colon is used
                // unchanged. A relative skin folder goes under "default", so "knobs" becomes skins
                // folder + "default\knobs".
                if (isSkinImageFile(extension))
                {
                    folder = Path.Combine("default", folder);
                }

                folder = Path.Combine(search_path, folder);
            }

            // Must do this or the dialog gets totally screwed
            if (Directory.Exists(folder))
            {
                // InitialDirectory is set only when the computed folder exists.
                win.InitialDirectory = folder;
            }

            if (win.ShowDialog() == true)
            {
                filename = win.FileName;
                // The chosen folder is remembered for the next dialog of the same type.
                applicationViewModel.setFolderInfoCurrent(info.extensions[0], Path.GetDirectoryName(filename)); // remember last folder

                // Paths inside search_path are made relative, using a case-insensitive prefix
                // match. Paths outside it are returned in full.
                if (search_path.Length <= filename.Length && String.Compare(search_path, filename.Substring(0, search_path.Length), true) == 0)
                {
                    if (isSkinImageFile(extension))
                    {
                        // This inner check is case-sensitive, unlike the outer one.
                        if (filename.StartsWith(skins_folder))
                        {
                            // Strips the skins folder and then the first folder name after it. For
                            // example, skins folder + "dark\knob.png" becomes "knob.png".
                            filename = filename.Substring(skins_folder.Length);
                            // trim off skin name
                            var backslash = filename.IndexOf('\\');
                            if (backslash > -1)
                            {
                                filename = filename.Substring(backslash + 1);
                            }
                        }
                    }
                    else
                    {
                        // For example, with search_path "D:\Lib\", "D:\Lib\sub\a.wav" becomes
                        // "sub\a.wav".
                        filename = filename.Substring(search_path.Length);
                    }
                }

                // Removes any leading backslashes left over from making the path relative.
                filename = filename.TrimStart('\\');

                return true;
            }

            return false;
        }

        private void ImportPrefab_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.ImportPrefab(CurrentFrame());
        }

        private void ExportJuce_Executed(Object sender, ExecutedRoutedEventArgs e)
        {
            // Export type 4 with no presets folder, followed by the same deferred reload as the
            // other plugin export.
            if (applicationViewModel.ExportAsPlugin(4, "")) // juce
            {
                this.Dispatcher.BeginInvoke(new Action(this.ReloadCurrentProject), DispatcherPriority.Background);
            }

        }

        private void PresetList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes the index as it is, which is -1 when nothing is selected.
            applicationViewModel.setPreset(PresetList.SelectedIndex);
        }

        private void PresetPrev_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the first preset; setting the index raises SelectionChanged, which applies
            // the preset.
            if (PresetList.SelectedIndex > 0)
                PresetList.SelectedIndex = PresetList.SelectedIndex - 1;
        }

        private void PresetNext_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last preset; with 5 items, the index never goes past 4.
            if (PresetList.SelectedIndex < PresetList.Items.Count - 1)
                PresetList.SelectedIndex = PresetList.SelectedIndex + 1;
        }

        private void PresetList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return saves the combo box text as the new name of the selected preset, in both
                // the view model and the local list.
                if (PresetList.SelectedIndex >= 0)
                {
                    // The index is saved first and set again after the entry is replaced, so the
                    // same preset stays selected.
                    int handle = PresetList.SelectedIndex;
                    applicationViewModel.setPresetName(handle, PresetList.Text);
                    presetNames[handle] = PresetList.Text;
                    PresetList.SelectedIndex = handle;
                    e.Handled = true;
                }
                // Focus leaves the combo box on every Return, even when nothing is selected.
                Keyboard.ClearFocus();
            }
        }

        private void AnalyseCancellation_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            applicationViewModel.AnalyseCancellation();
        }

        private void browserFilterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The filter is updated on every change to the text.
            applicationViewModel.setModuleBrowserFilter(browserFilterText.Text);
        }

        private void Button_Clear_Filter(object sender, RoutedEventArgs e)
        {
            browserFilterText.Text = String.Empty;
            // Sends the empty filter explicitly, even when the box was already empty and
            // TextChanged did not fire.
            applicationViewModel.setModuleBrowserFilter("");
        }
    }
}
