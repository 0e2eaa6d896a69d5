using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SaveManagerTests : IDisposable
{
	readonly string folder;

	public SaveManagerTests()
	{
		folder = TestSave.NewFolder();
	}

	public void Dispose()
	{
		TestSave.Stop();
	}

	[Fact]
	public void ValueWrittenEncryptedIsReadBackAfterRestart()
	{
		TestSave.Start();
		TestSave.Wait(() => SaveManager.Set("Moves", 42));
		TestSave.Stop();

		byte[] file = File.ReadAllBytes(Path.Combine(folder, "SaveData"));
		Assert.NotEmpty(file);
		Assert.DoesNotContain("Moves", System.Text.Encoding.ASCII.GetString(file));

		TestSave.Start();
		Assert.Equal(42, SaveManager.Get<int>("Moves", 0));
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
