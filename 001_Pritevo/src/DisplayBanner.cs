/*
 * Shows banner images in a sliding strip. Once GameManager.corresponding clears, it fetches banner
 * info through the Main Camera's CorrespondenceManager, loads each texture from the outgame asset
 * bundle and lines the banners up under the Base child. Update then holds each page for StayTime,
 * slides the banners left to the next one, and after the last page slides Base off to the left and
 * stops. OnEnable restarts a cycle that has ended.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DisplayBanner : MonoBehaviour {
	/// <summary>
	/// Horizontal pitch between banners; a banner wraps to the back once its x falls below
	/// -(BUNNERW + 7), that is -255.
	/// </summary>
	const float	BUNNERW = 248f;
	const float SCROLLOUT = -342f;
	[SerializeField]
	public float StayTime = 3.0f;					// 切り替わるまでのインターバル
	[SerializeField]
	public float Speed = 100;						// ロールアウトする速度
	[SerializeField]
	public GameObject BunnerPrefab = null;
	GameObject	_base = null;
	CorrespondenceManager _cm = null;
	List<GameObject> _bannerList = new List<GameObject>();
	bool	_alreadyGetBanner = false;
	float	_pagedelta = 0.0f;
	float	_baseXpos = 0.0f;
	int		_bannerNum = 0;
	int		_dispNum = 0;
	float	_startBaseXpos = 0.0f;
	enum _estep
	{
		init = 0,
		update,
		page,
		scrollOut,
		end,
	};
	_estep	_bannerstep;

	// Use this for initialization
	void Start () {
		_base = transform.Find("Base").gameObject;
		_startBaseXpos = _base.transform.localPosition.x;
		_cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		StartCoroutine(checkcorresponding());
		_bannerstep = _estep.init;
	}
	
	// Update is called once per frame
	void Update () {
		switch(_bannerstep){
		case _estep.init:
			if ( _alreadyGetBanner ){
				_bannerstep = _estep.update;
				_pagedelta = 0.0f;
				_dispNum = 0;
			}
			break;
		case _estep.update:
			_pagedelta += Time.deltaTime;
			// With 3 banners, pages happen at _dispNum 0 and 1, and at 2 the strip scrolls out; a
			// single banner goes straight to scrollOut after StayTime.
			if ( _bannerNum >= 1 && _pagedelta > StayTime ){
				if ( _dispNum < _bannerNum - 1){
					_bannerstep = _estep.page;
				}else{
					_bannerstep = _estep.scrollOut;
				}
			}
			break;
		case _estep.page:
			// Stays in page until some banner wraps, which marks the end of one page shift.
			if(scrollbanner(Speed)){
				_bannerstep = _estep.update;
				_pagedelta = 0.0f;
				_dispNum++;
			}
			break;
		case _estep.scrollOut:
			_base.transform.localPosition -= Vector3.right * Time.deltaTime * 1000.0f;
			if ( _base.transform.localPosition.x < SCROLLOUT){
				_bannerstep = _estep.end;
			}
			break;
		}
	}

	IEnumerator checkcorresponding()
	{
		_alreadyGetBanner = false;
		// Polls once per frame until GameManager.corresponding is false before asking for banner
		// info.
		while(GameManager.corresponding){
			yield return null;
		}
		StartCoroutine(_cm.GetBannerInfo( name => {
			StartCoroutine(this.SetupBanner(name));
		}));
		yield break;
	}

	bool scrollbanner(float speed)
	{
		bool ret = false;
		// A wrapped banner goes span pitches to the right of _baseXpos, behind the others; with 3
		// banners it lands at _baseXpos + 496.
		int span = _bannerNum - 1;
		foreach(var _banner in _bannerList){
			_banner.transform.localPosition -= Vector3.right * Time.deltaTime * speed;
			if ( _banner.transform.localPosition.x < -(BUNNERW+7.0f) ){
				_banner.transform.localPosition = new Vector3(_baseXpos + ((BUNNERW) * span), _banner.transform.localPosition.y, _banner.transform.localPosition.z);
				ret = true;
			}
		}
		return ret;
	}

	IEnumerator SetupBanner(CorrespondenceManager.Banner_rv bi)
	{
		var nothing = true;		//バナー画像が一つもロードできなかったら非アクティブにするためのフラグ。
								//何か一つでも表示できていればfalseになる。
		float bunnerx = 0;
		// With no banner list the whole strip is hidden and Update stays in init.
		if(bi.banners == null) {
			gameObject.SetActive(false);
			yield break;
		}
		foreach (var bannerName in bi.banners) {
			var imageLoadRequest = AssetBundleManager.LoadAssetAsync("outgame", bannerName.banner_name, typeof(Texture2D), false);
			if (imageLoadRequest == null) {
				Debug.LogError(bannerName.banner_name + "(AssetBundleLoadAssetOperation) がロードできない");
				continue;
			}
			yield return StartCoroutine(imageLoadRequest);

			var texture = imageLoadRequest.GetAsset<Texture2D>();
			if(texture == null) {
				continue;
			}
			nothing = false;
	
			var banner = Instantiate(BunnerPrefab) as GameObject;
			// Records the prefab's own local x before offsetting; each banner overwrites it with
			// that same value, and scrollbanner wraps relative to it.
			_baseXpos = banner.transform.localPosition.x;
			banner.transform.localScale = new Vector3(0.55f, 0.55f, 1f);
			banner.transform.localPosition += Vector3.right * bunnerx;
			GameManager.AdjustForUI(banner.transform, _base.transform, banner.transform.localPosition, banner.transform.localScale);
			var uitex = banner.GetComponent<UITexture>();
			if(uitex != null){
				uitex.mainTexture = texture;
				uitex.width = texture.width;
				uitex.height = texture.height;
				_bannerList.Add(banner);
				bunnerx += BUNNERW;
			}
		}

		_bannerNum = _bannerList.Count;
		if ( nothing ){
			gameObject.SetActive(false);
		}else{
			_alreadyGetBanner = true;
		}
	}

	void OnEnable()
	{
		if ( _alreadyGetBanner ){
			// Only an ended strip is reset; one disabled mid-page resumes where it was.
			if ( _bannerstep == _estep.end){
				// 行き過ぎてたらスタートからやり直し
				_dispNum = 0;
				_pagedelta = 0.0f;
				_bannerstep = _estep.update;
				if( _base != null){
					_base.transform.localPosition = new Vector3(_startBaseXpos, _base.transform.localPosition.y, _base.transform.localPosition.z);
				}
			}
		}
	}
}
