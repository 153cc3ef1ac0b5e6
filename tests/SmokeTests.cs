using UnityEngine;
using Xunit;

public class SmokeTests : Harness
{
	[Fact]
	public void PageEvaluation()
	{
		Assert.Equal("'Orbit Camera'", Eval("Dispatcher.cameras.GetActiveCameraName()"));
		Assert.Equal("0", Eval("Dispatcher.cameras.activeCameraIndex"));
		Assert.Equal("false", Eval("Dispatcher.cameras.GetAnaglyph()"));
		Assert.Null(Eval("Dispatcher.cameras.Switch(1)"));
	}
}
