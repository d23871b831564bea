/*
 * Tests the debug console, the debug menu functions, the viewer boot and the small effect scripts,
 * driving the engine loop frame by frame against the stub server. The console tests write warnings
 * through Debug and check the console label, the ring of lines and what send uploads. The effect
 * tests add one component to a bare object, run a counted number of frames, then read offsets,
 * scale, rotation or whether the object still exists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Pritevo.Common;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>Job 41 (debug log console and its upload, the SS5 viewer start) and job 42 (the 002_part effects).</summary>
	public class DebugAndEffectsTests : GameTest
	{
		[Fact]
		public void Job41_DebugLog_ShowsTheLogAndUploadsItToTheServer()
		{
			TestsA.CompleteDebugLogPrefab();
			int id = TestsA.Boot().id;
			DebugLog log = DebugLog.Instance;
			log.enable();
			Assert.True(log.openButton.activeSelf);

			log.buffer = new string[log.logLineMax];	// an emptied console: a log shorter than the view shows every line
			log.bufStt = log.bufEnd = 0;
			// Each warning shows in the label with a WRN: prefix, and the newest one must be
			// followed directly by the [EOF] marker.
			Debug.LogWarning("testsA-first-41");
			Debug.LogWarning("testsA-second-41");
			Debug.LogWarning("testsA-marker-41");
			log.scrollPos = 1f;	// the console's scroll bar at its end (scrollMove), where the newest lines are
			EngineLoop.RunFrames(1);
			Assert.Contains("WRN:testsA-first-41", log.uiLabel.text);
			Assert.Contains("WRN:testsA-marker-41\n[EOF]", log.uiLabel.text);
			Assert.Contains("UID = " + id, log.uidText.GetComponent<UILabel>().text);

			// The wait ends once a log stored with the server's player holds the marker.
			log.send();
			RunUntil(() => Server.GetPlayer(id).logs.Exists(l => l.Contains("testsA-marker-41")));
			Assert.Contains("/log/add_log", Server.RequestPaths);
		}

		// The console keeps a ring of logLineMax lines: once it has wrapped, the upload carries the whole ring, oldest first.
		[Fact]
		public void Job41_DebugLog_AfterTheRingWrapsTheUploadCarriesItsLinesOldestFirst()
		{
			int id = TestsA.Boot().id;
			DebugLog log = DebugLog.Instance;
			// logLineMax + 100 lines overrun the ring by 100, so the first 100 are overwritten.
			for (int i = 0; i < log.logLineMax + 100; i++)
			{
				Debug.LogWarning("wrap-" + i);
			}

			log.send();
			RunUntil(() => Server.GetPlayer(id).logs.Count > 0);
			// Splitting on '|' gives logLineMax lines plus one trailing piece; the first piece has
			// a prefix ending in ']' before its line number.
			string[] entries = Server.GetPlayer(id).logs[0].Split('|');
			Assert.Equal(log.logLineMax, entries.Length - 1);
			Assert.Contains(entries, e => e.EndsWith(" : WRN:wrap-" + (log.logLineMax + 99)));
			// The numbers before the first colon run without gaps: in a 500-line ring, an oldest
			// number n ends at n + 499.
			int oldest = int.Parse(entries[0].Substring(entries[0].IndexOf(']') + 1).Split(':')[0]);
			Assert.Equal(oldest + log.logLineMax - 1, int.Parse(entries[log.logLineMax - 1].Split(':')[0]));
		}

		[Fact]
		public void Job41_DebugFunctions_FiveGeneralsAndGoldForTheTester()
		{
			int id = TestsA.Boot().id;
			// After the relaunch the test waits in OutgameScene for the booted player's data with
			// no request pending.
			FileController.Save(GameManager.SD_TUTORIAL_COMPLETE, true);
			TestsA.Relaunch(config, TestsA.RegisterOutgameUi);
			UnityEngine.SceneManagement.SceneManager.LoadScene("OutgameScene");
			RunUntil(() => GameManager.m_player != null && GameManager.m_player.data != null && GameManager.m_player.data.id == id && !GameManager.corresponding);
			int zeni = GameManager.m_player.data.zeni;
			TabNode node = new GameObject("DebFiveGeneral").AddComponent<TabNode>();

			// Both calls go out in one frame; the wait ends at five generals with nothing pending,
			// and the gold must be exactly 100000 zeni.
			node.DebFiveGeneral();
			node.GetGold();
			RunUntil(() => GameManager.m_player.general_box.Count == 5 && !GameManager.corresponding);

			Assert.Equal(5, Server.GetPlayer(id).unit_data.Count);
			Assert.Contains("/home/add_player_unit", Server.RequestPaths);
			Assert.Equal(zeni + 100000, GameManager.m_player.data.zeni);
		}

		[Fact]
		public void Job41_ViewerBuild_BootsIntoTheSS5Viewer()
		{
			config.is_viewer = true;
			TestsA.RegisterDownloadUi();
			TestsA.Boot();
			RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "SS5Viewer", 60f);
			Assert.NotNull(GameObject.Find("SS5Viewer").GetComponent<Pritevo.Ingame.SS5Viewer>());
		}

		[Fact]
		public void Job42_UVScroller_ScrollsTheMaterialOffsetBySpeedTimesTime()
		{
			GameObject go = new GameObject("fx");
			Renderer renderer = go.AddComponent<Renderer>();
			renderer.materials = new[] { new Material(), new Material() };
			SM_UVScroller scroller = go.AddComponent<SM_UVScroller>();
			// Only slot 1 is scrolled, so slot 0's offset table must stay empty.
			scroller.targetMaterialSlot = 1;
			scroller.speedX = 0.25f;

			// The expected x of 0.5 is speedX 0.25 times the two seconds these 60 frames cover.
			EngineLoop.RunFrames(60);

			var offsets = (Dictionary<string, Vector2>)TestsA.Get(renderer.materials[1], "offsets");
			Assert.Equal(0.5f, offsets["_MainTex"].x, 2);
			Assert.Equal(1.0f, offsets["_MainTex"].y, 2);
			Assert.Empty((Dictionary<string, Vector2>)TestsA.Get(renderer.materials[0], "offsets"));
		}

		[Fact]
		public void Job42_DestroyThisTimed_RemovesTheObjectAfterItsTime()
		{
			GameObject go = new GameObject("fx");
			go.AddComponent<SM_destroyThisTimed>().destroyTime = 1f;

			// Alive after 25 frames and gone after 35 brackets the one-second destroyTime; go ==
			// null uses Unity's destroyed-object equality.
			EngineLoop.RunFrames(25);
			Assert.False(go == null);
			EngineLoop.RunFrames(10);
			Assert.True(go == null);
		}

		[Fact]
		public void Job42_RandomScale_GivesOneUniformScaleWithinTheBounds()
		{
			for (int i = 0; i < 20; i++)
			{
				GameObject go = new GameObject("fx");
				SM_randomScale rs = go.AddComponent<SM_randomScale>();
				rs.minScale = 2f;
				rs.maxScale = 3f;
				EngineLoop.RunFrames(1);
				Vector3 s = go.transform.localScale;
				Assert.InRange(s.x, 2f, 3f);
				Assert.Equal(s.x, s.y);
				Assert.Equal(s.x, s.z);
			}
		}

		[Fact]
		public void Job42_RotateThis_TurnsByItsRatePerSecond()
		{
			GameObject go = new GameObject("fx");
			go.AddComponent<Red_rotateThis>();

			// After 30 frames at the default rate the up vector must point along +z.
			EngineLoop.RunFrames(30);

			Vector3 up = go.transform.rotation * Vector3.up;
			Assert.Equal(0f, up.x, 2);
			Assert.Equal(0f, up.y, 2);
			Assert.Equal(1f, up.z, 2);
		}

		[Theory]
		[InlineData(typeof(effect_test), 75f, 20f, "ef_player_attack")]
		[InlineData(typeof(effect_test), 400f, 100f, null)]
		[InlineData(typeof(effect_test1), 75f, 860f, "ef_heal_l")]
		public void Job42_EffectTestGrid_AClickSpawnsItsEffectAtTheTester(System.Type tester, float x, float y, string expected)
		{
			GameObject go = new GameObject("tester");
			go.transform.position = new Vector3(1f, 2f, 3f);
			MonoBehaviour grid = (MonoBehaviour)go.AddComponent(tester);
			// Each public Transform field gets a prefab named after the field, so a spawned effect
			// is found as that name plus (Clone).
			foreach (FieldInfo f in tester.GetFields())
			{
				if (f.FieldType == typeof(Transform))
				{
					f.SetValue(grid, TestsA.Prefab(f.Name, p => { }).transform);
				}
			}
			EngineLoop.RunFrames(1);

			// The click lasts one step and is then cleared; the second row clicks where no effect
			// is spawned.
			GUI.click = new Vector2(x, y);
			EngineLoop.Step();
			GUI.click = null;

			var spawned = new List<string>();
			foreach (FieldInfo f in tester.GetFields())
			{
				GameObject clone = GameObject.Find(f.Name + "(Clone)");
				if (clone != null)
				{
					spawned.Add(f.Name);
					Assert.Equal(go.transform.position, clone.transform.position);
				}
			}
			Assert.Equal(expected == null ? new string[0] : new[] { expected }, spawned.ToArray());
		}
	}
}
