/*
 * Drives ApplicationViewModel against a FakeMainWindow: opening and saving documents, replacing,
 * inserting and deleting modules, preset browser updates, the EngineRunning property and
 * registration. The constructor subscribes to DoUpdatePresetBrowserEvent, which passes the preset
 * names as its sender and the current index in ModuleEventArgs.handle. The presets field stays
 * null until the first OnTimer raises that event. Document reads the private container by
 * reflection to check which modules the open document holds. The assembly disables parallel tests,
 * because one test changes the process's current directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using SynthEditCli;
using SynthEditWpf;
using Xunit;

public class ApplicationViewModelTests
{
	private readonly FakeMainWindow window = new FakeMainWindow();
	private readonly ApplicationViewModel app;
	private List<string> presets;
	/// <summary>
	/// Starts at -1, so an update that reports index 0 can be told apart from no update.
	/// </summary>
	private int currentPreset = -1;

	public ApplicationViewModelTests()
	{
		app = new ApplicationViewModel(window);
		app.DoUpdatePresetBrowserEvent += (sender, e) => {
			presets = (List<string>)sender;
			currentPreset = ((ModuleEventArgs)e).handle;
		};
	}

	private ContainerViewModel Document()
	{
		// This ties the tests to the private field name mainContainer_. If the field is renamed,
		// GetField returns null and every caller fails with a NullReferenceException.
		return (ContainerViewModel)typeof(ApplicationViewModel).GetField("mainContainer_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
	}

	[Fact]
	public void SavedDocumentOpensAgainWithItsNameCommentPresetsAndModules()
	{
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		string first = Path.Combine(folder, "first.synthedit");
		string second = Path.Combine(folder, "second.synthedit");
		// Two presets, one module, a comment and the play-on-startup flag, all of which must
		// survive SaveAs to a second file.
		File.WriteAllText(first, "<Document comment=\"Play me\" playOnStartup=\"true\"><Preset name=\"Bass\" /><Preset name=\"Lead\" /><Module id=\"SE Oscillator\" /></Document>");

		Assert.True(app.OpenDocumentFile(first));
		Assert.Equal(second, app.SaveAs(second));
		// Resetting to an empty name and 128 default presets proves that the later values come
		// from reopening the saved file, not from leftover state.
		app.OnFileNew();
		app.OnTimer();
		Assert.Equal("", app.GetFileName());
		Assert.Equal(128, presets.Count);
		Assert.True(app.OpenDocumentFile(second));
		app.OnTimer();

		Assert.Equal(second, app.GetFileName());
		Assert.Equal("Play me", app.GetOpenComment());
		Assert.True(app.PlayOnStartup());
		Assert.Equal(new[] { "Bass", "Lead" }, presets);
		Assert.Single(Document().children_);
		Directory.Delete(folder, true);
	}

	[Fact]
	public void ModuleMadeFromItsSemDescriptionKeepsItsEditsThroughSaveAndOpen()
	{
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		string current = Directory.GetCurrentDirectory();
		Directory.CreateDirectory(folder);
		Directory.SetCurrentDirectory(folder); // Mono's CommonDocuments is "": the modules folder is under the current one
		try {
			string sem = Path.Combine(app.getDefaultPath("sem"), "Delay2.sem");
			Directory.CreateDirectory(app.getDefaultPath("sem"));
			File.WriteAllText(sem, "<Module><Plug name=\"Shape\" default=\"Saw\" enumList=\"Sine,Saw,Square\" visible=\"true\" /><Plug name=\"Signal Out\" />"
				+ "<Parameter name=\"Gain\" datatype=\"3\" value=\"0.5\" hostControl=\"true\" private=\"false\" /></Module>");

			// Builds the module from the Delay2.sem written above and shows it, so window.Shown
			// carries its plugs and parameters.
			app.ReplaceModule(-1, "Delay2");
			// Of the two plugs, only Shape passes the filter. Signal Out, which has no visible
			// attribute, is later checked as hidden.
			PlugViewModel shape = Assert.Single(window.Shown.Plugs, PropertiesPaneHelper.FilterPropertyPlugs);
			ParameterViewModel gain = Assert.Single(window.Shown.Parameters, PropertiesPaneHelper.FilterParameters);
			Assert.Equal(new[] { "Shape", "Saw", "Gain" }, new[] { shape.Name, shape.DefaultValue, gain.Name });
			Assert.Equal(0.5, gain.ValueDouble);
			shape.DefaultValue = "Square";
			gain.ValueDouble = 0.25;
			// The relative path resolves inside the temporary working folder, which is removed in
			// finally.
			Assert.Equal("saved.synthedit", app.SaveAs("saved.synthedit"));
			// With the description gone, the reopened module must get its plugs, edited default
			// and parameter value from the saved document alone.
			File.Delete(sem);
			Assert.True(app.OpenDocumentFile("saved.synthedit"));

			CugViewModel module = (CugViewModel)Assert.Single(Document().children_);
			Assert.Equal(new[] { "Shape", "Signal Out" }, module.Plugs.Select(p => p.Name));
			Assert.Equal("Square", module.Plugs[0].DefaultValue);
			Assert.False(module.Plugs[1].isVisibleInPropertiesPane);
			Assert.Equal(0.25, Assert.Single(module.Parameters, PropertiesPaneHelper.FilterParameters).ValueDouble);
		} finally {
			// Runs even when an assertion fails, so later tests never keep a deleted folder as
			// their working directory.
			Directory.SetCurrentDirectory(current);
			Directory.Delete(folder, true);
		}
	}

	[Fact]
	public void OpeningAMissingOrForeignFileFailsWithAMessageNamingIt()
	{
		// The random folder is never created, so neither the file nor its folder exists.
		string missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "missing.synthedit");
		string foreign = Path.GetTempFileName();
		File.WriteAllText(foreign, "<settings><a/></settings>");
		string message = null;
		// Keeps only the latest message, so each Contains check sees the message from the open
		// call just before it.
		app.DoDeferredMessageBox += (sender, e) => message = e.text;

		Assert.False(app.OpenDocumentFile(missing));
		Assert.Contains(missing, message);
		Assert.False(app.OpenDocumentFile(foreign));
		Assert.Contains(foreign, message);
		File.Delete(foreign);
	}

	[Fact]
	public void EngineRunningReadsBackAndRaisesEachChange()
	{
		var changed = new List<string>();
		app.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

		app.EngineRunning = true;
		Assert.True(app.EngineRunning);
		app.EngineRunning = false;
		Assert.False(app.EngineRunning);
		// Exactly one PropertyChanged for each assignment, both named EngineRunning. Any extra
		// name raised alongside would fail this.
		Assert.Equal(new[] { "EngineRunning", "EngineRunning" }, changed);
	}

	[Fact]
	public void PresetsReachTheBrowserOnTheTimerWithRenamesAndTheCurrentIndex()
	{
		// The constructor alone raises no preset update.
		Assert.Null(presets);
		app.OnTimer();
		Assert.Equal(128, presets.Count);
		Assert.Equal(0, currentPreset);

		app.setPreset(2);
		app.setPresetName(2, "Lead");
		// Both the rename and the new current index are checked only after this OnTimer, which
		// brings them to the browser in a single event.
		app.OnTimer();

		Assert.Equal("Lead", presets[2]);
		Assert.Equal(2, currentPreset);
	}

	[Fact]
	public void InsertedModuleIsShownAndEditableUntilDeleted()
	{
		app.InsertModule(IntPtr.Zero, "SE Oscillator", new Point(-1, -1), 1.0, 1.0);
		// The inserted module must be both the document's only child and the one whose properties
		// the window shows, with the edit menus enabled.
		Assert.Same(Assert.Single(Document().children_), window.Shown);
		Assert.True(window.CanEdit);

		// Deleting removes the child, clears the shown properties and disables the edit menus.
		app.EditDelete(IntPtr.Zero);
		Assert.Null(window.Shown);
		Assert.False(window.CanEdit);
		Assert.Empty(Document().children_);
	}

	[Fact]
	public void RegistrationStaysRefused()
	{
		// Even after a temporary registration, the app still reports itself as unregistered.
		app.setTemporaryRegistration("Some User", "registration.txt");

		Assert.False(app.IsRegisteredVersion);
		Assert.Equal("Unregistered", app.RegisteredUser());
		Assert.False(app.isStoreApp());
	}
}
