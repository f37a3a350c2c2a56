using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AppearanceElementsApp.Business.Services.App;
using Newtonsoft.Json;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Business.Services.Plot3D;

/// <summary>
/// The 3D plot's last-used view per key, remembered to a file so a plot opens as it was
/// last left, also on the next run.
/// </summary>
public static class Plot3DViewStateStore
{
	private static readonly object Sync = new();
	private static readonly TimeSpan SaveDelay = TimeSpan.FromSeconds(1);
	private static Dictionary<string, Plot3DViewState> _states;
	private static Timer _saveTimer;
	private static bool _dirty;

	private static string FilePath => Path.Combine(AppService.SettingsPath, "plot3d-view-states.json");

	static Plot3DViewStateStore()
	{
		AppDomain.CurrentDomain.ProcessExit += (_, _) => Flush();
	}

	/// <summary>The plot's last view for this key, or null when there is none recorded.</summary>
	public static Plot3DViewState Get(string key)
	{
		lock (Sync)
			return Load().TryGetValue(key, out Plot3DViewState state) ? state : null;
	}

	/// <summary>
	/// Records the plot's view for this key. Saving follows after a delay, so dragging the
	/// plot around writes the file once rather than with every drag step.
	/// </summary>
	public static void Set(string key, Plot3DViewState state)
	{
		lock (Sync)
		{
			Dictionary<string, Plot3DViewState> states = Load();
			// An unchanged view neither marks the store dirty nor restarts the save delay.
			if (states.TryGetValue(key, out Plot3DViewState current) && current == state)
				return;

			states[key] = state;
			_dirty = true;

			// The timer is created stopped and only fires once it is started by Change.
			_saveTimer ??= new Timer(_ => Flush(), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
			// Each change pushes the write one second further out, so steps arriving every 100 ms
			// during a drag write the file only once, 1 s after the last one.
			_saveTimer.Change(SaveDelay, Timeout.InfiniteTimeSpan);
		}
	}

	/// <summary>Saves any unsaved change now; also what application exit runs.</summary>
	public static void Flush()
	{
		string json;
		lock (Sync)
		{
			if (!_dirty || _states is null)
				return;

			// Serialised under the lock, so a Set arriving while writing is saved too.
			json = JsonConvert.SerializeObject(_states, Formatting.Indented);
			// Cleared before writing, so a failed write is only logged and waits for the next Set.
			_dirty = false;
		}

		try
		{
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path)!);

			string temp = path + ".tmp";
			File.WriteAllText(temp, json);
			// The full text goes to a temporary file first and is then moved over the target, so
			// the previous file is only replaced by a completely written one.
			File.Move(temp, path, overwrite: true);
		}
		catch (Exception e)
		{
			RLog.Warning(e, "Saving the 3D plot view states failed.");
		}
	}

	/// <summary>
	/// Called only while holding Sync.
	/// </summary>
	private static Dictionary<string, Plot3DViewState> Load()
	{
		if (_states is not null)
			return _states;

		try
		{
			string path = FilePath;
			if (File.Exists(path))
				_states = JsonConvert.DeserializeObject<Dictionary<string, Plot3DViewState>>(File.ReadAllText(path));
		}
		catch (Exception e)
		{
			RLog.Warning(e, "Reading the 3D plot view states failed; starting with the default view.");
		}

		// A missing or unreadable file, or one holding JSON null, yields an empty store.
		return _states ??= new Dictionary<string, Plot3DViewState>();
	}
}
