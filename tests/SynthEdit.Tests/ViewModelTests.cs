/*
 * Tests the managed view models over native documents: parameters, plugs, modules and containers.
 * NewModule constructs a native CDocOb in zeroed native memory from OtherModule.New, and the other
 * test files use it too. Each test wraps native objects in view models, then changes them through
 * view-model setters or native calls. It checks the read-back values and the exact order of
 * PropertyChanged names. Two tests first create an ApplicationViewModel over a FakeMainWindow,
 * then check which modules that window was told to show or invalidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SynthEditCli;
using Xunit;

public unsafe class ViewModelTests
{
	internal static CDocOb* NewModule()
	{
		return OtherModule.CDocOb_Construct(OtherModule.New<CDocOb>(), "SE Test", 1);
	}

	[Fact]
	public void ParameterGivesAndTakesEachTypedValueAndNamesHostUpdates()
	{
		CDocOb* module = NewModule();
		var changed = new List<string>();
		// Every parameter's handler adds to one shared list, so the final assertion checks the
		// order of notifications across all four parameters.
		ParameterViewModel Parameter(int datatype)
		{
			var parameter = new ParameterViewModel(OtherModule.CDocOb_AddParameter(module, datatype, datatype));
			parameter.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
			return parameter;
		}

		ParameterViewModel doubleParameter = Parameter(3);
		doubleParameter.ValueDouble = 0.25;
		doubleParameter.SetFieldString(ParameterFieldType.eName, "Gain");
		ParameterViewModel intParameter = Parameter(8);
		intParameter.ValueInt = -7;
		intParameter.RangeHiInt = 10;
		ParameterViewModel boolParameter = Parameter(4);
		boolParameter.ValueBool = true;
		ParameterViewModel textParameter = Parameter(12);
		textParameter.ValueString = "Grüße";

		Assert.Equal(0.25, doubleParameter.ValueDouble);
		Assert.Equal("Gain", doubleParameter.Name);
		Assert.Equal(-7, intParameter.ValueInt);
		Assert.True(boolParameter.ValueBool);
		Assert.Equal("Grüße", textParameter.ValueString);
		// One name per setter call, in call order, so each setter raises only its own property.
		Assert.Equal(new[] { "ValueDouble", "Name", "ValueInt", "RangeHiInt", "ValueBool", "ValueString" }, changed);
	}

	[Fact]
	public void IndexParametersNumbersPublicOnesAndShufflesMoveTheIndicesAbove()
	{
		CDocOb* module = NewModule();
		for (int i = 0; i < 4; i++) {
			OtherModule.CDocOb_AddParameter(module, i, 3);
		}
		var cug = new CugViewModel(module);
		// p comes from a second CugViewModel over the same module, yet cug's renumbering shows up
		// in p because both read the same native parameters.
		ParameterViewModel[] p = new CugViewModel(module).Parameters.ToArray();
		p[0].VstParameterIndex = 5;
		p[1].VstParameterIndex = 2;
		p[1].SetFieldBool(ParameterFieldType.ePrivate, true);
		p[2].VstParameterIndex = -1000;
		p[3].VstParameterIndex = 0;

		// p[0] goes from 5 to 1, the private p[1] from 2 to -1, and p[2] keeps -1000 while p[3]
		// keeps 0.
		cug.IndexParameters(0);
		Assert.Equal(new[] { 1, -1, -1000, 0 }, p.Select(x => x.VstParameterIndex));

		cug.RefreshParameters();
		// ShuffleParametersUp(0) raises p[0] from 1 to 2 and p[3] from 0 to 1, leaving -1 and
		// -1000 alone.
		cug.ShuffleParametersUp(0);
		Assert.Equal(new[] { 2, -1, -1000, 1 }, p.Select(x => x.VstParameterIndex));
		cug.RefreshParameters();
		// ShuffleParametersDown(2) lowers only p[0] from 2 to 1. p[3] stays at 1 because it is
		// below 2.
		cug.ShuffleParametersDown(2);
		Assert.Equal(new[] { 1, -1, -1000, 1 }, p.Select(x => x.VstParameterIndex));
	}

	[Fact]
	public void PlugRaisesChangesKeepsItsDefaultThroughAnEnumListChangeAndLetsGoWhenDeleted()
	{
		// The enum list gives ids 0, 4 and 5: Saw takes its explicit 4, and Square, which has
		// none, takes the next id after it.
		IPlug* plug = OtherModule.CDocOb_AddPlug(NewModule(), "Wave", "Saw", "Sine,Saw=4,Square", true);
		var viewModel = new PlugViewModel(plug);
		var changed = new List<string>();
		viewModel.PropertyChanged += (sender, e) => {
			changed.Add(e.PropertyName);
			if (e.PropertyName == "DefaultEnumList") {
				viewModel.DefaultValue = "Sine"; // as a list box whose items change may do
			}
		};
		Assert.Equal(new[] { "Sine", "Saw", "Square" }, viewModel.DefaultEnumList.ConvertAll(e => e.Name));
		Assert.Equal(new[] { 0, 4, 5 }, viewModel.DefaultEnumList.ConvertAll(e => e.Id));

		OtherModule.IPlug_SetName(plug, "Shape");
		OtherModule.IPlug_SetDefault(plug, "Square");
		OtherModule.IPlug_SetEnumList(plug, "Sine,Square");
		Assert.Equal("Shape", viewModel.Name);
		Assert.Equal("Square", viewModel.DefaultValue);
		// The enum list change raises DefaultEnumList, whose handler sets Sine, and then one more
		// DefaultValue. The read-back default is still Square, so the plug keeps its own default.
		Assert.Equal(new[] { "Name", "DefaultValue", "DefaultEnumList", "DefaultValue", "DefaultValue" }, changed);

		// Once the native plug is deleted, the view model drops its pointer and Dispose still
		// completes.
		OtherModule.IPlug_Delete(plug);
		Assert.True(viewModel.NativePlug() == null);
		viewModel.Dispose();
	}

	[Fact]
	public void ContainerFollowsItsModulesAndTheirSelectionPlugsAndDeletion()
	{
		var window = new FakeMainWindow();
		// Kept only for its effect: the container's view models then report shown and invalidated
		// modules to this window.
		new ApplicationViewModel(window);
		CContainer* container = OtherModule.CContainer_Construct(OtherModule.New<CContainer>());
		var viewModel = new ContainerViewModel(container);

		// A native insertion alone creates the child view model and shows it.
		CDocOb* module = OtherModule.CContainer_InsertModule(container, "SE Oscillator", null);
		var child = (CugViewModel)Assert.Single(viewModel.children_);
		Assert.Same(child, window.Shown);

		// A natively added plug appears in child.Plugs and marks that module's properties as
		// invalidated.
		OtherModule.CDocOb_AddPlug(module, "Pitch", "5", "", true);
		Assert.Equal("Pitch", Assert.Single(child.Plugs).Name);
		Assert.Same(child, window.Invalidated);

		OtherModule.CContainer_DeleteModule(container, module);
		Assert.Null(window.Shown);
		Assert.Empty(viewModel.children_);
	}

	[Fact]
	public void DisposedViewModelsHearNoMoreNotifications()
	{
		var window = new FakeMainWindow();
		new ApplicationViewModel(window);
		CDocOb* module = NewModule();
		IPlug* plug = OtherModule.CDocOb_AddPlug(module, "Pitch", "5", "", true);
		var cug = new CugViewModel(module);
		PlugViewModel plugViewModel = cug.Plugs[0];
		bool raised = false;
		plugViewModel.PropertyChanged += (sender, e) => raised = true;

		// After Dispose, neither a raw notification on the module nor a native rename of its plug
		// reaches the view models: nothing is shown and the plug handler never runs.
		cug.Dispose();
		OtherModule.Notifier_Notify((Notifier*)module, 11, null);
		OtherModule.IPlug_SetName(plug, "Octave");

		Assert.Null(window.Shown);
		Assert.False(raised);
	}
}
