using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in and the game's singletons are static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/*! Runs the game as the start does: the scene built by Scene, clicks on visible buttons, frames */
static class Play
{
	public static GameSingleton Start(int nWidth = 1280, int nHeight = 800, bool bFullScreen = false)
	{
		Scene.Build(nWidth, nHeight, bFullScreen);
		Scene.Wait(Scene.FRAME);
		return GameSingleton.Instance;
	}

	public static void Click(string sName)
	{
		Assert.True(Scene.Click(sName), "no visible button " + sName);
	}

	/*! From the title, skipping the dialogs, to level nLevel running (level 0's rules walked through) */
	public static Level ToLevel(int nLevel)
	{
		Start();
		Click("btnStart");
		Click("btnSkip(Clone)");
		for (int i = 0; i < 4 && nLevel == 0; ++i)
			Click("btnRules");
		if (nLevel == 0)
			Click("btnRulesStart");
		for (int i = 0; i < nLevel; ++i)
		{
			Click("btnNextLevel");
			Click("btnSkip(Clone)");
		}
		return (Level)GameSingleton.Instance.GameScene;
	}

	/*! Waits until the level's clock (GameTime, one unit a second at normal speed) reaches fTime */
	public static void Until(float fTime)
	{
		for (int i = 0; i < 10000 && GameSingleton.Instance.GameScene.GameTime < fTime - 0.01f; ++i)
			Scene.Wait(Scene.FRAME);
		Assert.True(GameSingleton.Instance.GameScene.GameTime >= fTime - 0.01f, "the level's clock stopped");
	}

	public static string Screen { get { return Scene.Describe(); } }

	/*! The clip playing under that name, or null */
	public static AudioSource Sound(string sClip)
	{
		return GameSingleton.Instance.GetComponentsInChildren<AudioSource>().LastOrDefault(s => s.clip.name == sClip && s.isPlaying);
	}

	public static Entity Cell(string sKey) { return EntityManager.Instance.GetEntity(sKey); }
}
