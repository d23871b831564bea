/*
 * The tutorial pop-up of one outgame screen, and the record of which ones were watched. The
 * record is a bit mask saved under SD_OUTGAME_TUTORIAL: bit idx is set once screen idx's tutorial
 * was closed (PageInfo's indices 1..5, so all watched is 62). SetTutorial shows the page of one
 * screen (the child of that index, counted from 1); closing it marks it watched and destroys the
 * pop-up.
 */
using UnityEngine;
using Pritevo.Audio;

public class OutgameTutorial : MonoBehaviour
{
	private int tutorialIndex;

	public static int GetTutorialWatched()
	{
		return FileController.Load<int>(GameManager.SD_OUTGAME_TUTORIAL);
	}

	public static bool IsTutorialWatched(int idx)
	{
		return (GetTutorialWatched() & (1 << idx)) != 0;
	}

	public void SetTutorial(int idx)
	{
		tutorialIndex = idx;
		// Child 0 is the frame with the close button; child idx is the page of screen idx.
		for (int i = 1; i < transform.childCount; i++)
			transform.GetChild(i).gameObject.SetActive(i == idx);
		UIButton button = GetComponentInChildren<UIButton>();
		if (button != null)
			EventDelegate.Set(button.onClick, Close);
	}

	public void Close()
	{
		AudioManager.Instance.playSE(FileName.se["accept"]);
		FileController.Save<int>(GameManager.SD_OUTGAME_TUTORIAL, GetTutorialWatched() | (1 << tutorialIndex));
		Destroy(gameObject);
	}
}
