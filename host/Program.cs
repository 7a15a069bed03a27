// The host program: starts the player loop on scene 0 and plays it from standard input;
// Debug output goes to standard output. It ends at `quit`, at the end of input or at Application.Quit.
using System;
using UnityEngine;

static class Program
{
	static void Main()
	{
		Engine.Start(0);
		string line;
		while ((line = Console.ReadLine()) != null && Commands.Run(line, Console.Out)) { }
	}
}
