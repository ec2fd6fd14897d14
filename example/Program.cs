/*
 * Builds the game's scene in code and then drives it from standard input. BuildScene makes prefabs
 * with Engine.Prefab, which keeps them out of the scene, and gives most of them placeholder art
 * through Sprite. It then makes the scene objects and wires them together by setting their fields
 * to the prefabs and to the prefabs' components. Main reads one step a line and holds the keys or
 * mouse button the step names. It runs Engine.Frame enough times to cover the step's seconds, and
 * after each frame prints the logged lines and, if it changed, the joined GUI text. The input is
 * released before the next line is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Does the engine's part: builds the scene the scripts expect, as a scene file would, then runs
/// its frames from standard input and prints what each frame draws and plays.
/// </summary>
public static class Program {
	public static void BuildScene() {
		Settings.Bind();

		// Prefabs
		GameObject wall = Sprite(Engine.Prefab("Wall"), "Idle");
		// Walls are the only tiles marked as obstructions; the floor keeps the Tile defaults.
		wall.AddComponent<Tile>().isObstruction = true;
		GameObject floor = Sprite(Engine.Prefab("Floor"), "Idle");
		floor.AddComponent<Tile>();

		// Each name becomes one strand in the order given, and every strand shows the same blank
		// frame.
		GameObject enemyPrefab = Sprite(Engine.Prefab("Enemy"), "Idle Down", "Idle Left", "Idle Right", "Idle Up", "Move Left", "Move Right", "Move Up", "Move Down");
		Enemy enemy = enemyPrefab.AddComponent<Enemy>();
		enemy.m_moveSpeed = 2.0f;
		enemy.m_waitTime = 1.0f;

		GameObject pickup = Sprite(Engine.Prefab("Pickup"), "Idle");
		pickup.AddComponent<Pickup>();

		GameObject scoreEventPrefab = Engine.Prefab("ScoreEvent");
		ScoreEvent scoreEvent = scoreEventPrefab.AddComponent<ScoreEvent>();
		scoreEvent.m_scaleDuration = 0.2f;
		scoreEvent.m_minScoreForSizing = 1;
		scoreEvent.m_maxScoreForSizing = 10;
		scoreEvent.m_minSize = 0.5f;
		scoreEvent.m_maxSize = 1.0f;
		scoreEvent.m_minPause = 0.5f;
		scoreEvent.m_maxPause = 1.0f;
		scoreEventPrefab.AddComponent<TextMesh>();
		scoreEventPrefab.AddComponent<ObjectNode>();

		GameObject deathFX = Engine.Prefab("Death FX");
		deathFX.AddComponent<ParticleEmitter>().maxEnergy = 1.0f;
		deathFX.AddComponent<Timeout>().m_duration = 1.0f;

		// Scene objects
		ObjectManager objectManager = new GameObject("ObjectManager").AddComponent<ObjectManager>();
		// The stub's AddComponent calls Awake at once on scene objects, so Awake sees only the
		// defaults. The values set here are first seen by Start, in the first Engine.Frame.
		objectManager.m_preallocateMaxPerFrame = 100;
		objectManager.m_preallocateList = new PreallocateEntry[] {
			Preallocate(wall, 120), Preallocate(floor, 160), Preallocate(enemyPrefab, 8), Preallocate(pickup, 3), Preallocate(scoreEventPrefab, 3)
		};

		AudioMixer audioMixer = new GameObject("AudioMixer").AddComponent<AudioMixer>();
		audioMixer.m_masterVolume = 1.0f;
		audioMixer.m_duckingAttack = 0.1f;
		audioMixer.m_duckingRelease = 0.5f;
		// The two lines below pick voices by index: 1 is "Level Up" and 2 is "Countdown".
		// Reordering this list moves those settings to other voices.
		audioMixer.m_voices = new VoiceInfo[] {
			Voice("GUI Button"), Voice("Level Up"), Voice("Countdown"), Voice("Collect Pickup"), Voice("Player Move"), Voice("Player Killed")
		};
		audioMixer.m_voices[1].duckTime = 1.0f;
		audioMixer.m_voices[2].minInterval = 0.9f;

		MusicMixer musicMixer = new GameObject("MusicMixer").AddComponent<MusicMixer>();
		musicMixer.m_playlist = new AudioClip[] { new AudioClip("Track 1", 60.0f), new AudioClip("Track 2", 60.0f) };

		Shell shell = new GameObject("Shell").AddComponent<Shell>();
		shell.m_defaultState = ShellState.Intro;
		shell.m_transitionTime = 0.5f;
		// GUI rects are in a 1024x768 space with y from the top, and a 200-wide button at x 412 is
		// centred, since (1024 - 200) / 2 = 412. Mouse input counts y from the bottom. To press
		// Play (y 400 to 450 from the top), send a mouse y between 768 - 450 = 318 and 768 - 400 =
		// 368.
		shell.m_playButtonRect = new Rect(412, 400, 200, 50);
		shell.m_aboutButtonRect = new Rect(412, 470, 200, 50);
		shell.m_aboutTitleRect = new Rect(0, 60, 1024, 50);
		shell.m_aboutBodyRect = new Rect(112, 130, 800, 480);
		shell.m_backButtonRect = new Rect(412, 650, 200, 50);
		shell.m_gameOverTitleRect = new Rect(0, 250, 1024, 80);
		shell.m_gameOverRestartRect = new Rect(412, 400, 200, 50);
		shell.m_gameOverQuitRect = new Rect(412, 470, 200, 50);
		shell.m_titleSplash = Blank();

		Scene scene = new GameObject("Scene").AddComponent<Scene>();
		scene.m_defaultState = SceneState.Disabled;
		scene.m_deathStateDuration = 2.0f;
		scene.m_mapSize = new Vector2(16, 12);
		scene.m_mapCoveragePercent = 0.2f;
		scene.m_mapClusterFactor = 0.7f;
		// The scene gets the Tile components of the wall and floor prefabs, not the GameObjects
		// themselves.
		scene.m_wallTile = (Tile)wall.GetComponent(typeof(Tile));
		scene.m_floorTile = (Tile)floor.GetComponent(typeof(Tile));
		scene.m_defaultTime = 30.0f;
		scene.m_timePerPickup = 3.0f;
		scene.m_enemies = new SpawnInfo[] { Spawn(enemyPrefab) };
		scene.m_enemyConcurrentDefault = 3;
		scene.m_enemyConcurrentIncrease = 1.0f;
		scene.m_pickups = new SpawnInfo[] { Spawn(pickup) };
		scene.m_pickupsConcurrent = 3;

		HUD hud = new GameObject("HUD").AddComponent<HUD>();
		hud.m_backgroundRect = new Rect(0, 0, 1024, 40);
		hud.m_timeRect = new Rect(20, 8, 200, 24);
		hud.m_levelRect = new Rect(420, 8, 200, 24);
		hud.m_scoreRect = new Rect(820, 8, 200, 24);
		hud.m_messageRect = new Rect(312, 300, 400, 60);
		hud.m_messageDuration = 2.0f;
		hud.m_vignetteTexture = Blank();

		// The player is built with Sprite like a prefab, but new GameObject puts it straight into
		// the scene.
		GameObject playerObject = Sprite(new GameObject("Player"), "Down", "Hidden", "Idle Down", "Idle Left", "Idle Right", "Idle Up", "Up", "Left", "Right");
		((ObjectNode)playerObject.GetComponent(typeof(ObjectNode))).isActive = true;
		GameObject shadow = new GameObject("Shadow");
		// The shadow is a child with only a quad mesh, so clones and destruction of the player
		// take it along.
		shadow.transform.parent = playerObject.transform;
		shadow.AddComponent<MeshFilter>().mesh = Quad();
		Player player = playerObject.AddComponent<Player>();
		player.m_moveSpeed = 5.0f;
		player.m_levelUpInterval = 5;
		player.m_scoreMessages = new string[] { "NICE!", "GREAT!", "SWEET!" };
		// This field holds the ScoreEvent component, not its GameObject.
		player.m_scoreEventPrefab = scoreEvent;
		player.m_deathFX = deathFX;

		GameObject cameraObject = new GameObject("Camera");
		cameraObject.AddComponent<Camera>();
		CameraController cameraController = cameraObject.AddComponent<CameraController>();
		cameraController.m_followFactor = 0.2f;
		cameraController.m_cameraOffset = new Vector3(0, 0, -10);
		cameraController.m_spriteScale = 4.0f;

		new GameObject("InputDevice").AddComponent<InputDevice>();
	}

	// Blank placeholder art: a quad mesh, a blank texture and one-frame strands.
	static GameObject Sprite(GameObject go, params string[] strands) {
		go.AddComponent<MeshFilter>().mesh = Quad();
		Material material = new Material();
		material.mainTexture = Blank();
		go.AddComponent<MeshRenderer>().sharedMaterial = material;
		go.AddComponent<ObjectNode>();
		SpriteAnimator animator = go.AddComponent<SpriteAnimator>();
		// Strand i gets the i-th name. Each strand has one 16x16 frame lasting 0.5 seconds and
		// looping.
		animator.m_animations = new AnimationStrand[strands.Length];
		for (int i = 0; i < strands.Length; ++i) {
			animator.m_animations[i] = new AnimationStrand();
			animator.m_animations[i].name = strands[i];
			animator.m_animations[i].frames = new Rect[] { new Rect(0, 0, 16, 16) };
			animator.m_animations[i].duration = 0.5f;
			animator.m_animations[i].loop = true;
		}
		return go;
	}

	static Mesh Quad() {
		Mesh mesh = new Mesh();
		// Four zeroed UVs, one for each corner of the quad.
		mesh.uv = new Vector2[4];
		return mesh;
	}

	static Texture Blank() {
		Texture texture = new Texture();
		texture.width = 16;
		texture.height = 16;
		return texture;
	}

	static PreallocateEntry Preallocate(GameObject prefab, int count) {
		PreallocateEntry entry = new PreallocateEntry();
		entry.prefab = prefab;
		entry.count = count;
		return entry;
	}

	static VoiceInfo Voice(string name) {
		VoiceInfo voice = new VoiceInfo();
		voice.name = name;
		// Every voice has one 0.2-second clip that carries the voice's name.
		voice.clips = new AudioClip[] { new AudioClip(name, 0.2f) };
		return voice;
	}

	static SpawnInfo Spawn(GameObject prefab) {
		SpawnInfo info = new SpawnInfo();
		info.prefab = prefab;
		info.priority = 1.0f;
		return info;
	}

	// One step a line: "press KEY... [SECONDS]", "mouse X Y [SECONDS]" or "wait SECONDS".
	public static void Main() {
		BuildScene();
		// The value starts as null, so the text of the first frame is always printed, even when it
		// is empty.
		string shown = null;
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			List<KeyCode> keys = new List<KeyCode>();
			List<float> numbers = new List<float>();
			bool readable = words[0] == "press" || words[0] == "mouse" || words[0] == "wait";
			for (int i = 1; i < words.Length && readable; ++i) {
				KeyCode key;
				float number;
				// Numbers are parsed with the invariant culture. Key names count only for "press"
				// and only before the first number. For example, "press UpArrow 2" holds UpArrow
				// for 2 seconds, while "press 2 UpArrow" cannot be read.
				if (float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out number)) numbers.Add(number);
				else if (words[0] == "press" && numbers.Count == 0 && Enum.TryParse(words[i], out key)) keys.Add(key);
				else readable = false;
			}
			// Where the seconds stand, and how many numbers the step needs.
			int at = words[0] == "mouse" ? 2 : 0;
			int needed = words[0] == "press" ? 0 : words[0] == "mouse" ? 2 : 1;
			// For example, "mouse 412 330" has 2 numbers, which meets needed = 2 and stays within
			// at + 1 = 3. "mouse 412" has too few numbers, and "wait 1 2" has more than at + 1 =
			// 1.
			if (!readable || numbers.Count < needed || numbers.Count > at + 1 || (words[0] == "press" && keys.Count == 0)) {
				Console.WriteLine("Can't read: " + line);
				continue;
			}
			// A step with no seconds given runs a single frame.
			float seconds = numbers.Count > at ? numbers[at] : Time.deltaTime;
			// Keys are pressed before the first frame, so GetKeyDown holds only in that frame;
			// Input.EndFrame clears it.
			foreach (KeyCode key in keys) Input.SetKey(key, true);
			if (words[0] == "mouse") {
				Input.mousePosition = new Vector3(numbers[0], numbers[1], 0);
				Input.SetMouseButton(0, true);
			}
			// With deltaTime at 1/30, "wait 1" runs 30 frames. "wait 0.01" rounds to 0 frames and
			// is raised to 1.
			for (int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.deltaTime)); frames > 0; --frames) {
				Engine.Frame();
				foreach (string logLine in Engine.Log) Console.WriteLine(logLine);
				// The log is cleared after every frame so no line is printed twice.
				Engine.Log.Clear();
				// Newlines are turned into spaces so the text of each frame stays on one output
				// line.
				string text = string.Join("  ", Engine.Text).Replace('\n', ' ');
				if (text != shown) Console.WriteLine(text);
				shown = text;
			}
			foreach (KeyCode key in keys) Input.SetKey(key, false);
			// Button 0 is released after every step. After a "press" step this changes nothing,
			// because an up flag is set only when the state changes.
			Input.SetMouseButton(0, false);
		}
	}
}
