using System;
using UnityEngine;

/// <summary>
/// Starts the game at the start scene, or a stage alone (stage test) when a stage name is given,
/// then runs one command a line from standard input and prints what the cameras show after each.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string stage = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--screen" && i + 1 < args.Length)
			{
				string[] size = args[++i].Split('x');
				Screen.SetResolution(int.Parse(size[0]), int.Parse(size[1]), true);
			}
			else
			{
				stage = args[i];
			}
		}

		Host.Start(stage);
		Console.Write(Host.View());

		string line;
		while (!Engine.Quitting && (line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			if (!Host.Run(line))
			{
				Console.WriteLine("? " + line);
			}
			Console.Write(Host.View());
		}
		if (Engine.Quitting)
		{
			Console.WriteLine("(quit)");
		}
		Engine.Reset();
		return 0;
	}
}
