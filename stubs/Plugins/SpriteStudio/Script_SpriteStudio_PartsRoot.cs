// Stand-in for the SpriteStudio 5 player's parts root (headless): plays an animation as a frame counter over the engine's frames and calls its play-end and user-data callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;
using Library_SpriteStudio;

public class Script_SpriteStudio_PartsRoot : MonoBehaviour
{
	public enum PlayStyle { NO_CHANGE = -1, NORMAL = 0, PINGPONG = 1 }

	// The animations (blank placeholders: names, lengths, user data). With none, one blank animation of one frame plays.
	public List<AnimationData> ListAnimation = new List<AnimationData>();
	public int PlayTimes = 1;              // 0: forever
	public float RateTimeAnimation = 1f;   // this root's playback speed
	public float rateTimePlayOverride;     // > 0: the time step of each engine frame instead of Time.deltaTime (plays while timeScale is 0)
	public float waitTime;                 // time gathered toward the next frame
	public FunctionCallBackPlayEnd FunctionPlayEnd;
	public FunctionCallBackUserData FunctionUserData;

	public float RateTimePlay { get; private set; } = 1f;
	public int FrameNoNow { get; private set; }
	public int FrameNoEnd { get; private set; }

	static readonly AnimationData blank = new AnimationData();
	readonly List<Texture2D> textures = new List<Texture2D>();
	PlayStyle style = PlayStyle.NORMAL;
	int indexAnimation, frameNoStart, countPlayed;
	bool requested, playing, paused, wayBack, keyPending;

	AnimationData Animation { get { return indexAnimation < ListAnimation.Count ? ListAnimation[indexAnimation] : blank; } }
	GameObject Control { get { return transform.parent != null ? transform.parent.gameObject : gameObject; } }

	// The root plays its first animation by itself unless a script played or stopped it first.
	void Start()
	{
		if (!requested) AnimationPlay(-1, PlayTimes, -1, 0f, PlayStyle.NO_CHANGE, string.Empty, int.MinValue);
	}

	public int AnimationGetIndexNo(string Name)
	{
		return ListAnimation.FindIndex(a => a.Name == Name);
	}

	// No -1: the current animation. PlayTimes < 0, RateTime 0 and NO_CHANGE keep the current setting. The range is the
	// whole animation moved by the offsets (labels are not kept by the placeholders); FrameInitial -1 starts at its start.
	public bool AnimationPlay(int No, int PlayTimes, int FrameInitial, float RateTime, PlayStyle KindStylePlay, string LabelStart, int FrameOffsetStart, string LabelEnd = "", int FrameOffsetEnd = int.MaxValue)
	{
		if (No < 0) No = indexAnimation;
		if (No >= Math.Max(ListAnimation.Count, 1)) return false;
		requested = true;
		indexAnimation = No;
		if (PlayTimes >= 0) this.PlayTimes = PlayTimes;
		if (RateTime != 0f) RateTimePlay = RateTime;
		if (KindStylePlay != PlayStyle.NO_CHANGE) style = KindStylePlay;
		long last = Math.Max(Animation.CountFrame - 1, 0);
		frameNoStart = (int)Math.Clamp(FrameOffsetStart, 0L, last);
		FrameNoEnd = (int)Math.Clamp(last + FrameOffsetEnd, frameNoStart, last);
		FrameNoNow = FrameInitial < 0 ? frameNoStart : (int)Math.Clamp((long)frameNoStart + FrameInitial, frameNoStart, FrameNoEnd);
		countPlayed = 0;
		waitTime = 0f;
		wayBack = paused = false;
		playing = keyPending = true;
		return true;
	}

	public void AnimationStop() { requested = true; playing = false; }

	public void AnimationPause(bool FlagSwitch) { paused = FlagSwitch; }

	public bool TextureChange(int Index, Texture2D DataTexture)
	{
		if (Index < 0) return false;
		while (textures.Count <= Index) textures.Add(null);
		textures[Index] = DataTexture;
		return true;
	}

	void Update()
	{
		if (!playing || paused) return;
		if (keyPending) { keyPending = false; UserData(); }
		float frameTime = 1f / Math.Max(Animation.FramePerSecond, 1);
		waitTime += (rateTimePlayOverride > 0f ? rateTimePlayOverride : Time.deltaTime) * Math.Abs(RateTimePlay * RateTimeAnimation);
		while (playing && !paused && waitTime >= frameTime)
		{
			waitTime -= frameTime;
			StepFrame();
		}
	}

	void StepFrame()
	{
		int to = FrameNoNow + (wayBack ? -1 : 1);
		if (to < frameNoStart || to > FrameNoEnd)
		{
			if (!wayBack && style == PlayStyle.PINGPONG && FrameNoEnd > frameNoStart) { wayBack = true; to = FrameNoNow - 1; }
			else if (PlayTimes > 0 && ++countPlayed >= PlayTimes)
			{
				playing = false;
				GameObject control = Control;
				if (FunctionPlayEnd != null && !FunctionPlayEnd(control)) Destroy(control);
				return;
			}
			else { wayBack = false; to = frameNoStart; }
		}
		FrameNoNow = to;
		UserData();
	}

	void UserData()
	{
		KeyFrame.ValueUser.Data data;
		if (FunctionUserData != null && Animation.UserData.TryGetValue(FrameNoNow, out data))
			FunctionUserData(Control, name, Animation, indexAnimation, FrameNoNow, FrameNoNow, data, wayBack);
	}
}
