/*
 * Checks the lower-level rules behind the game tests. These cover tile checks per CheckType,
 * weighted spawn selection, the pool's active and inactive linked lists, voice channel limits and
 * ducking ramps. They also cover popup scaling, HUD time display, shell transitions and touch
 * direction. Tests reach private fields through Play.Get and Play.Set and read errors and warnings
 * back from Engine.Log.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the jobs rest on.
public class Rules {
	[Fact]
	public void CheckTileKeepsToTheMapOffWallsAwayFromThePlayerAndOffOthers() {
		Play.Game();
		Scene scene = Play.Scene;
		// Cells outside 0..15 by 0..11, and border walls, fail for any check type.
		Assert.False(scene.CheckTile(-1, 5, CheckType.MovePlayer));
		Assert.False(scene.CheckTile(16, 5, CheckType.MovePlayer));
		Assert.False(scene.CheckTile(5, 12, CheckType.MovePlayer));
		Assert.False(scene.CheckTile(0, 5, CheckType.MovePlayer));
		// (6, 6), beside the player's start at (5, 5), fails Spawn but passes MoveEnemy.
		Assert.False(scene.CheckTile(6, 6, CheckType.Spawn));
		Assert.True(scene.CheckTile(6, 6, CheckType.MoveEnemy));
		Assert.True(scene.CheckTile(7, 5, CheckType.Spawn));
		// A pickup on a cell blocks spawning there but not the player; an enemy on a cell blocks
		// other enemies but not the player.
		Pickup.s_pickups[0].transform.position = new Vector3(7, 5, -1);
		Assert.False(scene.CheckTile(7, 5, CheckType.Spawn));
		Assert.True(scene.CheckTile(7, 5, CheckType.MovePlayer));
		Play.Enemies(1);
		Engine.Frame();
		Enemy.s_enemies[0].transform.position = new Vector3(6, 6, -1);
		Assert.False(scene.CheckTile(6, 6, CheckType.MoveEnemy));
		Assert.True(scene.CheckTile(6, 6, CheckType.MovePlayer));
	}

	[Fact]
	public void SelectPicksByPriorityAndNothingFromAnEmptyList() {
		Engine.Log.Clear();
		GameObject low = new GameObject("Low"), high = new GameObject("High");
		SpawnInfo[] list = new SpawnInfo[] { Spawn(low, 1), Spawn(high, 3) };
		// Priorities 1 and 3 give low a 1 in 4 share, about 250 of 1000 picks; the 200 to 300
		// range allows for chance.
		int lows = Enumerable.Range(0, 1000).Count(i => SpawnInfo.Select(list) == low);
		Assert.InRange(lows, 200, 300);
		// An entry with priority 0 is never picked.
		list[0].priority = 0;
		Assert.DoesNotContain(Enumerable.Range(0, 200), i => SpawnInfo.Select(list) == low);
		// An empty list returns null and logs an error.
		Assert.Null(SpawnInfo.Select(new SpawnInfo[0]));
		Assert.Contains("Error: SpawnInfo couldn't select anything", Engine.Log);
	}

	static SpawnInfo Spawn(GameObject prefab, float priority) {
		SpawnInfo info = new SpawnInfo();
		info.prefab = prefab;
		info.priority = priority;
		return info;
	}

	[Fact]
	public void PoolListsFollowDestroyAndReuseAndRefuseBadTargets() {
		Play.Title();
		GameObject prefab = Play.Player.m_scoreEventPrefab.gameObject;
		// Reads the private pool dictionary to reach this prefab's ObjectPool.
		ObjectPool pool = (ObjectPool)((IDictionary)Play.Get(ObjectManager.GetInstance(), "m_pool"))[prefab];
		ObjectNode a = Node(ObjectManager.InstantiateObject(prefab, Vector3.zero, Quaternion.identity));
		ObjectNode b = Node(ObjectManager.InstantiateObject(prefab, Vector3.zero, Quaternion.identity));
		// New instances go on the head of the active list, so b leads and links to a.
		Assert.Same(b, pool.active);
		Assert.Same(a, b.next);
		// Destroy unlinks a node from the active list and pushes it onto the inactive head; after
		// both calls the inactive list is b, then a.
		ObjectManager.DestroyObject(a);
		Assert.Same(b, pool.active);
		Assert.Null(b.next);
		Assert.Same(a, pool.inactive);
		ObjectManager.DestroyObject(b);
		Assert.Null(pool.active);
		Assert.Same(b, pool.inactive);
		Assert.Same(a, b.next);
		// Instantiate pops the inactive head b, leaving a at the head with no prev.
		Assert.Same(b, Node(ObjectManager.InstantiateObject(prefab, Vector3.zero, Quaternion.identity)));
		Assert.Same(a, pool.inactive);
		Assert.Null(a.prev);

		// Destroying an already inactive node only logs an error; afterwards two instantiates
		// still return distinct nodes.
		ObjectManager.DestroyObject(a);
		Assert.Equal("Error: Tried to destroy ScoreEvent but it has already been destroyed!", Engine.Log[Engine.Log.Count - 1]);
		Assert.NotSame(Node(ObjectManager.InstantiateObject(prefab, Vector3.zero, Quaternion.identity)), Node(ObjectManager.InstantiateObject(prefab, Vector3.zero, Quaternion.identity)));
		// Only a GameObject or an ObjectNode can be destroyed, and the GameObject must carry an
		// ObjectNode.
		ObjectManager.DestroyObject(b.transform);
		Assert.Equal("Error: Can't destroy object with type UnityEngine.Transform, must send a GameObject or ObjectNode", Engine.Log.Last());
		ObjectManager.DestroyObject(new GameObject("Loose"));
		Assert.Equal("Error: Can't destroy an object that doesn't have an ObjectNode", Engine.Log.Last());
	}

	static ObjectNode Node(GameObject go) { return (ObjectNode)go.GetComponent(typeof(ObjectNode)); }

	[Fact]
	public void VoicesShareChannelsCutOffKeepTheirIntervalAndCountDrops() {
		Play.Title();
		GameObject host = new GameObject("Voices");
		VoiceInfo voice = new VoiceInfo();
		voice.name = "Beep";
		voice.clips = new AudioClip[] { new AudioClip("Beep", 1) };
		voice.numChannels = 2;
		// With two channels, the third play in a row is dropped and counted.
		voice.Init(host);
		for (int i = 0; i < 3; ++i, Engine.Frame()) voice.Play();
		Assert.Equal(2, Play.Count("Sound: Beep"));
		Assert.Equal(1, voice.GetDropCount());
		// With cutoff allowed, a play takes over a busy channel.
		voice.allowCutoff = true;
		voice.Play();
		Assert.Equal(3, Play.Count("Sound: Beep"));
		// A 0.5 s minimum interval drops a play one frame later and allows one after 0.5 s.
		voice.minInterval = 0.5f;
		Engine.Frame();
		voice.Play();
		Assert.Equal(2, voice.GetDropCount());
		Play.Seconds(0.5f);
		voice.Play();
		Assert.Equal(4, Play.Count("Sound: Beep"));

		// Init with zero channels logs an error.
		voice.numChannels = 0;
		voice.Init(host);
		Assert.Equal("Error: Audio Voice 'Beep' has zero channels", Engine.Log.Last());
	}

	[Fact]
	public void DuckingRampsUpOverTheAttackAndBackOverTheRelease() {
		Play.Title();
		AudioSource[] channels = Play.Find<AudioMixer>().gameObject.GetComponentsInChildren<AudioSource>();
		// Ducking to 0.5 changes channel 0 only; one frame into the attack its volume is about
		// 0.667.
		AudioMixer.Duck(0.5f);
		Engine.Frame();
		Assert.Equal(0.667f, channels[0].volume, 2);
		Assert.Equal(1, channels[1].volume);
		// Around 0.7 s the volume is near the 0.5 target, and after 1.2 s it is back at 1.
		Play.Seconds(0.7f);
		Assert.InRange(channels[0].volume, 0.4f, 0.55f);
		Play.Seconds(0.5f);
		Assert.Equal(1, channels[0].volume);
		// With zero attack, the next duck sets the volume to 0.3 after one frame.
		Play.Find<AudioMixer>().m_duckingAttack = 0;
		AudioMixer.Duck(0.5f);
		Engine.Frame();
		Assert.Equal(0.3f, channels[0].volume);
	}

	[Fact]
	public void PopupsGrowHoldAndShrinkSizedByScore() {
		Play.Title();
		GameObject go = ObjectManager.InstantiateObject(Play.Player.m_scoreEventPrefab, Vector3.zero, Quaternion.identity);
		ScoreEvent popup = (ScoreEvent)go.GetComponent(typeof(ScoreEvent));
		TextMesh text = (TextMesh)go.GetComponent(typeof(TextMesh));
		// With the arguments 10, "", 2 and false, the text is "+10". The scale is 0.5 at 0.1 s, 1
		// at 1.1 s and 0.5 again at 2.3 s, and the popup is recycled by 2.5 s.
		popup.Setup(10, "", 2, false);
		Assert.Equal("+10", text.text);
		Play.Seconds(0.1f);
		Assert.Equal(0.5f, popup.transform.localScale.x, 2);
		Play.Seconds(1);
		Assert.Equal(1, popup.transform.localScale.x);
		Play.Seconds(1.2f);
		Assert.Equal(0.5f, popup.transform.localScale.x, 2);
		Play.Seconds(0.2f);
		Assert.False(Node(go).isActive);
		// The recycled popup is reused. A message goes on its own line above the score, and with 1
		// as the third argument the scale is 0.5 at 0.3 s.
		ObjectManager.InstantiateObject(Play.Player.m_scoreEventPrefab, Vector3.zero, Quaternion.identity);
		popup.Setup(1, "Hi", 1, false);
		Assert.Equal("Hi\n+1", text.text);
		Play.Seconds(0.3f);
		Assert.Equal(0.5f, popup.transform.localScale.x);
	}

	[Fact]
	public void HudRoundsTimeUpNeverBelowZeroAndBlinksMessages() {
		Play.Game();
		// 0.2 s shows as 1 because time is rounded up, and a negative time shows as 0.
		Play.Set(Play.Scene, "m_time", 0.2f);
		Engine.Frame();
		Assert.Contains("Time: 1 ", Play.Text);
		Play.Seconds(0.2f);
		Play.Set(Play.Scene, "m_time", -3.0f);
		Engine.Frame();
		Assert.Contains("Time: 0 ", Play.Text);
		// Blinking shows HELLO in 25 to 35 of 60 frames, about half.
		Play.Find<HUD>().Message("HELLO");
		int shown = 0;
		for (int i = 0; i < 60; ++i, Engine.Frame()) shown += Play.Text.Contains("HELLO") ? 1 : 0;
		Assert.InRange(shown, 25, 35);
		// One frame past the two seconds, clear of the clock's rounding.
		Engine.Frame();
		Assert.DoesNotContain("HELLO", Play.Text);
	}

	[Fact]
	public void ShellFadesOutBeforeSwitchingAndTheTitleAnswersAtOnce() {
		Play.Game();
		// Escape during play, then Escape again 2.5 s later, reaches the title within one frame.
		Play.Press(KeyCode.Escape);
		Play.Seconds(2.5f);
		Play.Press(KeyCode.Escape);
		Engine.Frame();
		Assert.Contains("[PLAY] [ABOUT]", Play.Text);
		// A on the title opens the about screen only after a fade: the title still shows at 0.3 s
		// and about shows at 0.6 s.
		Play.Press(KeyCode.A);
		Play.Seconds(0.3f);
		Assert.Contains("[PLAY] [ABOUT]", Play.Text);
		Play.Seconds(0.3f);
		Assert.Contains("[BACK]", Play.Text);
	}

	[Fact]
	public void TouchesStepTowardTheirDirectionFromTheAnchor() {
		Play.Game();
		Settings settings = Settings.Bind();
		settings.PlayerCentricMovement = false;
		// Offsets from (512, 384) each step one tile along the larger axis, giving up, right, left
		// and down; the equal offset in the first touch steps vertically.
		Touch("OnTouchStart", 512 + 100, 384 + 100, new Vector3(5, 6, -1));
		Touch("OnTouchStart", 512 + 100, 384 + 50, new Vector3(6, 6, -1));
		Touch("OnTouchStart", 512 - 100, 384 - 50, new Vector3(5, 6, -1));
		Touch("OnTouchStart", 512 + 50, 384 - 100, new Vector3(5, 5, -1));
		// With the virtual stick, the touch start only sets the anchor, and dragging to (90, 200)
		// steps up.
		settings.UseVirtualStick = true;
		Touch("OnTouchStart", 100, 100, new Vector3(5, 5, -1));
		Touch("OnTouchDrag", 90, 200, new Vector3(5, 6, -1));
	}

	/// <summary>
	/// Sends the message with a TouchInfo at the given point, waits 0.4 s, then checks the player's
	/// position.
	/// </summary>
	static void Touch(string message, float x, float y, Vector3 expected) {
		TouchInfo touch = new TouchInfo();
		touch.position = new Vector2(x, y);
		Play.Player.SendMessage(message, touch, SendMessageOptions.DontRequireReceiver);
		Play.Seconds(0.4f);
		Assert.Equal(expected, Play.Player.transform.position);
	}
}
