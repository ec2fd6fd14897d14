/*
 * Drives the game end to end through the Play and Engine helpers. Each test sets up a scene, the
 * title or a game, then feeds key presses, clicks, touches or elapsed seconds. It checks the
 * visible text in Play.Text, "Sound: ..." and warning lines in Engine.Log, object positions or
 * component state, so these tests depend on those exact strings. Several tests change shared
 * static state such as Settings, Application.platform, Input.touches or the static enemy and
 * pickup lists, and each test begins with a Play setup call before doing so.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// One test a job, driven as a player would.
public class Jobs {
	[Fact]
	public void BootCachesThenShowsTheTitleAndStartsMusic() {
		// The caching message must show on the very first frame; three seconds later the object
		// manager is ready and the title is up.
		Play.NewScene();
		Engine.Frame();
		Assert.Contains("Caching...", Play.Text);
		Play.Seconds(3);
		Assert.True(ObjectManager.IsReady());
		Assert.Contains("[PLAY] [ABOUT]", Play.Text);
		// Music must already be playing when the title shows; only the "Sound: Track" prefix is
		// checked, so any track passes.
		Assert.Contains(Engine.Log, line => line.StartsWith("Sound: Track"));
	}

	[Fact]
	public void AboutShowsTheInstructionsAndBackReturnsToTheTitle() {
		Play.Title();
		Play.Click(512, 273);
		Play.Seconds(1);
		Assert.Contains("ABOUT Use the arrow keys or WASD to move.", Play.Text);
		Assert.Contains("[BACK]", Play.Text);
		// Escape returns from the about screen to the title within one frame, with no transition
		// wait.
		Play.Press(KeyCode.Escape);
		Engine.Frame();
		Assert.Contains("[PLAY] [ABOUT]", Play.Text);
	}

	[Fact]
	public void PlayBuildsAMapSpawnsEveryoneAndCountsDown() {
		Play.Title();
		Play.Press(KeyCode.P);
		Play.Seconds(1);
		Scene scene = Play.Scene;
		// Counts interior walls that have another wall at x + 1 or y + 1; more than five such
		// cases shows that walls come in clusters rather than alone.
		int clustered = 0;
		for (int x = 0; x < 16; ++x) {
			for (int y = 0; y < 12; ++y) {
				Tile tile = scene.GetTile(x, y);
				Assert.True(tile);
				// The border ring of the 16 by 12 map must be solid, so reading x + 1 or y + 1
				// from an interior tile never leaves the map.
				if (x == 0 || y == 0 || x == 15 || y == 11) Assert.True(tile.isObstruction);
				else if (tile.isObstruction && (scene.GetTile(x + 1, y).isObstruction || scene.GetTile(x, y + 1).isObstruction)) clustered++;
			}
		}
		Assert.True(clustered > 5);
		Vector3 position = Play.Player.transform.position;
		// The player's spawn cell, found by truncating its position, must be floor.
		Assert.False(scene.GetTile((int)position.x, (int)position.y).isObstruction);
		Assert.Equal(3, Enemy.s_enemies.Count);
		Assert.Equal(3, Pickup.s_pickups.Count);
		// A fresh game starts with 30 seconds on level 1.
		Assert.Contains("Time: 30 Level: 1 Score: 0", Play.Text);
		float time = scene.GetTime();
		Play.Seconds(1);
		// The clock counts down in real time: one simulated second lowers it by 1, checked to
		// three decimal places.
		Assert.Equal(time - 1, scene.GetTime(), 3);
	}

	[Fact]
	public void KeysStepOneTileUnlessAWallBlocks() {
		Play.Game();
		// A wall at (4, 5) blocks the step left from (5, 5), so A leaves the player in place;
		// right then up moves it to (6, 6), and z stays -1 throughout.
		Play.Scene.GetTile(4, 5).isObstruction = true;
		Play.Press(KeyCode.A);
		Play.Seconds(0.5f);
		Assert.Equal(new Vector3(5, 5, -1), Play.Player.transform.position);
		Play.Press(KeyCode.RightArrow);
		Play.Seconds(0.5f);
		Play.Press(KeyCode.W);
		Play.Seconds(0.5f);
		Assert.Equal(new Vector3(6, 6, -1), Play.Player.transform.position);
	}

	[Fact]
	public void PressesAndTouchesMoveThePlayerOrKillIt() {
		Play.Game();
		// With default settings this click moves the player one tile to (5, 6).
		Play.Click(512, 534);
		Play.Seconds(0.5f);
		Assert.Equal(new Vector3(5, 6, -1), Play.Player.transform.position);
		// With player-centric movement off and the platform set to iPhone, input comes from
		// Input.touches; the touch is held for one frame, then released, and the player moves left
		// to (4, 6).
		Settings.Bind().PlayerCentricMovement = false;
		Application.platform = RuntimePlatform.IPhonePlayer;
		Touch touch = new Touch();
		touch.position = new Vector2(300, 384);
		Input.touches = new Touch[] { touch };
		Engine.Frame();
		Input.touches = new Touch[0];
		Play.Seconds(0.5f);
		Assert.Equal(new Vector3(4, 6, -1), Play.Player.transform.position);
		// A second touch must end with the player-killed sound in the log after a single frame.
		touch.position = new Vector2(512, 740);
		Input.touches = new Touch[] { touch };
		Engine.Frame();
		Assert.Contains("Sound: Player Killed", Engine.Log);
	}

	[Fact]
	public void PickupsScoreAddTimeShowAPopupAndLevelUp() {
		Play.Game();
		Player player = Play.Player;
		float time = Play.Scene.GetTime();
		// Moving a pickup onto the player collects it on the next frame.
		Pickup.s_pickups[0].transform.position = player.transform.position;
		Engine.Frame();
		Assert.Equal(1, player.GetScore());
		// Collection adds 3 seconds, less that frame's countdown, so the expected value is time +
		// 3 - Time.deltaTime.
		Assert.Equal(time + 3 - Time.deltaTime, Play.Scene.GetTime(), 3);
		Assert.Contains("Sound: Collect Pickup", Engine.Log);
		// Single requires exactly one active ScoreEvent among all instances, including inactive
		// pooled ones; its text must be one of the player's score messages.
		ScoreEvent popup = Object.FindObjectsOfType(typeof(ScoreEvent)).Cast<ScoreEvent>().Single(e => ((ObjectNode)e.GetComponent(typeof(ObjectNode))).isActive);
		Assert.Contains(((TextMesh)popup.GetComponent(typeof(TextMesh))).text, player.m_scoreMessages);
		Play.Seconds(0.1f);
		// The popup grows in: its scale is between 0.1 and 0.4 at 0.1 s and 0.5 at 0.4 s, and
		// after 1 s in total it is inactive again.
		Assert.InRange(popup.transform.localScale.x, 0.1f, 0.4f);
		Play.Seconds(0.3f);
		Assert.Equal(0.5f, popup.transform.localScale.x);
		Play.Seconds(0.6f);
		Assert.False(((ObjectNode)popup.GetComponent(typeof(ObjectNode))).isActive);
		// The collected pickup is replaced, so three remain on the map.
		Assert.Equal(3, Pickup.s_pickups.Count);

		// With the score set to 4, the next pickup moves the game to level 2 within two frames,
		// and that level starts with a single enemy.
		Play.Set(player, "m_score", 4);
		Pickup.s_pickups[0].transform.position = player.transform.position;
		Engine.Frame();
		Engine.Frame();
		Assert.Equal(2, Play.Scene.GetLevel());
		Assert.Single(Enemy.s_enemies);
		bool shown = false;
		// The level-up message blinks, so it is enough for any of the next 20 frames to show it.
		for (int i = 0; i < 20; ++i, Engine.Frame()) shown |= Play.Text.Contains("LEVEL UP!");
		Assert.True(shown);
	}

	[Fact]
	public void EnemiesStepAfterTheirWaitAndKillOnTouch() {
		Play.Game();
		Play.Enemies(1);
		Engine.Frame();
		Enemy enemy = Enemy.s_enemies[0];
		Vector3 start = enemy.transform.position;
		// Clears the enemy's four neighbours. For i from 0 to 3, (i - 1) % 2 gives -1, 0, 1, 0 and
		// (i - 2) % 2 gives 0, -1, 0, 1, because the C# remainder keeps the sign.
		for (int i = 0; i < 4; ++i) Play.Scene.GetTile((int)start.x + (i - 1) % 2, (int)start.y + (i - 2) % 2).isObstruction = false;
		Play.Seconds(0.9f);
		// The enemy waits: it is still in place at 0.9 s and exactly one tile away by 1.7 s.
		Assert.Equal(start, enemy.transform.position);
		Play.Seconds(0.8f);
		Assert.Equal(1, (enemy.transform.position - start).magnitude, 3);
		enemy.transform.position = Play.Player.transform.position;
		Engine.Frame();
		Assert.Contains("Sound: Player Killed", Engine.Log);
	}

	[Fact]
	public void DeathLeadsToGameOverThenRestartOrQuit() {
		Play.Game();
		// A nearly empty clock ends the game, and 2.5 s covers the death and the switch to game
		// over.
		Play.Set(Play.Scene, "m_time", 0.05f);
		Play.Set(Play.Player, "m_score", 3);
		Play.Seconds(2.5f);
		Assert.Contains("GAME OVER [RESTART] [QUIT]", Play.Text);
		// Restart resets the score to 0 and the clock to 30.
		Play.Click(512, 343);
		Play.Seconds(1);
		Assert.Equal(0, Play.Player.GetScore());
		Assert.Contains("Time: 30 Level: 1 Score: 0", Play.Text);
		// Escape during play kills the player at once and leaves a Timeout object, which is gone
		// within 1.1 s; game over shows by 2.6 s after the press.
		Play.Press(KeyCode.Escape);
		Assert.Contains("Sound: Player Killed", Engine.Log);
		Assert.True(Play.Find<Timeout>());
		Play.Seconds(1.1f);
		Assert.False(Play.Find<Timeout>());
		Play.Seconds(1.5f);
		Assert.Contains("GAME OVER", Play.Text);
		// Q on the game-over screen goes straight to the title.
		Play.Press(KeyCode.Q);
		Engine.Frame();
		Assert.Contains("[PLAY] [ABOUT]", Play.Text);
		// With a shorter transition time, Return is expected to start a new game, and its expiring
		// clock must reach game over within 3.5 s.
		Play.Scene.m_transitionTime = 0.5f;
		Play.Press(KeyCode.Return);
		Play.Seconds(1.5f);
		Play.Set(Play.Scene, "m_time", 0.05f);
		Play.Seconds(3.5f);
		Assert.Contains("GAME OVER", Play.Text);
	}

	[Fact]
	public void CountdownBeepsAboutOnceASecondInTheLastTen() {
		Play.Game();
		Play.Seconds(1);
		Assert.Equal(0, Play.Count("Sound: Countdown"));
		// Nine seconds left puts the clock inside the last ten. Over three seconds the beep count
		// must be 3 or 4, allowing for where the whole-second boundaries fall.
		Play.Set(Play.Scene, "m_time", 9.0f);
		Play.Seconds(3);
		Assert.InRange(Play.Count("Sound: Countdown"), 3, 4);
	}

	[Fact]
	public void PlaySoundPlaysTheNamedVoiceAndWarnsOfAnUnknownOne() {
		Play.NewScene();
		AudioMixer.PlaySound("Level Up");
		Assert.Equal(1, Play.Count("Sound: Level Up"));
		Play.Seconds(3);
		// After caching, the mixer holds six AudioSource children.
		Assert.Equal(6, Play.Find<AudioMixer>().gameObject.GetComponentsInChildren<AudioSource>().Length);
		int lines = Engine.Log.Count;
		AudioMixer.PlaySound("Applause");
		// An unknown name adds exactly one warning line and plays nothing.
		Assert.Equal("Warning: AudioMixer.PlaySound: Couldn't find sound 'Applause'", Engine.Log.Last());
		Assert.Equal(lines + 1, Engine.Log.Count);
	}

	[Fact]
	public void MusicMovesToAnotherTrackAndStopsWhenDisabled() {
		Play.NewScene();
		// Shortening every clip to 0.5 s forces several track changes within four seconds;
		// consecutive Track lines must differ, so the track just played is never picked again.
		foreach (AudioClip clip in Play.Find<MusicMixer>().m_playlist) clip.length = 0.5f;
		Play.Seconds(4);
		string[] tracks = Engine.Log.Where(line => line.StartsWith("Sound: Track")).ToArray();
		Assert.True(tracks.Length > 2);
		for (int i = 1; i < tracks.Length; ++i) Assert.NotEqual(tracks[i - 1], tracks[i]);
		// Disabling music stops new tracks; the log is cleared first, so only lines from the next
		// second count.
		Settings.Bind().EnableMusic = false;
		Engine.Log.Clear();
		Play.Seconds(1);
		Assert.DoesNotContain(Engine.Log, line => line.StartsWith("Sound: Track"));
	}

	[Fact]
	public void PoolReusesInstancesWarnsOfRuntimeAllocationAndShowsCounts() {
		Play.Title();
		GameObject prefab = Play.Player.m_scoreEventPrefab.gameObject;
		// A destroyed instance returns to its pool, and the next instantiate hands back the same
		// object with no warning.
		GameObject first = ObjectManager.InstantiateObject(prefab, Vector3.zero, Quaternion.identity);
		ObjectManager.DestroyObject(first);
		Assert.Same(first, ObjectManager.InstantiateObject(prefab, Vector3.zero, Quaternion.identity));
		Assert.DoesNotContain(Engine.Log, line => line.StartsWith("Warning"));
		// Three more live instances exhaust the prepared ones, so the last request allocates at
		// runtime and logs a warning.
		for (int i = 0; i < 3; ++i) ObjectManager.InstantiateObject(prefab, Vector3.zero, Quaternion.identity);
		Assert.Equal("Warning: ObjectManager allocated a new runtime instance of ScoreEvent", Engine.Log.Last());
		Settings.Bind().ShowObjectManager = true;
		Engine.Frame();
		// The overlay lists counts per prefab; ScoreEvent reads 4 after the four live instances
		// made here.
		Assert.Contains("Wall: 120 Floor: 160 Enemy: 8 Pickup: 3 ScoreEvent: 4", Play.Text);
	}

	[Fact]
	public void SpritesAdvanceLoopOrHoldAndFlipWithTheirShadow() {
		Play.NewScene();
		Engine.Frame();
		GameObject player = Play.Player.gameObject;
		SpriteAnimator animator = (SpriteAnimator)player.GetComponent(typeof(SpriteAnimator));
		// Two test strands, each with two 8-pixel frames over one second: Walk loops and Once does
		// not.
		animator.m_animations = new AnimationStrand[] { Strand("Walk", true), Strand("Once", false) };
		Mesh mesh = ((MeshFilter)player.GetComponent(typeof(MeshFilter))).mesh;
		Mesh shadow = ((MeshFilter)player.transform.Find("Shadow").GetComponent(typeof(MeshFilter))).mesh;
		Play.Set(animator, "m_currentStrand", null);
		animator.SetFlipHorizontal(false);
		animator.SetAnimation("Walk");
		Assert.Equal(new Vector2(0, 0), mesh.uv[0]);
		Play.Seconds(0.6f);
		// At 0.6 s the second frame shows (u 0.5); at 1.1 s Walk has looped back to u 0.
		Assert.Equal(new Vector2(0.5f, 0), mesh.uv[0]);
		Play.Seconds(0.5f);
		Assert.Equal(new Vector2(0, 0), mesh.uv[0]);
		// Flipping swaps the u coordinates, so vertex 0 reads 0.5, and the shadow mesh gets the
		// same UVs.
		animator.SetFlipHorizontal(true);
		Assert.Equal(new Vector2(0.5f, 0), mesh.uv[0]);
		Assert.Equal(mesh.uv, shadow.uv);
		animator.SetAnimation("Once");
		Play.Seconds(1.5f);
		// After 1.5 s the non-looping strand holds its second frame, whose rect starts at x 8.
		Assert.Equal(8, animator.GetCurrentFrameRect().x);
	}

	/// <summary>
	/// Builds a strand of two 8 by 16 frames side by side, lasting one second.
	/// </summary>
	static AnimationStrand Strand(string name, bool loop) {
		AnimationStrand strand = new AnimationStrand();
		strand.name = name;
		strand.frames = new Rect[] { new Rect(0, 0, 8, 16), new Rect(8, 0, 8, 16) };
		strand.duration = 1;
		strand.loop = loop;
		return strand;
	}

	[Fact]
	public void CameraSizesFromTheScreenSnapsToThePlayerAndFollows() {
		Play.NewScene();
		// A height of 480 gives an orthographic size of 15 on the title; with the height back at
		// 768 the game expects size 12.
		Screen.height = 480;
		Engine.Frame();
		Screen.height = 768;
		Assert.Equal(15, Camera.main.orthographicSize);
		Play.Game();
		Assert.Equal(12, Camera.main.orthographicSize);
		// The camera snaps to the player at (5, 5), with z at -11.
		Assert.Equal(new Vector3(5, 5, -11), Camera.main.transform.position);
		Play.Press(KeyCode.UpArrow);
		Play.Seconds(0.1f);
		// The camera eases after the player: 0.1 s after a step up it is partway toward y 6, and
		// close to 6 after another second.
		Assert.InRange(Camera.main.transform.position.y, 5.01f, 5.5f);
		Play.Seconds(1);
		Assert.InRange(Camera.main.transform.position.y, 5.99f, 6);
	}

	[Fact]
	public void DebugOverlaysShowFPSAndTheSceneControls() {
		Play.Game();
		Settings.Bind().ShowFPS = true;
		Engine.Frame();
		// The reported FPS is 29 or 30 under the test's frame stepping.
		Assert.Matches("FPS: (29|30) AVG: [0-9]+ 5s: [0-9]+ 30s: [0-9]+", Play.Text);
		Settings.Bind().ShowFPS = false;
		Scene scene = Play.Scene;
		// With m_useDebug set, this click shows the map generator controls and their values.
		scene.m_useDebug = true;
		Play.Click(100, 678);
		Assert.Contains("[Regenerate] Coverage: 0.5 Clustering: 0.7", Play.Text);
		Play.Click(0, 678);
		// With ten seconds left, a click on a debug control raises the clock above 29 within 0.2
		// s.
		Play.Set(scene, "m_time", 10.0f);
		Play.Click(100, 743);
		Play.Seconds(0.2f);
		Assert.True(scene.GetTime() > 29);
	}

	[Fact]
	public void PooledEffectsRecycleAfterMaxEnergyAndBurstWhenReused() {
		Play.Title();
		GameObject prefab = Engine.Prefab("Sparks");
		// A Sparks prefab whose particles live 0.5 s, pooled through ObjectNode and
		// ParticleRecycler.
		prefab.AddComponent<ParticleEmitter>().maxEnergy = 0.5f;
		prefab.AddComponent<ObjectNode>();
		prefab.AddComponent<ParticleRecycler>();
		GameObject sparks = ObjectManager.InstantiateObject(prefab, Vector3.zero, Quaternion.identity);
		ObjectNode node = (ObjectNode)sparks.GetComponent(typeof(ObjectNode));
		ParticleEmitter emitter = (ParticleEmitter)sparks.GetComponent(typeof(ParticleEmitter));
		// By 0.7 s the effect has gone back to the pool on its own.
		Play.Seconds(0.7f);
		Assert.False(node.isActive);
		// Reuse returns the same object and emits a burst of one particle; the object is still
		// active at 0.3 s and is recycled, with emission off, by 0.7 s.
		Assert.Same(sparks, ObjectManager.InstantiateObject(prefab, Vector3.zero, Quaternion.identity));
		Assert.Equal(1, emitter.particleCount);
		Play.Seconds(0.3f);
		Assert.True(node.isActive);
		Play.Seconds(0.4f);
		Assert.False(node.isActive);
		Assert.False(emitter.emit);
	}

	[Fact]
	public void SettingsBindReturnsTheScenesSettingsOrCreatesOne() {
		Play.NewScene();
		// Once the scene's Settings is destroyed, Bind returns a newly added Settings instead.
		Object.Destroy(Settings.Bind().gameObject);
		Engine.Frame();
		Settings own = new GameObject("Own").AddComponent<Settings>();
		Assert.Same(own, Settings.Bind());
		Object.Destroy(own.gameObject);
		Engine.Frame();
		// With no Settings left, Bind creates a GameObject named Settings, and Play.Find locates
		// it.
		Settings created = Settings.Bind();
		Assert.Equal("Settings", created.name);
		Assert.Same(created, Play.Find<Settings>());
	}
}
