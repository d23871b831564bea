/*
 * Handles the shop page. Each frame it maps GameManager.curDirectoryName to a sub-page, then
 * builds that page's view and dismisses the others. The sub-pages are purchase list, defection
 * with country picker, curse breaking, appraisal with sort and table modes, and the otoshidama
 * exchange. ActivateContents shows menuRoot and adds a dark screen only while cur_page is SHOP.
 * Some MyUpdate cases return right after starting to dismiss a view, so the new view is built on a
 * later frame once the old one reads null. Defection starts GetCropRanking, which refills
 * CountryMenu.countries before building the country view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pritevo.Audio;
using UnityEngine;

public class ShopMenu : PageHundler
{
	[SerializeField]
	private GameObject darkScreenPrefab;
	/// <summary>
	/// Created once by Init and kept while the page is hidden.
	/// </summary>
	private DarkScreen darkScreen;

	private DarkScreen darkScreenForDetail;

	[SerializeField]
	private GameObject purchaseViewPrefab;
	private PurchaseView purchaseView;

	[SerializeField]
	private GameObject textForClosedShopPrefab;
	private GameObject textForClosedShop;

	[SerializeField]
	private GameObject countryViewPrefab;
	private CountryView countryView;

	[SerializeField]
	private GameObject defectionWindowPrefab;
	private DefectionWindow defectionWindow;

	[SerializeField]
	private GameObject windowPrefab;
	private ConfirmWindow window;

	[SerializeField]
	private GameObject viewContainerPrefab;
	/// <summary>
	/// Separate containers for the country picker and the purchase list; each MyUpdate case creates
	/// or dismisses them independently.
	/// </summary>
	private ViewContainer viewContainerForCountry;
	private ViewContainer viewContainerForPurchase;

	[SerializeField]
	private GameObject authenticationWindowPrefab;
	private AuthenticationWindow authenticationWindow;

	[SerializeField]
	private GameObject breakCurseWindowPrefab;
	private BreakCurseWindow breakCurseWindow;

	/// <summary>
	/// Recomputed from the directory name at the start of every MyUpdate.
	/// </summary>
	private Sub curSub = Sub.None;

	// --- Add Start ---

	[SerializeField]
	private GameObject otoshidamaViewPrefab;
	private OtoshidamaView otoshidamaView;

	private ViewContainer viewContainerForotoshidamaView;

	/// <summary>
	/// True after SwitchToSort; cleared by BackFromGeneralSort or by leaving to the None case.
	/// Chooses whether the appraisal window shows its sort view or its table view.
	/// </summary>
	private bool sortingInAuthentication;
	/// <summary>
	/// Sort type passed to the appraisal window before it rebuilds its table view.
	/// </summary>
	private int curAuthenticationSortIndex;
	
	/// <summary>
	/// Filled by the callback of the request started in Awake, so it stays null until the response
	/// arrives.
	/// </summary>
	private CorrespondenceManager.OtoshidamaInfo[] _Info;

	public CorrespondenceManager.OtoshidamaInfo[] OtoshidamaInfo
	{
		get
		{
			// Null and empty arrays both come back as null; for example, a response with zero
			// entries makes IsOtoshidama false.
			return ((this._Info != null) && (this._Info.Length != 0)) ? this._Info : null;
		}
	}

	public bool IsOtoshidama
	{
		get
		{
			return (this.OtoshidamaInfo != null);
		}
	}

	// --- AddEnd ---

	protected override void Awake()
	{
		// Requests the otoshidama list as soon as the page object wakes; the callback stores
		// info.list in _Info.
		CorrespondenceManager corrManager = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
		base.StartCoroutine(corrManager.GetOtoshidamaInfo(info =>
				{
					_Info = info.list;
				}));
	}

	protected override void Start()
	{
		base.Start();
		// The page content stays hidden until ActivateContents(true) turns menuRoot on.
		menuRoot.SetActive(false);
	}

	public override void MyUpdate()
	{
		curSub = AnalyzeSubPage();

		base.MyUpdate();

		switch (curSub)
		{
			case Sub.PurchaseProduct:
				// The purchase view is not built while the country view is still leaving; after
				// its container is dismissed, a later frame reaches the code below.
				if (countryView != null)
				{
					viewContainerForCountry.MoveAndDestroy();
					return;
				}
				if (breakCurseWindow != null)
					Destroy(breakCurseWindow);
				if (authenticationWindow != null)
					Destroy(authenticationWindow.gameObject);

				if (otoshidamaView != null)
				{
					otoshidamaView.MoveAndDestroy();
					viewContainerForotoshidamaView.MoveAndDestroy();
				}

				// Builds the purchase container 50 units up, places the purchase view inside it,
				// and starts its fit animation.
				if (viewContainerForPurchase == null)
				{
					viewContainerForPurchase = Instantiate<GameObject>(viewContainerPrefab).GetComponent<ViewContainer>();
					GameManager.AdjustForUI(viewContainerForPurchase.transform, transform.GetChild(0), new Vector3(0, 0));
					viewContainerForPurchase.transform.localPosition = new Vector2(0, 50);
					purchaseView = Instantiate<GameObject>(purchaseViewPrefab).GetComponent<PurchaseView>();
					GameManager.AdjustForUI(purchaseView.transform, viewContainerForPurchase.transform, new Vector3(0, 0));
					viewContainerForPurchase.MoveAndFit();
				}
				break;
			case Sub.Defection:
				// Waits for the purchase list container to be gone before building the defection
				// screen.
				if (viewContainerForPurchase != null)
				{
					viewContainerForPurchase.MoveAndDestroy();
					return;
				}
				if (breakCurseWindow != null)
					Destroy(breakCurseWindow);
				if (authenticationWindow != null)
					Destroy(authenticationWindow.gameObject);

				if (otoshidamaView != null)
				{
					otoshidamaView.MoveAndDestroy();
					viewContainerForotoshidamaView.MoveAndDestroy();
				}

				if (defectionWindow == null)
				{
					defectionWindow = Instantiate<GameObject>(defectionWindowPrefab).GetComponent<DefectionWindow>();
					GameManager.AdjustForUI(defectionWindow.transform, transform.GetChild(0), new Vector3(0, 0));
					defectionWindow.transform.localPosition = new Vector2(0f, -55f);
				}
				//仮の国
				if (viewContainerForCountry == null && !CountryMenu.loadingCountryData)
				{
					// Static flag that stops every frame from starting another request while one
					// is running; GetCropRanking clears it after building the country view.
					CountryMenu.loadingCountryData = true;
					StartCoroutine(GetCropRanking());
				}
				break;
			case Sub.BreakCurse:
				//もし他のが残っていたら遷移する
				if (viewContainerForPurchase != null)
				{
					viewContainerForPurchase.transform.SetParent(transform);
					viewContainerForPurchase.MoveAndDestroy();
				}
				if (countryView != null)
				{
					viewContainerForCountry.transform.SetParent(transform);
					viewContainerForCountry.MoveAndDestroy();
				}
				if (defectionWindow != null)
				{
					defectionWindow.MoveAndDestroy(immediate: true);
				}
				if (authenticationWindow != null)
					Destroy(authenticationWindow.gameObject);

				if (otoshidamaView != null)
				{
					otoshidamaView.MoveAndDestroy();
					viewContainerForotoshidamaView.MoveAndDestroy();
				}

				if (breakCurseWindow == null)
				{
					breakCurseWindow = Instantiate<GameObject>(breakCurseWindowPrefab).GetComponent<BreakCurseWindow>();
					GameManager.AdjustForUI(breakCurseWindow.transform, transform, new Vector3(0, 0));
				}
				break;
			case Sub.Authentication:
				//もし他のが残っていたら遷移する
				if (viewContainerForPurchase != null)
				{
					viewContainerForPurchase.transform.SetParent(transform);
					viewContainerForPurchase.MoveAndDestroy();
				}
				if (countryView != null)
				{
					viewContainerForCountry.transform.SetParent(transform);
					viewContainerForCountry.MoveAndDestroy();
				}
				if (defectionWindow != null)
				{
					defectionWindow.MoveAndDestroy(immediate: true);
				}
				if (breakCurseWindow != null)
					Destroy(breakCurseWindow.gameObject);

				if (otoshidamaView != null)
				{
					otoshidamaView.MoveAndDestroy();
					viewContainerForotoshidamaView.MoveAndDestroy();
				}

				if (authenticationWindow == null)
				{
					authenticationWindow = Instantiate<GameObject>(authenticationWindowPrefab).GetComponent<AuthenticationWindow>();
					GameManager.AdjustForUI(authenticationWindow.transform, transform, new Vector3(0, 0));
				}
				else
				{
					// In sort mode, the window is dismissed through
					// authenticationWindow.MoveAndDestroy while its table view exists, and a sort
					// view is created once neither view exists. Going back reverses this: after
					// BackFromGeneralSort(3), the sort view is dismissed, then sort type 3 is
					// applied and the table view is rebuilt.
					if (sortingInAuthentication)
					{
						if (authenticationWindow.TableViewExists())
						{
							authenticationWindow.MoveAndDestroy();
						}
						else if (!authenticationWindow.SortViewExists())
						{
							authenticationWindow.CreateSortView();
						}
					}
					else
					{
						if (authenticationWindow.SortViewExists())
						{
							authenticationWindow.MoveAndDestroy();
						}
						else if (!authenticationWindow.TableViewExists())
						{
							authenticationWindow.SetSortType(curAuthenticationSortIndex);
							authenticationWindow.CreateTableView();
						}
					}
				}
				break;

			case Sub.Otoshidama:
				if (countryView != null)
				{
					viewContainerForCountry.MoveAndDestroy();
					return;
				}
				if (breakCurseWindow != null)
					Destroy(breakCurseWindow);
				if (authenticationWindow != null)
					Destroy(authenticationWindow.gameObject);


				// Builds the otoshidama view in its own container, offset 20 units up inside it.
				if (otoshidamaView == null)
				{
					viewContainerForotoshidamaView = Instantiate<GameObject>(viewContainerPrefab).GetComponent<ViewContainer>();
					GameManager.AdjustForUI(viewContainerForotoshidamaView.transform, transform.GetChild(0), new Vector3(0, 0));
					otoshidamaView = Instantiate<GameObject>(otoshidamaViewPrefab).GetComponent<OtoshidamaView>();
					GameManager.AdjustForUI(otoshidamaView.transform, viewContainerForotoshidamaView.transform, new Vector3(0, 20, 0));
					viewContainerForotoshidamaView.MoveAndFit();
				}
				break;

			// Also reached by ChargeStamina, ExpandGeneral and ExpandItem, which have no view of
			// their own: every open view is dismissed and sort mode is reset.
			case Sub.None:
			default:

				//全部を殺す
				if (viewContainerForPurchase != null)
				{
					viewContainerForPurchase.transform.SetParent(transform);
					viewContainerForPurchase.MoveAndDestroy();
				}
				if (countryView != null)
				{
					viewContainerForCountry.transform.SetParent(transform);
					viewContainerForCountry.MoveAndDestroy();
				}
				if (defectionWindow != null)
				{
					defectionWindow.MoveAndDestroy(immediate: true);
				}
				if (breakCurseWindow != null)
					Destroy(breakCurseWindow.gameObject);

				if (otoshidamaView != null)
				{
					otoshidamaView.MoveAndDestroy();
					viewContainerForotoshidamaView.MoveAndDestroy();
				}

				if (authenticationWindow != null)
					Destroy(authenticationWindow.gameObject);

				sortingInAuthentication = false;
				break;
		}
	}

	protected void Init()
	{
		var screenRoot = menuRoot.transform;

		// Adds the dark screen only if none exists under menuRoot and none is held in the field,
		// at 100x scale and half alpha.
		if (!screenRoot.transform.FindChild("DarkScreen(Clone)") && darkScreen == null)
		{
			darkScreen = Instantiate<GameObject>(darkScreenPrefab).GetComponent<DarkScreen>();
			Vector3 size = Vector3.one * 100f;
			GameManager.AdjustForUI(darkScreen.transform, screenRoot, new Vector3(0, 0), size);
			darkScreen.m_alpha = .5f;
			darkScreen.GetComponent<DarkScreen>().SetContentWith("ShopHome");
		}
	}

	protected override bool CheckDisplayFlag()
	{
		if (GameManager.cur_page == GameManager.PAGE.SHOP)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// On hide, the dark screen is moved out of menuRoot onto this object before menuRoot is
	/// deactivated.
	/// </summary>
	protected override void ActivateContents(bool key)
	{
		if (key)
		{
			menuRoot.SetActive(key);
			Init();
		}
		else
		{
			//ビューを殺す
			if (darkScreen != null)
				darkScreen.transform.SetParent(transform);
			//ルートを殺す
			menuRoot.SetActive(key);
		}
	}

	public override void SwitchToSort()
	{
        Pritevo.Utility.NotEditor.Debug.LogWarning("鑑定画面並び替え");
		sortingInAuthentication = true;
	}

	public override void BackFromGeneralSort(int sortType)
	{
        Pritevo.Utility.NotEditor.Debug.LogWarning("鑑定画面並び替え: "+ sortType);
		curAuthenticationSortIndex = sortType;
		sortingInAuthentication = false;
	}

	/// <summary>
	/// Both "Authentication" and "Estimate" open the appraisal sub-page; an empty or unknown name
	/// maps to None.
	/// </summary>
	private Sub AnalyzeSubPage()
	{
		//遷移の子犬を判断
		switch (GameManager.curDirectoryName.ToString())
		{
			case "Purchase":
				return Sub.PurchaseProduct;
			case "Charge":
				return Sub.ChargeStamina;
			case "ExpandUnitCapacity":
				return Sub.ExpandGeneral;
			case "ExpandItemCapacity":
				return Sub.ExpandItem;
			case "Defection":
				return Sub.Defection;
			case "Authentication":
			case "Estimate":
				return Sub.Authentication;
			case "BreakCurse":
				return Sub.BreakCurse;

			// --- Add Start ---
			case "Otoshidama":
				return Sub.Otoshidama;
			// --- Add End ---

			case "":
			default:
				return Sub.None;
		}
	}

	public void DisplayConfirmationForNewCountry()
	{
		// Only one confirmation window can be open at a time.
		if (window != null)
			return;

		window = Instantiate<GameObject>(windowPrefab).GetComponent<ConfirmWindow>();
		string country = countryView.countryNameCenter;
		window.transform.GetChild(2).GetComponent<UILabel>().fontSize = 30;
		
		string message = "所属国を「" + country + "」にします。 \n\nよろしいですか？";
		string title = "所属国を決定";
		int selectIndex = CountryView.countryIndexCenter;
		// The brand index is the centered country's index plus one, e.g. index 0 gives 1.
		int brandIndex = selectIndex + 1;
		// A dark screen is requested only when none already exists in the scene.
		window.Init(0, brandIndex, message, ConfirmWindow.Type.NewCountry, title, withDarkScreen: !GameObject.Find("DarkScreen(Clone)"));
	}


	private IEnumerator GetCropRanking()
	{
		CorrespondenceManager.CropRanking_rv result = null;
		var coroutine = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>().GetCropRanking((rv) =>
		{
			result = rv;
		});
		yield return StartCoroutine(coroutine);

		// A null result means the request gave no data; the method stops before touching the
		// country list.
		if (result == null)
		{
            Pritevo.Utility.NotEditor.Debug.LogWarning("石高ランキング情報取得失敗");
			yield break;
		}

		CountryMenu.countries.Clear();
		foreach (var ranking in result.ranking)
		{
			CountryMenu.countries.Add(new Country(ranking));
		}

		// Exchange sort in ascending index order; for example, indexes [3,1,2] become [1,2,3].
		for (var i = 0; i < CountryMenu.countries.Count; i++)
		{
			for (var j = i + 1; j < CountryMenu.countries.Count; j++)
			{
				if (CountryMenu.countries[i].index > CountryMenu.countries[j].index)
				{
					var tmp = CountryMenu.countries[i];
					CountryMenu.countries[i] = CountryMenu.countries[j];
					CountryMenu.countries[j] = tmp;
				}
			}
		}

		// Builds the country picker 5 units down inside a new container, initialises it for the
		// defection flow, and starts the fit animation.
		viewContainerForCountry = Instantiate<GameObject>(viewContainerPrefab).GetComponent<ViewContainer>();
		GameManager.AdjustForUI(viewContainerForCountry.transform, transform.GetChild(0), new Vector3(0, 0));
		viewContainerForCountry.transform.localPosition = new Vector2(0, -5);
		countryView = Instantiate<GameObject>(countryViewPrefab).GetComponent<CountryView>();
		GameManager.AdjustForUI(countryView.transform, viewContainerForCountry.transform, new Vector3(0, 0));
		countryView.Init("Defection");
		viewContainerForCountry.MoveAndFit();
		CountryMenu.loadingCountryData = false;
	}

	enum Sub
	{
		PurchaseProduct,
		ChargeStamina,
		ExpandGeneral,
		ExpandItem,
		Defection,
		Authentication,
		BreakCurse,
		Otoshidama,
		None,
	}

	/// <summary>
	/// Ignored when no otoshidama view is open; otherwise the view's gold and silver are updated
	/// before ExChanged is called with the item.
	/// </summary>
	public void ExChangedOtoshidamaItem(Item item, int gold, int silver)
	{
		if (otoshidamaView != null)
		{
			otoshidamaView.Gold = gold;
			otoshidamaView.Silver = silver;
			otoshidamaView.ExChanged(item);
		}
	}
}
