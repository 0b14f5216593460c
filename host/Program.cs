// The start: plays the Unity player's part for the game's first scene.
using System;

static class Program
{
	static int Main(string[] args)
	{
		UnityEngine.Player.Reset();
		UnityEngine.Player.RunFrames(1);
		return 0;
	}
}
