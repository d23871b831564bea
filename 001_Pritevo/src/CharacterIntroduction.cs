/*
 * Cycles loading-screen portraits from Resources once an AssetBundleManager instance reports
 * isReady false, starting at a random picture. Each picture stays for five seconds of time spent
 * outside any fade or load. NextChara then advances the index and plays the fade-out tween, and
 * OnFadeoutFinished loads the next texture. The load callback assigns it and plays the fade-in,
 * and OnFadeinFinished restarts the count. The three busy flags keep the timer and NextChara idle
 * throughout.
 */
using UnityEngine;
using Pritevo.Utility;
using System.Collections;

public class CharacterIntroduction : MonoBehaviour
{
	[SerializeField]
	private const float displayIntervalTime = 5.0f;

	[SerializeField]
	private UITexture texture = null;

	/// <summary>
	/// Set once by Update and never cleared in this class.
	/// </summary>
	private bool isDisplaying = false;

	private bool isDuringChange = false;

	private int fileIndex = 0;

	private float displayTime = 0;

	[SerializeField]
	private TweenAlpha fadein = null;
	private bool isDuringFadein = false;

	[SerializeField]
	private TweenAlpha fadeout = null;
	private bool isDuringFadeout = false;

	private string[] filePaths = new string[] {
		"Outgame/Images/chara_load_001",
		"Outgame/Images/chara_load_002",
		"Outgame/Images/chara_load_003",
		"Outgame/Images/chara_load_004",
		"Outgame/Images/chara_load_005",
		"Outgame/Images/chara_load_006",
		"Outgame/Images/chara_load_007",
		"Outgame/Images/chara_load_008",
		"Outgame/Images/chara_load_009",
		"Outgame/Images/chara_load_010",
		"Outgame/Images/chara_load_011",
		"Outgame/Images/chara_load_012",
		"Outgame/Images/chara_load_013",
		"Outgame/Images/chara_load_014",
		"Outgame/Images/chara_load_015",
		"Outgame/Images/chara_load_016",
		"Outgame/Images/chara_load_017",
		"Outgame/Images/chara_load_018",
		"Outgame/Images/chara_load_019",
		"Outgame/Images/chara_load_020",
		"Outgame/Images/chara_load_022",
		"Outgame/Images/chara_load_075",
		"Outgame/Images/chara_load_077",
		"Outgame/Images/chara_load_078",
		"Outgame/Images/chara_load_079",
		"Outgame/Images/chara_load_168",
	};

	void OnDestroy()
	{
		UnloadTexture();
	}

	void Update()
	{
		if (isDisplaying)
		{
			if (!IsDuringFade())
			{
				// Time spent fading or loading is not counted toward the interval.
				displayTime += Time.deltaTime;
			}

			if (displayTime > displayIntervalTime)
			{
				NextChara();
			}
		}
		else
		{
			if (SingletonMonoBehaviour<AssetBundleManager>.Instance && SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady == false)
			{
				isDisplaying = true;
				// Random.Range with integers excludes the upper bound, giving 0 to 25 for the 26
				// paths.
				fileIndex = Random.Range(0, filePaths.Length);
				SetImage(fileIndex);
			}
		}
	}

	public void NextChara()
	{
		if (!isDisplaying)
		{
			return;
		}

		if (IsDuringFade())
		{
			return;
		}

		displayTime = 0;

		// Wraps at the end, so index 25 becomes 26 % 26 = 0.
		fileIndex = ++fileIndex % filePaths.Length;
		StartFadeout();
	}

	private void SetImage(int index)
	{
		// Stays true until the load callback runs, which blocks the timer and NextChara.
		isDuringChange = true;

		UnloadTexture();

		StartCoroutine(LoadTexture(filePaths[index],(tex)=>
		{
			texture.mainTexture = tex;

			isDuringChange = false;
			StartFadein();
		}));
	}
	private IEnumerator LoadTexture(string filePath, System.Action<Texture2D> callback)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			Debug.LogError(filePath + " は無効なパスです.");
			yield break;
		}

		ResourceRequest req = Resources.LoadAsync<Texture>(filePath);

		// 非同期でリソースの読込を待機
		while (!req.isDone)
		{
			yield return null;
		}

		// A resource that is not a Texture2D yields null and is reported below.
		Texture2D loadedTexture = req.asset as Texture2D;

		if (loadedTexture == null)
		{
			Debug.LogError(filePath + " が読み込めませんでした。");
			yield break;
		}

		if (callback!=null)
		{
			callback(loadedTexture);
		}
	}

	private void UnloadTexture()
	{
		if (texture.mainTexture != null)
		{
			texture.mainTexture = null;
		}

		// After the reference is cleared, UnloadUnusedAssets can free the previous portrait before
		// the next one loads, and again on destroy.
		Resources.UnloadUnusedAssets();
	}

	private bool IsDuringFade()
	{
		return isDuringFadein || isDuringFadeout || isDuringChange;
	}

	public void OnFadeinFinished()
	{
		isDuringFadein = false;
		// The display interval is counted from the end of the fade-in.
		displayTime = 0;
	}

	private void StartFadein()
	{
		isDuringFadein = true;
		fadein.ResetToBeginning();
		fadein.PlayForward();
	}

	public void OnFadeoutFinished()
	{
		isDuringFadeout = false;
		// The next picture loads only after the old one has fully faded out.
		SetImage(fileIndex);
	}

	private void StartFadeout()
	{
		isDuringFadeout = true;
		fadeout.ResetToBeginning();
		fadeout.PlayForward();
	}

}
