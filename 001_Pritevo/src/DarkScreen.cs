/*
 * Drives a full-screen texture that darkens to m_alpha and clears back to 0 before destroying
 * itself. Fading out here means darkening, and fading in means clearing. Each fade sets fading,
 * and its finish handler clears it. While not fading and while it has a parent, Update fades in
 * and deletes once JudgeDeleteFlag sees that the covered content is gone. FadeOutAndIn darkens,
 * runs the callback, waits for the unit view to finish loading, and then clears through
 * FadeInAndDelete.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Pritevo.Outgame;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class DarkScreen : MonoBehaviour {

	public delegate void FadeOutAndSet_cb();
	public delegate void FadeOutAndIn_cb();

	private const float alpha_default = 1f;

	private enum CONTENTWITH{
		NONE,
		WINDOW,
		MAP,
		COUNTRYHOME,
		SHOP,
		GAMEOBJECT,
	};

	private CONTENTWITH contentWith;
	private bool deleteFlag;

	private UITexture myTexture;
	private Transform announceLayer;
	private bool fading;
	public bool fadeOutAtBegin { get; set; }

	public float m_alpha = alpha_default;
	public TweenAlpha tweenAlpha { get; set; }
	private GameObject master;

	void Awake () {
		tweenAlpha = null;
		fadeOutAtBegin = true;
		myTexture = GetComponent<UITexture> ();
		announceLayer = GameObject.Find("AnnounceLayer").transform;
	}
	
	/// <summary>
	/// It darkens on its own, starting fully clear, only if no fade was started before Start.
	/// </summary>
	void Start () {
		if (fadeOutAtBegin) {
			myTexture.alpha = 0f;
			FadeOutAndSet(null);
		}
	}

	// Update is called once per frame
	void Update () {
		if (fading) {
			return;
		}

		if (transform.parent != null && JudgeDeleteFlag()) {
			FadeInAndDelete();
		}

	}

	bool JudgeDeleteFlag() {

		if (deleteFlag) {
			return true;
		}

		// Window overlays go when the announce layer is empty, and page overlays when the page
		// changes. Object overlays go when master is destroyed; other values keep the overlay.
		switch (contentWith) {
		case CONTENTWITH.WINDOW:
			return announceLayer.childCount == 0;
		case CONTENTWITH.MAP:
			return (GameManager.cur_page != GameManager.PAGE.QUEST);
		case CONTENTWITH.COUNTRYHOME:
			return (GameManager.cur_page != GameManager.PAGE.COUNTRY);
		case CONTENTWITH.SHOP:
			return (GameManager.cur_page != GameManager.PAGE.SHOP);
		case CONTENTWITH.GAMEOBJECT:
			return master == null;

		default:
			return false;
		}
	}

	/// <summary>
	/// Strings other than CountryHome and ShopHome leave the setting unchanged.
	/// </summary>
	public void SetContentWith(string contentName) {

		if (contentName == "CountryHome") {
			contentWith = CONTENTWITH.COUNTRYHOME;
		} else if (contentName == "ShopHome") {
			contentWith = CONTENTWITH.SHOP;
		}

	}

	public void SetContentWith(GameObject master) {
		contentWith = CONTENTWITH.GAMEOBJECT;
		this.master = master;
	}

	public void FadeOutAndSet(FadeOutAndSet_cb cb = null, float duration = 0.25f) {
		if (UITweener.current != null) {
			Debug.Log("There's already another TweenAlpha");
			Destroy(UITweener.current);
		}
		
		fadeOutAtBegin = false;
		fading = true;
		
		tweenAlpha = TweenAlpha.Begin (this.gameObject, duration, m_alpha);
		tweenAlpha.SetOnFinished(()=>{
			tweenAlpha = null;
			// The callback runs and fading clears only if the alpha really reached the target;
			// otherwise fading stays set and Update does not auto-delete.
			if (myTexture.alpha == m_alpha) {
				fading = false;
				if (cb != null) {
					cb();
				}
			}
		});
		
	}

	public void FadeInAndDelete(float duration = 0.25f, float wait = 0.25f, bool deleteAtEnd = true) {

        // Refused while another fade is running.
        if (fading)
        {
            return;
        }
		
		fadeOutAtBegin = false;
		fading = true;
		tweenAlpha = TweenAlpha.Begin(this.gameObject, duration, 0f);
		tweenAlpha.delay = wait;
		tweenAlpha.SetOnFinished(()=>{
			fading = false;
			if (deleteAtEnd) {
				Destroy(gameObject);
			}
		});
	}

    public IEnumerator FadeInAndDeleteWithDelay(float delay, float duration = 0.25f, bool deleteAtEnd = true)
    {
        // fading is set before the delay, so other fades are refused while it waits.
        if (fading) yield break;

        fadeOutAtBegin = false;
        fading = true;

        yield return new WaitForSeconds(delay);

        tweenAlpha = TweenAlpha.Begin(this.gameObject, duration, 0f);
        tweenAlpha.SetOnFinished(()=> {
            fading = false;
			if (deleteAtEnd) {
            	Destroy(gameObject);
			}
        });
    }

	public void FadeOutAndIn(FadeOutAndIn_cb cb, float duration = 0.25f, float wait = 0.25f, bool deleteAtEnd = true, OutgameUnitView unitView = null) {

		fadeOutAtBegin = false;
		myTexture.alpha = 0f;
		
		if (UITweener.current != null) {
			Debug.Log("処理中のTweenAlphaを削除");
			Destroy(UITweener.current);
		}
		
		fading = true;
		tweenAlpha = TweenAlpha.Begin (this.gameObject, duration, m_alpha);
		tweenAlpha.SetOnFinished (() => {
			if (myTexture.alpha == m_alpha) {
				fading = false;
				StartCoroutine(ExecuteCallbackAndFadeIn(cb, duration, wait, deleteAtEnd, unitView));

			}
		});
	}

	/// <summary>
	/// The wait counts frames, up to 3001 of them, and clears the screen afterwards even if loading
	/// has not finished. The unitView argument is replaced by OutgameUnitView.Instance.
	/// </summary>
	IEnumerator ExecuteCallbackAndFadeIn(FadeOutAndIn_cb cb, float duration, float wait, bool deleteAtEnd, OutgameUnitView unitView) {
		cb.Invoke ();

		unitView = OutgameUnitView.Instance;
		if (unitView != null) {
			int maxWait = 3000;
			int timer = 0;
			bool isDone = false;

			while (timer <= maxWait) {
				if (!unitView.isProcess()) {
					Debug.Log("ちびキャラロードが完了したので暗転解除");
					isDone = true;
					break;
				}

				timer++;
				yield return null;
			}

			if (!isDone) {
				Debug.LogWarning(maxWait + "ミリ秒待ってもちびキャラロードが完了しないのでこのまま暗転解除する");

			}

		}

		FadeInAndDelete (duration, wait, deleteAtEnd);
	}


	/// <summary>
	/// Stops the current tween and clears fading, which lets Update's auto-delete check run again.
	/// </summary>
	public void Cancel(){

		tweenAlpha.DOKill(false);
		Destroy(tweenAlpha);
		fading = false;
	}

}
