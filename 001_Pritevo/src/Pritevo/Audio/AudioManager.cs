/*
 * Tracks BGM, jingle, voice and SE as Playing records whose start and end times come from the
 * real-time clock, so pausing timeScale does not hold them. A BGM change is queued in nextBgm; if
 * a current BGM should fade out first, Update lerps the fade volume and switches to the queued BGM
 * once the fade ends, otherwise it switches at once. Update also drops every SE, jingle and voice
 * whose end time has passed, and counts voices that end this way. A new jingle or voice replaces
 * the old record.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pritevo.Utility;
using Pritevo.Configurate;

namespace Pritevo.Audio
{
	/// <summary>
	/// BGM・ジングル・SE・ボイスの再生管理。
	/// BGM は一本（前の BGM をフェードアウトしてから次をフェードイン）、ジングルとボイスは一本ずつ、SE は重ねて鳴らす。
	/// 音はファイル名（FileName.se / FileName.bgm の値、voiceXXX_YYY）で Resources の Sound/ から引く
	/// </summary>
	public class AudioManager : SingletonMonoBehaviour<AudioManager>
	{
		const string SOUND_PATH = "Sound/";

		/// <summary>鳴っている（鳴る予定の）音</summary>
		class Playing
		{
			public string name;
			public AudioClip clip;
			public float volume;
			public float startTime;
			public float endTime;
		}

		/// <summary>BGMのマスタボリューム</summary>
		public float bgmMasterVolume = 1f;
		/// <summary>SEのマスタボリューム（ジングル・ボイスも）</summary>
		public float seMasterVolume = 1f;
		/// <summary>最後まで鳴り終わったボイスの数</summary>
		public int voiceEndCou = 0;

		/// <summary>鳴らしている（フェードアウト後に鳴らす予定なら、その）BGM名</summary>
		public string bgmName { get { return nextBgm != null ? nextBgm.name : (bgm != null ? bgm.name : string.Empty); } }

		Playing bgm = null;
		Playing nextBgm = null;
		float nextBgmFadeInTime = 0f;

		/// <summary>ゲーム全体のBGMの音量（フェード用 0～1）</summary>
		float bgmFadeVolume = 1f;
		bool isBgmFading = false;
		float bgmFadeFrom;
		float bgmFadeTo;
		float bgmFadeStartTime;
		float bgmFadeTime;

		Playing jingle = null;
		Playing voice = null;
		List<Playing> seList = new List<Playing>();

		/// <summary>音は timeScale に関係なく進む</summary>
		static float now { get { return Time.realtimeSinceStartup; } }

		public override void Awake()
		{
			base.Awake();
			if (Config.Instance != null && Config.Instance.configObject != null)
			{
				bgmMasterVolume = Config.Instance.configObject.bgmMasterVolume;
				seMasterVolume = Config.Instance.configObject.seMasterVolume;
			}
			DontDestroyOnLoad(gameObject);
		}

		void Update()
		{
			// BGM のフェード
			if (isBgmFading)
			{
				// Example: fading 1 → 0 over 2 seconds, 0.5 seconds in gives t = 0.25 and volume
				// 0.75; a zero or negative time jumps straight to t = 1.
				float t = bgmFadeTime <= 0f ? 1f : Mathf.Clamp01((now - bgmFadeStartTime) / bgmFadeTime);
				bgmFadeVolume = Mathf.Lerp(bgmFadeFrom, bgmFadeTo, t);
				if (t >= 1f)
				{
					isBgmFading = false;
					if (nextBgm != null)
					{
						// The queued BGM starts only when the fade-out reaches its end.
						_startNextBgm();
					}
				}
			}

			// 鳴り終わった音を消す
			seList.RemoveAll(s => now >= s.endTime);
			if (jingle != null && now >= jingle.endTime)
			{
				jingle = null;
			}
			if (voice != null && now >= voice.endTime)
			{
				voice = null;
				// Only voices that reach their end here are counted; a voice replaced earlier by
				// another never is.
				voiceEndCou++;
			}
		}

		AudioClip _loadClip(string name)
		{
			AudioClip clip = Resources.Load<AudioClip>(SOUND_PATH + name);
			if (clip == null)
			{
				NotEditor.Debug.LogWarning("AudioManager : 音が見つかりません。" + name);
			}
			return clip;
		}

		Playing _newPlaying(string name, AudioClip clip, float volume, float delay)
		{
			Playing p = new Playing();
			p.name = name;
			p.clip = clip;
			p.volume = volume;
			p.startTime = now + Mathf.Max(0f, delay);
			// A missing clip gives length 0, so the record ends at its start time and Update drops
			// it then.
			p.endTime = p.startTime + (clip != null ? clip.length : 0f);
			return p;
		}

		void _startBgmFade(float from, float to, float time)
		{
			bgmFadeFrom = from;
			bgmFadeTo = to;
			bgmFadeStartTime = now;
			bgmFadeTime = time;
			if (time <= 0f)
			{
				bgmFadeVolume = to;
				isBgmFading = false;
			}
			else
			{
				bgmFadeVolume = from;
				isBgmFading = true;
			}
		}

		void _startNextBgm()
		{
			bgm = nextBgm;
			nextBgm = null;
			// A fade-in starts from silence; without one the volume jumps to 1, which also undoes
			// an earlier fadeoutBGM.
			_startBgmFade(nextBgmFadeInTime > 0f ? 0f : 1f, 1f, nextBgmFadeInTime);
			NotEditor.Debug.Log("AudioManager : BGM = " + bgm.name);
		}

		/// <summary>SE（delay 秒後に鳴らす）</summary>
		public void playSE(string name, float volume = 1f, float delay = 0f)
		{
			seList.Add(_newPlaying(name, _loadClip(name), volume, delay));
		}

		/// <summary>BGM。前の BGM を fadeOutTime 秒でフェードアウトしてから、fadeInTime 秒でフェードインする</summary>
		public void playBGM(string name, float fadeInTime = 0f, float fadeOutTime = 0f)
		{
			// bgmName includes a queued BGM, so asking again for one that is waiting for a
			// fade-out does nothing.
			if (name == bgmName)
			{
				return;
			}
			_playBGM(_newPlaying(name, _loadClip(name), 1f, 0f), fadeInTime, fadeOutTime);
		}

		/// <summary>読み込み済みの AudioClip を BGM にする</summary>
		public void playBGMClip(AudioClip clip, float fadeInTime = 0f, float fadeOutTime = 0f)
		{
			// Unlike playBGM, the same clip is not checked against the current one, so it is
			// always queued again.
			_playBGM(_newPlaying(clip.name, clip, 1f, 0f), fadeInTime, fadeOutTime);
		}

		void _playBGM(Playing next, float fadeInTime, float fadeOutTime)
		{
			nextBgm = next;
			nextBgmFadeInTime = fadeInTime;
			// With no current BGM or no fade-out time the switch happens at once.
			if (bgm != null && fadeOutTime > 0f)
			{
				_startBgmFade(bgmFadeVolume, 0f, fadeOutTime);
			}
			else
			{
				_startNextBgm();
			}
		}

		/// <summary>BGM を止める（フェード音量はそのまま）</summary>
		public void bgmStop()
		{
			bgm = null;
			nextBgm = null;
			isBgmFading = false;
		}

		/// <summary>BGM を sec 秒でフェードアウト（鳴らしたまま音量 0 にする）</summary>
		public void fadeoutBGM(float sec)
		{
			nextBgm = null;
			// Clearing the queue keeps the current BGM at volume 0 instead of switching when the
			// fade ends.
			_startBgmFade(bgmFadeVolume, 0f, sec);
		}

		/// <summary>ゲーム全体の BGM 音量を from から to へ time 秒で変える（time が 0 以下ならすぐ）</summary>
		public void bgmFadeStart(float from, float to, float time)
		{
			_startBgmFade(from, to, time);
		}

		/// <summary>ジングル（勝利・敗北など）</summary>
		public void playJingle(string name)
		{
			jingle = _newPlaying(name, _loadClip(name), 1f, 0f);
		}

		/// <summary>ボイス。volume, delay が負なら既定値（1, 0）。前のボイスは止める</summary>
		public void playVoiceFile(string file, float volume = -1f, float delay = -1f)
		{
			voice = _newPlaying(file, _loadClip(file), volume < 0f ? 1f : volume, delay < 0f ? 0f : delay);
		}

		/// <summary>キャラのボイス（voice[chara_type]_[voice_id]）</summary>
		public void playVoice(int charaType, int voiceId)
		{
			// Ids are zero-padded to three digits: chara type 5 and voice 12 give "voice005_012".
			playVoiceFile(string.Format("voice{0:D3}_{1:D3}", charaType, voiceId), -1, -1);
		}

		/// <summary>ボイスを鳴らして、鳴り終わる（か次のボイスに替わる）まで待つ</summary>
		public IEnumerator playVoiceCoroutine(int charaType, int voiceId)
		{
			playVoice(charaType, voiceId);
			Playing playing = voice;
			// Also ends when Update clears the voice or another voice replaces it; with a missing
			// clip the end time is the start time, so it ends on the next check.
			while (voice == playing && now < playing.endTime)
			{
				yield return null;
			}
		}
	}
}
