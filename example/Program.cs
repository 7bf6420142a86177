using System;
using UnityEngine;

// Builds the scene, then runs typed commands (one a line) until quit, end of input or Application.Quit.
public static class Program
{
	static void Main(string[] args)
	{
		string url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PROGRAM_API_BASE_URL");
		Host.Build(string.IsNullOrEmpty(url) ? null : url);
		string line;
		while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			if (Console.IsInputRedirected) Console.WriteLine("> " + line);
			Host.Execute(line);
		}
	}
}
