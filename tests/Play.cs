/*
 * Sets up and drives the game from tests: NewScene wipes the engine's and the game's static state
 * and rebuilds the scene, Title and Game build on it, and the rest step frames and feed input.
 * Engine state is static, so the attribute below runs tests one at a time.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the example's scene through the engine stand-in as a player would.
public static class Play {
	public static Scene Scene { get { return Find<Scene>(); } }
	public static Player Player { get { return Find<Player>(); } }
	public static string Text { get { return string.Join(" ", Engine.Text); } }

	public static void NewScene() {
		Object.Destroy(Settings.Bind().gameObject);
		Engine.Clear();
		Enemy.s_enemies.Clear();
		Pickup.s_pickups.Clear();
		Application.platform = RuntimePlatform.LinuxPlayer;
		// A fixed seed makes Random.Range give the same run in each test.
		UnityEngine.Random.seed = 7;
		Program.BuildScene();
	}

	public static void Title() {
		NewScene();
		Seconds(3);
	}

	// A game in progress with no enemies, the pickups off the map and the player on a cleared patch
	// round (5,5).
	public static void Game() {
		Title();
		Press(KeyCode.Return);
		Seconds(1);
		Enemies(0);
		foreach (Pickup pickup in Pickup.s_pickups) pickup.transform.position = new Vector3(-10, -10, -1);
		for (int x = 4; x <= 7; ++x)
			for (int y = 4; y <= 6; ++y) Scene.GetTile(x, y).isObstruction = false;
		Player.Spawn(new Vector3(5, 5, -1));
	}

	// Takes the enemies away and keeps that many alive from the next frame.
	public static void Enemies(int cap) {
		// Boxed as float, since SetValue needs the field's own type.
		Set(Scene, "m_enemyConcurrent", (float)cap);
		while (Enemy.s_enemies.Count > 0) ObjectManager.DestroyObject(Enemy.s_enemies[0].gameObject);
	}

	public static void Seconds(float seconds) {
		// At 1/30 s a frame, 3 seconds is 90 frames; rounding instead of truncating keeps a
		// quotient like 89.99 from losing one.
		for (int i = Mathf.RoundToInt(seconds / Time.deltaTime); i > 0; --i) Engine.Frame();
	}

	public static void Press(KeyCode key) {
		Input.SetKey(key, true);
		Engine.Frame();
		// Releasing after one frame leaves GetKeyDown true for just that frame.
		Input.SetKey(key, false);
	}

	public static void Click(float x, float y) {
		Input.mousePosition = new Vector3(x, y, 0);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
		// The button goes down in the first frame and up in the second, so GUI.Button fires once.
		Engine.Frame();
	}

	public static int Count(string logLine) { return Engine.Log.Count(line => line == logLine); }

	public static T Find<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }

	public static object Get(object target, string field) { return Field(target, field).GetValue(target); }
	public static void Set(object target, string field, object value) { Field(target, field).SetValue(target, value); }

	static FieldInfo Field(object target, string field) {
		return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
	}
}
