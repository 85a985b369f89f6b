/*
 * Tests ApplicationSettings persistence and the PropertiesPaneHelper filters. The settings tests
 * point XDG_DATA_HOME at a fresh random temporary folder in the constructor, then restore the
 * earlier value and delete the folder in Dispose. xUnit creates a new instance for each test, so
 * every settings test reads and writes only under its own folder. The filter test builds plugs and
 * parameters on a native module from ViewModelTests.NewModule and checks which ones the properties
 * pane keeps.
 */
using System;
using System.IO;
using SynthEditCli;
using SynthEditWpf;
using Xunit;

public class ApplicationSettingsTests : IDisposable
{
	private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	/// <summary>
	/// Field initializers run before the constructor body, so this captures the caller's value,
	/// which may be null when the variable was unset, before it is replaced.
	/// </summary>
	private readonly string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

	// Mono's LocalApplicationData follows XDG_DATA_HOME
	public ApplicationSettingsTests()
	{
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
		// Guarded because a test that never saves may leave the folder uncreated, and
		// Directory.Delete throws on a missing path.
		if (Directory.Exists(folder)) {
			Directory.Delete(folder, true);
		}
	}

	[Fact]
	public void SavedSettingsLoadBack()
	{
		// In the fresh folder Load gives an empty recentFiles, since the check below expects
		// exactly the two names added here.
		ApplicationSettings settings = ApplicationSettings.Load();
		settings.WindowTop = 12;
		settings.WindowLeft = 34;
		settings.WindowWidth = 800;
		settings.WindowHeight = 600;
		settings.WindowState = 1;
		settings.SnapEnabled = false;
		settings.recentFiles.Add("first.synthedit");
		settings.recentFiles.Add("second.se1");
		settings.Save();

		ApplicationSettings loaded = ApplicationSettings.Load();
		Assert.Equal(new double[] { 12, 34, 800, 600 }, new[] { loaded.WindowTop, loaded.WindowLeft, loaded.WindowWidth, loaded.WindowHeight });
		Assert.Equal(1, loaded.WindowState);
		Assert.False(loaded.SnapEnabled);
		Assert.Equal(new[] { "first.synthedit", "second.se1" }, loaded.recentFiles);
	}

	[Fact]
	public void UnreadableSettingsGiveTheDefaults()
	{
		// Unparseable text at the place Load reads must give the defaults rather than an
		// exception.
		Directory.CreateDirectory(Path.Combine(folder, "SynthEdit"));
		File.WriteAllText(Path.Combine(folder, "SynthEdit", "settings.xml"), "not settings");

		ApplicationSettings settings = ApplicationSettings.Load();
		Assert.Equal(new double[] { 1000, 700 }, new[] { settings.WindowWidth, settings.WindowHeight });
		Assert.True(settings.SnapEnabled);
		Assert.Empty(settings.recentFiles);
		Assert.Equal("", settings.ProgramVersion);
	}
}

public unsafe class PropertiesPaneHelperTests
{
	[Fact]
	public void FiltersKeepWhatThePaneEdits()
	{
		CDocOb* module = ViewModelTests.NewModule();
		var shownPlug = new PlugViewModel(OtherModule.CDocOb_AddPlug(module, "Pitch", "5", "", true));
		var hiddenPlug = new PlugViewModel(OtherModule.CDocOb_AddPlug(module, "Signal", "", "", false));
		// Each call adds a new parameter to the same module and sets both flags, so each assertion
		// depends only on the pair passed.
		ParameterViewModel Parameter(bool isHostControl, bool isPrivate)
		{
			var parameter = new ParameterViewModel(OtherModule.CDocOb_AddParameter(module, 0, 3));
			parameter.SetFieldBool(ParameterFieldType.eFlagIsHostControl, isHostControl);
			parameter.SetFieldBool(ParameterFieldType.ePrivate, isPrivate);
			return parameter;
		}

		Assert.True(PropertiesPaneHelper.FilterPropertyPlugs(shownPlug));
		Assert.False(PropertiesPaneHelper.FilterPropertyPlugs(hiddenPlug));
		// FilterParameters keeps only a host control that is not private: (true, false) is kept,
		// while (true, true) and (false, false) are dropped.
		Assert.True(PropertiesPaneHelper.FilterParameters(Parameter(true, false)));
		Assert.False(PropertiesPaneHelper.FilterParameters(Parameter(true, true)));
		Assert.False(PropertiesPaneHelper.FilterParameters(Parameter(false, false)));
	}
}
