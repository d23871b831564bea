/*
 * One story thumbnail of StorySelect. Init shows the thumbnail texture, greys it out and turns
 * its button off when the story is not yet open, and keeps the scenario id and the callback that
 * a press hands it to.
 */
using System;
using UnityEngine;
using Pritevo.Audio;

public class StorySelectSub : MonoBehaviour
{
	private int scenarioId;
	private bool isActive;
	private Action<int> onPress;

	public void Init(Texture2D tex, int scenarioId, bool isActive, Action<int> onPress)
	{
		this.scenarioId = scenarioId;
		this.isActive = isActive;
		this.onPress = onPress;

		UITexture texture = GetComponentInChildren<UITexture>();
		if (texture != null)
		{
			texture.mainTexture = tex;
			texture.color = isActive ? Color.white : Color.gray;
		}
		UIButton button = GetComponent<UIButton>();
		if (button != null)
		{
			button.isEnabled = isActive;
			EventDelegate.Set(button.onClick, Press);
		}
	}

	public void Press()
	{
		if (!isActive)
		{
			AudioManager.Instance.playSE(FileName.se["cancel"]);
			return;
		}
		if (onPress != null)
			onPress(scenarioId);
	}
}
