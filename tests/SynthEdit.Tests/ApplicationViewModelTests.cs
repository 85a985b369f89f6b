using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using Xunit;

public class ApplicationViewModelTests
{
	private readonly FakeMainWindow window = new FakeMainWindow();
	private readonly ApplicationViewModel app;
	private List<string> presets;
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
		return (ContainerViewModel)typeof(ApplicationViewModel).GetField("mainContainer_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app);
	}

	[Fact]
	public void SavedDocumentOpensAgainWithItsNameCommentPresetsAndModules()
	{
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(folder);
		string first = Path.Combine(folder, "first.synthedit");
		string second = Path.Combine(folder, "second.synthedit");
		File.WriteAllText(first, "<Document comment=\"Play me\" playOnStartup=\"true\"><Preset name=\"Bass\" /><Preset name=\"Lead\" /><Module id=\"SE Oscillator\" /></Document>");

		Assert.True(app.OpenDocumentFile(first));
		Assert.Equal(second, app.SaveAs(second));
		app.OnFileNew();
		Assert.Equal("", app.GetFileName());
		Assert.Equal(128, presets.Count);
		Assert.True(app.OpenDocumentFile(second));

		Assert.Equal(second, app.GetFileName());
		Assert.Equal("Play me", app.GetOpenComment());
		Assert.True(app.PlayOnStartup());
		Assert.Equal(new[] { "Bass", "Lead" }, presets);
		Assert.Single(Document().children_);
		Directory.Delete(folder, true);
	}

	[Fact]
	public void OpeningAMissingFileFailsWithAMessageNamingIt()
	{
		string missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "missing.synthedit");
		string message = null;
		app.DoDeferredMessageBox += (sender, e) => message = e.text;

		Assert.False(app.OpenDocumentFile(missing));
		Assert.Contains(missing, message);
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
		Assert.Equal(new[] { "EngineRunning", "EngineRunning" }, changed);
	}

	[Fact]
	public void RenamedPresetComesBackWithTheCurrentIndex()
	{
		app.setPreset(2);
		app.setPresetName(2, "Lead");

		Assert.Equal("Lead", presets[2]);
		Assert.Equal(2, currentPreset);
	}

	[Fact]
	public void InsertedModuleIsShownAndEditableUntilDeleted()
	{
		app.InsertModule(IntPtr.Zero, "SE Oscillator", new Point(-1, -1), 1.0, 1.0);
		Assert.Same(Assert.Single(Document().children_), window.Shown);
		Assert.True(window.CanEdit);

		app.EditDelete(IntPtr.Zero);
		Assert.Null(window.Shown);
		Assert.False(window.CanEdit);
		Assert.Empty(Document().children_);
	}

	[Fact]
	public void RegistrationStaysRefused()
	{
		app.setTemporaryRegistration("Some User", "registration.txt");

		Assert.False(app.IsRegisteredVersion);
		Assert.Equal("Unregistered", app.RegisteredUser());
		Assert.False(app.isStoreApp());
	}
}
