using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scenes as the program does, in a save folder of the test's own, with the
/// in-memory services (saved games, Social, achievement cache) emptied first.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string folder;

	protected GameTest()
	{
		folder = TestSave.NewFolder();
		Application.platform = RuntimePlatform.Android;
		SystemInfo.deviceModel = "Test Device";
		Screen.SetResolution(1280, 720, true);
		Clear(typeof(GooglePlayGames.PlayGamesPlatform), "savedGame", "games");
		Clear(typeof(Social), null, "achievements");
		Clear(typeof(Soomla.Store.StoreInventory), null, "balances");
		ClearAchievementCache();
	}

	/// <summary>Forgets the unlocked achievements, as a new run starts without them.</summary>
	protected static void ClearAchievementCache()
	{
		foreach (object data in ((IDictionary)Field(typeof(AchievementManager), null, "achievementData")).Values)
		{
			data.GetType().GetField("completed").SetValue(data, false);
			data.GetType().GetField("pending").SetValue(data, false);
		}
	}

	public void Dispose()
	{
		Stop();
	}

	protected static string Start(string stage = null)
	{
		Host.Start(stage);
		return Host.View();
	}

	/// <summary>Runs the commands as typed into the example; returns what the cameras show after.</summary>
	protected static string Do(params string[] commands)
	{
		foreach (string command in commands)
		{
			Assert.True(Host.Run(command), command);
		}
		return Host.View();
	}

	/// <summary>Start, then open the basics group and its first level.</summary>
	protected static string OpenLevel()
	{
		Start();
		return Do("tap Play", "tap First Nudge");
	}

	/// <summary>
	/// Ends the run as the program's end does, waits for the save thread, and forgets what was
	/// loaded, as the next run's new process would.
	/// </summary>
	protected static void Stop()
	{
		Thread thread = (Thread)Field(typeof(SaveManager), null, "thread");
		Engine.Reset();
		SaveManager.Shutdown();
		thread?.Join(10000);
		foreach (string loaded in new[] { "localLoaded", "cloudLoaded" })
		{
			typeof(SaveManager).GetField(loaded, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		}
	}

	protected static void Restart()
	{
		Stop();
		Start();
	}

	protected static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	protected static MetaPlayer Player
	{
		get { return Find<MetaManager>().GetPlayer(); }
	}

	/// <summary>Writes save values before the game starts, as an earlier run would have.</summary>
	protected static void Seed(params (string key, object value)[] values)
	{
		TestSave.Start();
		foreach ((string key, object value) in values)
		{
			TestSave.Wait(() => SaveManager.Set(key, value));
		}
		TestSave.Stop();
	}

	protected static object Field(Type type, object target, string name)
	{
		return type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	protected static void Clear(Type type, string instanceField, string dictionaryField)
	{
		object target = instanceField == null ? null : Field(type, type.GetProperty("Instance").GetValue(null), instanceField);
		((IDictionary)Field(target == null ? type : target.GetType(), target, dictionaryField)).Clear();
	}
}

/// <summary>Starts and stops SaveManager as LoadManager does, waiting for its thread.</summary>
static class TestSave
{
	static readonly byte[] salt = System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

	public static string NewFolder()
	{
		string folder = Path.Combine(Path.GetTempPath(), "savetest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		Application.persistentDataPath = folder;
		return folder;
	}

	/// <summary>Initializes and loads the local save, as LoadManager.Awake does.</summary>
	public static void Start()
	{
		SaveManager.Initialize(salt, new byte[20], new byte[20]);
		Wait(SaveManager.LoadLocal, load: true);
	}

	/// <summary>Runs the action and waits for the save (or load) it starts to complete.</summary>
	public static void Wait(Action action, bool load = false)
	{
		using (ManualResetEventSlim done = new ManualResetEventSlim())
		{
			Action<SaveManager.SaveLoadResult> handler = r => done.Set();
			if (load) SaveManager.onLoadComplete += handler; else SaveManager.onSaveComplete += handler;
			action();
			Assert.True(done.Wait(10000));
			if (load) SaveManager.onLoadComplete -= handler; else SaveManager.onSaveComplete -= handler;
		}
	}

	public static void Stop()
	{
		Thread thread = (Thread)typeof(SaveManager).GetField("thread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		SaveManager.Shutdown();
		thread?.Join(10000);
	}
}
