using System.Linq;
using UnityEngine;
using Xunit;

// The start: the scenes that the game's start builds, played by the host's loop.
public class StartTests
{
	// Job 1: the intro plays, then the entitlement check is refused and the intro stays there.
	[Fact]
	public void IntroEndsOnNotEntitled()
	{
		World.FreshSave();
		Engine.Start(0);
		var intro = Object.FindObjectOfType<IntroControl>();
		string screen = World.Run("wait 30", "screen");
		Assert.Contains("DigitalText: NOT ENTITLED", screen);
		Color lit = intro.light[0].color, wanted = intro.colors[0];
		Assert.True(System.Math.Abs(lit.r - wanted.r) + System.Math.Abs(lit.g - wanted.g) + System.Math.Abs(lit.b - wanted.b) < 0.1f);
		Assert.True(intro.logo.material.GetColor("_Color").r > 0.9f);
		Assert.Matches("[AB]_Not entitled:", World.Log.ToString());
		World.Run("tap", "wait 30");
		Assert.Equal(0, Engine.LoadedScene);
		Assert.Contains("DigitalText: NOT ENTITLED", World.Run("screen"));
	}

	[Fact]
	public void HexGameStartsTheTutorialOnAnEmptySave()
	{
		World.Start("HexGame");
		Assert.Contains("You're just in time - the Hexoids are coming", World.Run("wait 2", "screen"));
	}

	[Fact]
	public void HexGameShowsTheLevelSelectWithAStageUnlocked()
	{
		World.Start("HexGame", ("UNLOCKED_STAGE", 2));
		string screen = World.Run("wait 5", "screen");
		Assert.Contains("Select System", screen);
		Assert.Contains(": ONE", screen);
		Assert.Contains(": THREE", screen);
	}

	// Job 13: a message line is rendered through TextCamera, fades in, stays until it is cleared,
	// fades out and is destroyed.
	[Fact]
	public void MessageLinesRenderFadeStayAndGo()
	{
		World.Start("HexGame");
		var camera = Object.FindObjectOfType<TextCamera>();
		FloatingText line = null;
		while (line == null)
		{
			Engine.Frame();
			line = Object.FindObjectsOfType<FloatingText>().FirstOrDefault();
		}
		var renderer = line.GetComponent<MeshRenderer>();
		Assert.False(renderer.enabled);
		for (int frame = 0; frame < 5 && !renderer.enabled; frame++) Engine.Frame();
		Assert.Equal(line.message, camera.textObject.text);
		Assert.Same(camera.cam.targetTexture, renderer.material.GetTexture("_MainTex"));
		Assert.True(renderer.enabled);
		float start = renderer.material.GetFloat("_CenterPoint");
		Engine.RunSeconds(line.fadeInTime);
		float shown = renderer.material.GetFloat("_CenterPoint");
		Assert.NotEqual(start, shown);
		Engine.RunSeconds(1f);
		Assert.True(renderer.enabled);
		Assert.Equal(shown, renderer.material.GetFloat("_CenterPoint"));
		line.Finish();
		Engine.RunSeconds(line.fadeOutTime + 0.1f);
		Assert.True(line == null);
	}
}
