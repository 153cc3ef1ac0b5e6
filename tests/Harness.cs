using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the example host's player afresh: engine scene and Dispatcher statics reset,
/// level "Demo" built and its first frame run.
/// </summary>
public abstract class Harness : IDisposable
{
	protected Harness()
	{
		Engine.quiet = true;
		Dispatcher.globalFirstStart = true;
		Dispatcher.globalStartCameraIndex = -1;
		Dispatcher.globalStartCameraName = string.Empty;
		Dispatcher.globalAnaglyph = false;
		Dispatcher.globalPerformanceSetting = PerformanceSettings.High;
		Dispatcher.globalLanguage = "hu";
		Dispatcher.globalMultilanguage = false;
		CameraControl.lastWindowID = -99999;
		XML.node = null;
		XML.loaded = false;
		XML.ClearLastNodeNumbers();
		Program.Setup(AppContext.BaseDirectory);
	}

	string dir;

	/// <summary>A scratch folder for the test's files, removed afterwards.</summary>
	protected string Dir { get { return dir ?? (dir = Directory.CreateTempSubdirectory("player").FullName); } }

	/// <summary>A script exception that the engine caught and logged fails the test.</summary>
	public void Dispose()
	{
		if (dir != null)
			Directory.Delete(dir, true);
		Assert.Empty(Engine.errors);
	}

	/// <summary>Runs host lines: page script, or ':' commands as the example host reads them.</summary>
	protected static void Host(params string[] lines)
	{
		foreach (var line in lines)
			Program.Run(line);
	}

	/// <summary>Page script through Dispatch; returns what OnEvalResult carried, or null.</summary>
	protected static string Eval(string code)
	{
		int before = Engine.externalEvals.Count;
		Program.Run(code);
		const string mark = "OnEvalResult(";
		var result = Engine.externalEvals.Skip(before).LastOrDefault(e => e.Contains(mark));
		return result == null ? null : result.Substring(result.IndexOf(mark) + mark.Length).TrimEnd(';', ')');
	}

	protected static bool Sent(string js) { return Engine.externalEvals.Any(e => e.Contains(js)); }

	protected static GameObject Make(string name, params Type[] components) { return new GameObject(name, components); }

	protected static Cameras Cams { get { return Dispatcher.cameras; } }
}
