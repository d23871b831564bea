// Stand-in for the SpriteStudio 5 player's library types (headless): animation data as blank placeholders with their user-data keys, and the callback delegates.
using System.Collections.Generic;
using UnityEngine;

namespace Library_SpriteStudio
{
	public delegate bool FunctionCallBackPlayEnd(GameObject ObjectControl);
	public delegate void FunctionCallBackUserData(GameObject ObjectControl, string PartsName, AnimationData AnimationDataParts, int AnimationNo, int FrameNoDecode, int FrameNoKeyData, KeyFrame.ValueUser.Data Data, bool FlagWayBack);

	// One animation: its name, its length in frames, its frame rate, and the user-data keys by frame (the art itself is not kept).
	public class AnimationData
	{
		public string Name = "";
		public int CountFrame = 1;
		public int FramePerSecond = 30;
		public Dictionary<int, KeyFrame.ValueUser.Data> UserData = new Dictionary<int, KeyFrame.ValueUser.Data>();
	}

	public static class KeyFrame
	{
		public static class ValueUser
		{
			public class Data
			{
				public string Text;
				public bool IsText { get { return Text != null; } }
			}
		}
	}
}
