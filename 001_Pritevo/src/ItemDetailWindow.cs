/*
 * Shows a sliding detail panel for one item, with background, name, card picture and description,
 * plus for weapons and armor a scrolling list of stat rows. The rows hold either plain values or
 * before/after pairs that compare a current item with a candidate. Awake caches child transforms
 * by index and reuses or creates a dark backdrop, so the prefab's child order must match. One of
 * the UpdateStatus variants then picks the layout, and the two label lists drive
 * GetItemStatusNumber and GetItemStatusDisplay, which map each label to an item field. Yes, No and
 * the back button lead to confirm windows, the general detail window's equip call, the supply-use
 * coroutines, the appraisal tab or closing.
 */
using DG.Tweening;
using Pritevo.Audio;
using Pritevo.MasterDataManager;
using Pritevo.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemDetailWindow : TweeningObject
{
	/// <summary>
	/// Name/value pair for one plain stat row, turned into a node by the Status overload of
	/// CreateNodes.
	/// </summary>
	private class Status
	{
		public string name
		{
			get;
			set;
		}

		public string value
		{
			get;
			set;
		}

		public Status(string name, string value)
		{
			this.name = name;
			this.value = value;
		}
	}

	/// <summary>
	/// One comparison row. The integer before/after values and their display strings are kept
	/// separately and passed together to ItemStatusNode.Init by the Change overload of CreateNodes.
	/// </summary>
	private class Change
	{
		public string name
		{
			get;
			set;
		}

		public int before
		{
			get;
			set;
		}

		public string beforeStr
		{
			get;
			set;
		}

		public int after
		{
			get;
			set;
		}

		public string afterStr
		{
			get;
			set;
		}

		public Change(string name, int before, int after, string beforeStr, string afterStr)
		{
			// Logs each comparison row as it is built, so every label shows up once per comparison
			// UpdateStatus call.
			NotEditor.Debug.LogFormat("{0}: {1} ({2}) -> {3} ({4})", new object[]
			{
				name,
				before,
				beforeStr,
				after,
				afterStr
			});
			this.name = name;
			this.before = before;
			this.after = after;
			this.beforeStr = beforeStr;
			this.afterStr = afterStr;
		}
	}

	/// <summary>
	/// Signature of Destroy_cb, which Remove invokes before anything else.
	/// </summary>
	public delegate void ItemDetailWindowDestroy_cb();

	/// <summary>
	/// Item currently shown. Each UpdateStatus variant sets it, and Yes, the supply coroutines and
	/// the price text read it.
	/// </summary>
	private Item m_item;

	/// <summary>
	/// Only the four-argument UpdateStatus assigns this. Yes reads its curse flag for non-supply
	/// items, and the supply coroutines pass it to the general detail window.
	/// </summary>
	private General m_general;

	private UILabel itemName;

	private UILabel lv;

	private UILabel elem;

	private UILabel atk;

	[SerializeField]
	private GeneralStatusNode statusNodePrefab;

	[SerializeField]
	private GameObject darkScreenPrefab;

	private DarkScreen darkScreen;

	private Transform statusChangeViewContainer;

	private Transform statusChangeView;

	private Transform infoSet;

	private Transform buttonSet;

	private Transform confirmSet;

	private Transform backSet;

	private Transform bgBase;

	private UILabel instruction;

	private UISprite priceFrame;

	private UILabel priceValue;

	[SerializeField]
	private ItemStatusNode itemStatusNodePrefab;

	[SerializeField]
	private ConfirmWindow windowPrefab;

	private ConfirmWindow window;

	[SerializeField]
	private UIScrollBar scrollBar;

	[SerializeField]
	private CardImage cardImagePrefab;

	private CardImage cardImage;

	private Transform m_cardImageBase;

	/// <summary>
	/// Row labels and their order for weapon stats. Each string is also the key matched in
	/// GetItemStatusNumber and GetItemStatusDisplay. A label renamed here and not there falls
	/// through to 0 and an empty string.
	/// </summary>
	private List<string> stWeaponStr = new List<string>
	{
		"武器タイプ",
		"攻撃力",
		"射程",
		"攻撃発生F",
		"同時攻撃数",
		"命中率",
		"攻撃回数",
		"呪い",
		"補正値",
		"補正限界値"
	};

	/// <summary>
	/// Row labels for armor, used the same way as the weapon list. For armor the attack label
	/// resolves to armor_atk rather than atk.
	/// </summary>
	private List<string> stArmorStr = new List<string>
	{
		"防御力",
		"攻撃力",
		"被弾率補正",
		"属性耐性(剛)",
		"属性耐性(智)",
		"属性耐性(迅)",
		"属性耐性(気)",
		"HP補正値",
		"呪い",
		"補正値",
		"補正限界値"
	};

	/// <summary>
	/// Children of the first child, all hidden in Awake. Index 0 is the weapon/armor comparison
	/// background, 1 supply use, 2 plain weapon/armor/undefined details, 3 the compact layouts.
	/// Later code only turns them on.
	/// </summary>
	private List<GameObject> bgSprites = new List<GameObject>();

	/// <summary>
	/// Remove compares this against "gacha_newGeneral" to choose a delayed destroy.
	/// </summary>
	private string m_situation = "default";

    public ItemDetailWindow.ItemDetailWindowDestroy_cb Destroy_cb { get; set; }

    /// <summary>
    /// Empty override, so the base class's Update logic does not run for this window.
    /// </summary>
    protected override void Update()
	{
	}

	protected override void Awake()
	{
		// Child order of the prefab is fixed here: 0 backgrounds, 1 info, 2 status view container,
		// 3 buttons. Reordering children in the prefab breaks every lookup below.
		this.bgBase = base.transform.GetChild(0).transform;
		for (int i = 0; i < this.bgBase.childCount; i++)
		{
			GameObject gameObject = this.bgBase.GetChild(i).gameObject;
			this.bgSprites.Add(gameObject);
			gameObject.SetActive(false);
		}
		this.infoSet = base.transform.GetChild(1).transform;
		// Inside infoSet, child 0 is the name label and child 2 the description label. The card
		// base and price are found by name instead.
		this.itemName = this.infoSet.GetChild(0).GetComponent<UILabel>();
		this.m_cardImageBase = this.infoSet.FindChild("CardImageBase");
		this.instruction = this.infoSet.GetChild(2).GetComponent<UILabel>();
		this.priceFrame = base.transform.FindChild("Info/Price").GetComponent<UISprite>();
		this.priceValue = base.transform.FindChild("Info/Price/Value").GetComponent<UILabel>();
		this.statusChangeViewContainer = base.transform.GetChild(2);
		// Stat nodes and the scroll bar are parented to this first child of the container.
		this.statusChangeView = this.statusChangeViewContainer.GetChild(0);
		this.statusChangeView.gameObject.layer = LayerMask.NameToLayer("UI");
		this.buttonSet = base.transform.GetChild(3);
		// The button set holds the confirm group at child 0 and the back group at child 1. The
		// layouts toggle them against each other.
		this.confirmSet = this.buttonSet.GetChild(0);
		this.backSet = this.buttonSet.GetChild(1);
		// Fills the inherited ease fields with OutBack and InBack.
		this.myEase = Ease.OutBack;
		this.myEase2 = Ease.InBack;
		
		// Both layer objects must exist, because .transform is read directly on the Find results.
		Transform transform = GameObject.Find("DarkScreenLayer").transform;
		Transform transform2 = GameObject.Find("DarkScreenLayer3").transform;
		Transform transform3 = null;
		// An existing dark screen is reused before a new one is made, first from DarkScreenLayer
		// and then from DarkScreenLayer3. Cancel is called on a reused screen, and if it came from
		// the second layer, that layer becomes the parent passed to AdjustForUI. Otherwise a fresh
		// screen is instantiated and placed under DarkScreenLayer.
		if ((transform3 = transform.FindChild("DarkScreen(Clone)")) != null)
		{
			this.darkScreen = transform3.GetComponent<DarkScreen>();
			this.darkScreen.Cancel();
		}
		else if ((transform3 = transform2.FindChild("DarkScreen(Clone)")) != null)
		{
			this.darkScreen = transform3.GetComponent<DarkScreen>();
			this.darkScreen.Cancel();
			transform = transform2;
		}
		else
		{
			this.darkScreen = UnityEngine.Object.Instantiate<GameObject>(this.darkScreenPrefab).GetComponent<DarkScreen>();
		}
		// The backdrop is placed at the layer origin with a scale of 10 on every axis.
		Vector3 s = Vector3.one * 10f;
		GameManager.AdjustForUI(this.darkScreen.transform, transform, Vector3.zero, s);
		this.darkScreen.m_alpha = 0.5f;
		// Turning the object off and on again makes Unity call OnDisable and OnEnable, so
		// enable-time logic runs after m_alpha is set to 0.5.
		this.darkScreen.gameObject.SetActive(false);
		this.darkScreen.gameObject.SetActive(true);
		// Horizontal slide distance. MoveAndFit adds it to the start position and MoveAndDestroy
		// passes its negation.
		this.offset = new Vector3(480f, 0f);
	}

	/// <summary>
	/// Changes the backdrop opacity after Awake has set it to 0.5.
	/// </summary>
	public void SetDarkAlpha(float alpha)
	{
		this.darkScreen.m_alpha = alpha;
	}

	/// <summary>
	/// Builds the comparison view for equipping itemAfter. For weapons and armor it makes one
	/// Change row per label, then an ability row, then a scroll bar. Supply items switch to the use
	/// dialogue and return, and any other type returns with only the card image placed. With
	/// itemBefore null, every row gets before 0 and an empty before string, and the ability row is
	/// skipped.
	/// </summary>
	public void UpdateStatus(Item itemBefore, Item itemAfter, Item.ItemType itemType, General targetGeneral)
	{
		this.m_item = itemAfter;
		this.m_general = targetGeneral;
		if (this.m_item.item_data.is_curse == "1")
		{
			NotEditor.Debug.Log("This item is cursed");
		}
		List<ItemDetailWindow.Change> list = new List<ItemDetailWindow.Change>();
		this.SetCardImage(this.m_item);
		// Card base position and scale are set here and in both other UpdateStatus variants with
		// the same values.
		this.m_cardImageBase.transform.localPosition = new Vector3(-92f, 3f);
		this.m_cardImageBase.transform.localScale = Vector3.one * 0.45f;
		List<string> list2 = new List<string>();
		if (itemType == Item.ItemType.Weapon)
		{
			this.bgSprites[0].SetActive(true);
			this.infoSet.transform.localPosition = new Vector3(0f, 48f);
			this.statusChangeViewContainer.transform.localPosition = new Vector3(-15f, -24.6f);
			this.buttonSet.transform.localPosition = new Vector3(0f, -92f);
			// list2 refers to the field list itself, not a copy; it is only read below.
			list2 = this.stWeaponStr;
		}
		else if (itemType == Item.ItemType.Armor)
		{
			this.bgSprites[0].SetActive(true);
			this.infoSet.transform.localPosition = new Vector3(0f, 48f);
			this.statusChangeViewContainer.transform.localPosition = new Vector3(-15f, -24.6f);
			this.buttonSet.transform.localPosition = new Vector3(0f, -92f);
			list2 = this.stArmorStr;
		}
		else
		{
			// Types other than weapon, armor and supply stop here, with the card image set but no
			// background or name text.
			if (itemType != Item.ItemType.Supply)
			{
				return;
			}
			this.bgSprites[1].SetActive(true);
			this.infoSet.transform.localPosition = new Vector3(0f, 19f);
			this.buttonSet.transform.localPosition = new Vector3(0f, -62f);
			// Swaps the confirm group's two button sprites to the use and cancel images for supply
			// items.
			this.confirmSet.GetChild(0).GetComponent<UISprite>().spriteName = "020_543item_btn_use";
			this.confirmSet.GetChild(1).GetComponent<UISprite>().spriteName = "020_121toiawase_btn_cancel";
			this.AddDialogueForUse(itemAfter);
			return;
		}
		this.itemName.text = this.m_item.name;
		// For each label, the number comes from GetItemStatusNumber and the text from
		// GetItemStatusDisplay, once for itemBefore and once for itemAfter.
		for (int i = 0; i < list2.Count; i++)
		{
			string name = list2[i];
			int before = (itemBefore != null) ? this.GetItemStatusNumber(itemBefore, list2[i]) : 0;
			string beforeStr = (itemBefore != null) ? this.GetItemStatusDisplay(itemBefore, list2[i]) : string.Empty;
			int after = this.GetItemStatusNumber(itemAfter, list2[i]);
			string afterStr = this.GetItemStatusDisplay(itemAfter, list2[i]);
			ItemDetailWindow.Change item = new ItemDetailWindow.Change(name, before, after, beforeStr, afterStr);
			list.Add(item);
		}
		// The ability comparison is appended after the label rows, so it is always the last node.
		this.AddAbilityChangeNode(ref itemBefore, ref itemAfter, ref list);
		this.CreateNodes(list);
		// A new scroll bar is created on every call and given the scroll view's panel depth so it
		// draws at the same level before being attached as the vertical bar.
		UIScrollBar uIScrollBar = UnityEngine.Object.Instantiate<UIScrollBar>(this.scrollBar);
		uIScrollBar.transform.SetParent(this.statusChangeView.transform.parent);
		uIScrollBar.GetComponent<UIPanel>().depth = this.statusChangeView.GetComponent<UIPanel>().depth;
		uIScrollBar.transform.localPosition = new Vector2(120f, -5.9f);
		uIScrollBar.transform.localScale = (Vector3.one * 0.7f);
		this.statusChangeView.GetComponent<UIScrollView>().verticalScrollBar = uIScrollBar;
		this.instruction.text = itemAfter.inst;
	}

	/// <summary>
	/// Switches to the use layout: hides the stat list and back button, shows the confirm group,
	/// and fills the name and description from the item.
	/// </summary>
	public void AddDialogueForUse(Item item)
	{
		this.m_item = item;
		this.itemName.text = this.m_item.name;
		this.statusChangeViewContainer.gameObject.SetActive(false);
		this.backSet.gameObject.SetActive(false);
		this.confirmSet.gameObject.SetActive(true);
		this.instruction.text = this.m_item.inst;
	}

	/// <summary>
	/// Replaces any previous card picture with a new instance under the card base. The old object's
	/// Destroy is deferred to the end of the frame by Unity.
	/// </summary>
	private void SetCardImage(Item item)
	{
		if (this.cardImage != null)
		{
			UnityEngine.Object.Destroy(this.cardImage.gameObject);
		}
		this.cardImage = UnityEngine.Object.Instantiate<CardImage>(this.cardImagePrefab);
		GameManager.AdjustForUI(this.cardImage.transform, this.m_cardImageBase.transform, default(Vector3), default(Vector3));
		this.cardImage.cardName = item.imageName;
	}

	/// <summary>
	/// Same as SetCardImage, but the picture name comes from the character id, padded to three
	/// digits: id 7 gives "busho_007".
	/// </summary>
	private void SetCardImageChar(MdCharacter _chara)
	{
		if (this.cardImage != null)
		{
			UnityEngine.Object.Destroy(this.cardImage.gameObject);
		}
		this.cardImage = UnityEngine.Object.Instantiate<CardImage>(this.cardImagePrefab);
		GameManager.AdjustForUI(this.cardImage.transform, this.m_cardImageBase.transform, default(Vector3), default(Vector3));
		this.cardImage.cardName = string.Format("busho_{0:D3}", _chara.id);
	}

	/// <summary>
	/// Read-only detail view. An unknown item gets the appraisal layout with price and an appraisal
	/// button. Supply and Ralmerex get the compact layout with only the back button, and Undefined
	/// gets the details background with no rows. Weapons and armor get plain stat rows and a scroll
	/// bar. Other types also reach the scroll bar step, but with an empty row list.
	/// </summary>
	public void UpdateStatus(Item item, string situation = "default")
	{
		NotEditor.Debug.LogFormat("UpdateStatus: {0} ({1})", new object[]
		{
			item,
			item.unknown
		});
		this.m_situation = situation;
		this.m_item = item;
		this.itemName.text = item.name;
		this.instruction.text = this.m_item.inst;
		this.SetCardImage(this.m_item);
		this.m_cardImageBase.transform.localPosition = new Vector3(-92f, 3f);
		this.m_cardImageBase.transform.localScale = Vector3.one * 0.45f;
		if (item.unknown)
		{
			// Hides the Info/Name object by path for unidentified items. The price frame is shown
			// instead.
			base.transform.FindChild("Info").FindChild("Name").gameObject.SetActive(false);
			this.bgSprites[3].SetActive(true);
			this.infoSet.transform.localPosition = new Vector3(0f, 11f);
			this.buttonSet.transform.localPosition = new Vector3(0f, -52f);
			this.priceFrame.gameObject.SetActive(true);
			this.priceValue.text = this.m_item.price.ToString();
			// The old UIButton is destroyed and a new one added, so MoveToAuthentication becomes
			// the click handler in place of whatever the prefab wired. The Destroy is deferred, so
			// both components exist until the frame ends.
			UISprite component = this.confirmSet.FindChild("Yes").GetComponent<UISprite>();
			component.spriteName = "020_55syoji_btn_kantei";
			UIButton uIButton = component.GetComponent<UIButton>();
			UnityEngine.Object.Destroy(uIButton);
			uIButton = component.gameObject.AddComponent<UIButton>();
			EventDelegate.Add(uIButton.onClick, new EventDelegate.Callback(this.MoveToAuthentication));
			return;
		}
		// Known items hide the confirm group and show only the back button.
		this.confirmSet.gameObject.SetActive(false);
		this.backSet.gameObject.SetActive(true);
		if (item.itemType == Item.ItemType.Supply)
		{
			this.bgSprites[3].SetActive(true);
			this.infoSet.transform.localPosition = new Vector3(0f, 11f);
			this.buttonSet.transform.localPosition = new Vector3(0f, -52f);
			return;
		}
		if (item.itemType == Item.ItemType.Ralmerex)
		{
			this.bgSprites[3].SetActive(true);
			this.infoSet.transform.localPosition = new Vector3(0f, 11f);
			this.buttonSet.transform.localPosition = new Vector3(0f, -52f);
			return;
		}
		this.bgSprites[2].SetActive(true);
		this.infoSet.transform.localPosition = new Vector3(0f, 41f);
		this.buttonSet.transform.localPosition = new Vector3(0f, -85.6f);
		if (item.itemType == Item.ItemType.Undefined)
		{
			return;
		}
		// statusVals is captured by the ForEach lambdas, which append one row per label in list
		// order.
		List<ItemDetailWindow.Status> statusVals = new List<ItemDetailWindow.Status>();
		if (item.itemType == Item.ItemType.Weapon)
		{
			this.stWeaponStr.ForEach(delegate(string name)
		   {	statusVals.Add(new ItemDetailWindow.Status(name, this.GetItemStatusDisplay(item, name))); });
		}
		else if (item.itemType == Item.ItemType.Armor)
		{
			this.stArmorStr.ForEach(delegate(string name)
			{ statusVals.Add(new ItemDetailWindow.Status(name, this.GetItemStatusDisplay(item, name))); } );
		}
		// Ability rows follow the label rows, and both lists are passed by ref but not reassigned.
		this.AddAbilityStatusNode(ref item, ref statusVals);
		this.CreateNodes(statusVals);
		UIScrollBar uIScrollBar = UnityEngine.Object.Instantiate<UIScrollBar>(this.scrollBar);
		uIScrollBar.transform.SetParent(this.statusChangeView.transform.parent);
		uIScrollBar.GetComponent<UIPanel>().depth = this.statusChangeView.GetComponent<UIPanel>().depth;
		uIScrollBar.transform.localPosition = new Vector2(120f, -5.9f);
		uIScrollBar.transform.localScale = (Vector3.one * 0.7f);
		this.statusChangeView.GetComponent<UIScrollView>().verticalScrollBar = uIScrollBar;
		// The status container sits at -31.5 here, lower than the -24.6 used by the comparison
		// layout.
		this.statusChangeViewContainer.transform.localPosition = new Vector3(-15f, -31.5f);
	}

	/// <summary>
	/// Variant of the detail view. For Ralmerex items it shows the linked master character's
	/// picture, name and info instead of the item's own. RalmerexPiece and Zeni join Supply in the
	/// compact layout, and m_situation is reset to "default".
	/// </summary>
	public void UpdateStatusRalmerexToChar(Item item)
	{
		NotEditor.Debug.LogFormat("UpdateStatus: {0} ({1})", new object[]
		{
			item.itemType,
			item.unknown
		});
		this.m_situation = "default";
		this.m_item = item;
		if (this.m_item.itemType == Item.ItemType.Ralmerex)
		{
			// The character is looked up by ralmerex_character_id from the item's master record.
			MdCharacter _chara = General.GetMdCharacter(this.m_item.mdItem.ralmerex_character_id);
			this.SetCardImageChar(_chara);
			itemName.text = _chara.name;
			instruction.text = _chara.chara_info;		
		}
		else
		{
			this.itemName.text = item.name;
			this.instruction.text = this.m_item.inst;
			this.SetCardImage(this.m_item);
		}
		this.m_cardImageBase.transform.localPosition = new Vector3(-92f, 3f);
		this.m_cardImageBase.transform.localScale = Vector3.one * 0.45f;
		if (item.unknown)
		{
			base.transform.FindChild("Info").FindChild("Name").gameObject.SetActive(false);
			this.bgSprites[3].SetActive(true);
			this.infoSet.transform.localPosition = new Vector3(0f, 11f);
			this.buttonSet.transform.localPosition = new Vector3(0f, -52f);
			this.priceFrame.gameObject.SetActive(true);
			this.priceValue.text = this.m_item.price.ToString();
			UISprite component = this.confirmSet.FindChild("Yes").GetComponent<UISprite>();
			component.spriteName = "020_55syoji_btn_kantei";
			UIButton uIButton = component.GetComponent<UIButton>();
			UnityEngine.Object.Destroy(uIButton);
			uIButton = component.gameObject.AddComponent<UIButton>();
			EventDelegate.Add(uIButton.onClick, new EventDelegate.Callback(this.MoveToAuthentication));
			return;
		}
		this.confirmSet.gameObject.SetActive(false);
		this.backSet.gameObject.SetActive(true);
		if (item.itemType == Item.ItemType.Supply || item.itemType == Item.ItemType.RalmerexPiece || item.itemType == Item.ItemType.Zeni)
		{
			this.bgSprites[3].SetActive(true);
			// Raises the description label's depth by one on each call that takes this branch.
			this.instruction.depth++;
			this.infoSet.transform.localPosition = new Vector3(0f, 11f);
			this.buttonSet.transform.localPosition = new Vector3(0f, -52f);
			return;
		}
		if (item.itemType == Item.ItemType.Ralmerex)
		{
			this.bgSprites[3].SetActive(true);
			this.infoSet.transform.localPosition = new Vector3(0f, 11f);
			this.buttonSet.transform.localPosition = new Vector3(0f, -52f);
			return;
		}
		this.bgSprites[2].SetActive(true);
		this.infoSet.transform.localPosition = new Vector3(0f, 41f);
		this.buttonSet.transform.localPosition = new Vector3(0f, -85.6f);
		if (item.itemType == Item.ItemType.Undefined)
		{
			return;
		}
		List<ItemDetailWindow.Status> statusVals = new List<ItemDetailWindow.Status>();
		if (item.itemType == Item.ItemType.Weapon)
		{
			this.stWeaponStr.ForEach(delegate(string name)
			{ statusVals.Add(new ItemDetailWindow.Status(name, this.GetItemStatusDisplay(item, name))); });
		}
		else if (item.itemType == Item.ItemType.Armor)
		{
			this.stArmorStr.ForEach(delegate(string name)
			{ statusVals.Add(new ItemDetailWindow.Status(name, this.GetItemStatusDisplay(item, name))); });
		}
		this.AddAbilityStatusNode(ref item, ref statusVals);
		this.CreateNodes(statusVals);
		UIScrollBar uIScrollBar = UnityEngine.Object.Instantiate<UIScrollBar>(this.scrollBar);
		uIScrollBar.transform.SetParent(this.statusChangeView.transform.parent);
		uIScrollBar.GetComponent<UIPanel>().depth = this.statusChangeView.GetComponent<UIPanel>().depth;
		uIScrollBar.transform.localPosition = new Vector2(120f, -5.9f);
		uIScrollBar.transform.localScale = (Vector3.one * 0.7f);
		this.statusChangeView.GetComponent<UIScrollView>().verticalScrollBar = uIScrollBar;
		this.statusChangeViewContainer.transform.localPosition = new Vector3(-15f, -31.5f);
	}

	/// <summary>
	/// Adds one row per matching ability for weapons and armor. The ability string is split on '|',
	/// and every master ability whose name appears as a substring of a piece adds a row with that
	/// ability's info. For example, "A|B" with master names "A" and "B" gives two rows. A piece
	/// matching several master names adds several rows, and a piece matching none adds nothing.
	/// </summary>
	private void AddAbilityStatusNode(ref Item item, ref List<ItemDetailWindow.Status> statusVals)
	{
		if (item.itemType != Item.ItemType.Weapon && item.itemType != Item.ItemType.Armor)
		{
			return;
		}
		if (string.IsNullOrEmpty(item.mdItem.ability))
		{
			return;
		}
		string name = "隠し特性";
		string[] array = item.mdItem.ability.Split(new char[]
		{
			'|'
		});
		foreach (string text in array)
		{
			foreach (MdItemAbility current in MasterData.item_ability.data)
			{
				if (text.IndexOf(current.name) != -1)
				{
					statusVals.Add(new ItemDetailWindow.Status(name, current.info));
				}
			}
		}
	}

	/// <summary>
	/// Adds a single comparison row counting ability pieces, only when both items exist and are
	/// weapons or armor. A count above 0 shows one word and 0 the other. For example, "a|b" counts
	/// 2, "a" counts 1, and null or empty counts 0.
	/// </summary>
	private void AddAbilityChangeNode(ref Item itemBefore, ref Item itemAfter, ref List<ItemDetailWindow.Change> changes)
	{
		if (itemBefore == null || itemAfter == null)
		{
			return;
		}
		if (itemBefore.itemType != Item.ItemType.Weapon && itemBefore.itemType != Item.ItemType.Armor)
		{
			return;
		}
		if (itemAfter.itemType != Item.ItemType.Weapon && itemAfter.itemType != Item.ItemType.Armor)
		{
			return;
		}
		string name = "隠し特性";
		string ability = itemBefore.mdItem.ability;
		string ability2 = itemAfter.mdItem.ability;
		int num = (!string.IsNullOrEmpty(ability)) ? ability.Split(new char[]
		{
			'|'
		}).Length : 0;
		string beforeStr = (num <= 0) ? "なし" : "あり";
		int num2 = (!string.IsNullOrEmpty(ability2)) ? ability2.Split(new char[]
		{
			'|'
		}).Length : 0;
		string afterStr = (num2 <= 0) ? "なし" : "あり";
		ItemDetailWindow.Change item = new ItemDetailWindow.Change(name, num, num2, beforeStr, afterStr);
		changes.Add(item);
	}

	/// <summary>
	/// Stacks rows downward 14.5 units apart: row 0 at y 0, row 1 at -14.5, row 2 at -29. Each row
	/// is scaled to 0.8 in x and y. ResetPosition runs after all rows exist so the scroll view
	/// measures the full list.
	/// </summary>
	private void CreateNodes(List<ItemDetailWindow.Status> statusList)
	{
		float y = -14.5f;
		for (int i = 0; i < statusList.Count; i++)
		{
			ItemStatusNode itemStatusNode = UnityEngine.Object.Instantiate<ItemStatusNode>(this.itemStatusNodePrefab);
			itemStatusNode.transform.SetParent(this.statusChangeView);
			itemStatusNode.transform.localPosition = new Vector2(0f, y * (float)i);
			itemStatusNode.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
			ItemDetailWindow.Status status = statusList[i];
			itemStatusNode.Init(status.name, status.value);
		}
		this.statusChangeView.GetComponent<UIScrollView>().ResetPosition();
	}

	/// <summary>
	/// Same layout as the Status overload, but each node receives both numbers and both strings so
	/// it can show the change.
	/// </summary>
	private void CreateNodes(List<ItemDetailWindow.Change> changes)
	{
		float y = -14.5f;
		for (int i = 0; i < changes.Count; i++)
		{
			ItemStatusNode itemStatusNode = UnityEngine.Object.Instantiate<ItemStatusNode>(this.itemStatusNodePrefab);
			itemStatusNode.transform.SetParent(this.statusChangeView);
			itemStatusNode.transform.localPosition = new Vector2(0f, y * (float)i);
			itemStatusNode.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
			ItemDetailWindow.Change change = changes[i];
			itemStatusNode.Init(change.name, change.before, change.after, change.beforeStr, change.afterStr);
		}
		this.statusChangeView.GetComponent<UIScrollView>().ResetPosition();
	}

	/// <summary>
	/// Slides from the current local position to that position plus offset, 480 units along x.
	/// </summary>
	public override void MoveAndFit(float delay = 0f)
	{
		Vector3 localPosition = base.transform.localPosition;
		Vector3 localPosition2 = base.transform.localPosition + this.offset;
		base.MoveAndFit(localPosition, localPosition2, delay);
	}

	/// <summary>
	/// Passes the negated offset, moving 480 units the other way before the base class destroys the
	/// window.
	/// </summary>
	public override void MoveAndDestroy(float delay = 0f)
	{
		Vector3 offset = -this.offset;
		base.MoveAndDestroy(offset, delay);
	}

	/// <summary>
	/// Plays the cancel sound, then runs the full Remove path, including Destroy_cb.
	/// </summary>
	public void PressBackButton()
	{
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["cancel"], 1f, 0f);
		this.Remove();
	}

	/// <summary>
	/// Order: callback first, then the backdrop, then destruction. The backdrop fades and is
	/// deleted only when no ConfirmWindow clone is in the scene; otherwise it gets Cancel. In the
	/// gacha new-general case, or while a tutorial set exists, GachaMenu is told to continue and
	/// this object is destroyed after 5 seconds instead of immediately.
	/// </summary>
	public override void Remove()
	{
		if (this.Destroy_cb != null)
		{
			this.Destroy_cb();
		}
		if (this.darkScreen != null)
		{
			if (GameObject.Find("ConfirmWindow(Clone)") == null)
			{
				this.darkScreen.FadeInAndDelete(0.25f, 0.25f, true);
			}
			else
			{
				this.darkScreen.Cancel();
			}
		}
		if (this.m_situation == "gacha_newGeneral" || GameObject.Find("TutorialSet(Clone)") != null)
		{
			// A GachaMenu object must be present in this branch, since the component is read
			// directly.
			GameObject.Find("GachaMenu").GetComponent<GachaMenu>().ShowNewGeneralExpression();
			UnityEngine.Object.Destroy(base.gameObject, 5f);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	/// <summary>
	/// Decision order: a cursed general blocks any non-supply item with an info window. A cursed
	/// weapon or armor asks for confirmation unless doubleChecked is true, and uncursed ones are
	/// equipped through the general detail window. Supply asks for use confirmation and hides the
	/// buttons, and any other type just closes. The window field check stops a second dialog while
	/// one is referenced.
	/// </summary>
	public void Yes(bool doubleChecked = false)
	{
		NotEditor.Debug.Log("アイテム選択: " + this.m_item);
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"], 1f, 0f);
		if (this.m_item.itemType != Item.ItemType.Supply && this.m_general.is_curse)
		{
			if (this.window != null)
			{
				return;
			}
			this.window = UnityEngine.Object.Instantiate<ConfirmWindow>(this.windowPrefab);
			string desc = "武将が「呪い」状態なので\n装備を変更することができません。\n\n武将の呪いを「解呪」してから装備変更を行ってください。";
			// Info-only message: it explains that equipment can't change while the general is
			// cursed.
			this.window.Init(desc, "NONE", true, 0, string.Empty);
		}
		else if (this.m_item.itemType == Item.ItemType.Weapon)
		{
			if (this.m_item.item_data.is_curse == "1" && !doubleChecked)
			{
				if (this.window != null)
				{
					return;
				}
				this.window = UnityEngine.Object.Instantiate<ConfirmWindow>(this.windowPrefab);
				if (this.m_item.item_data.is_curse == "1")
				{
					string desc2 = "この武器は呪われています。\n\n装備すると「解呪の巻物」を仕様しないと装備を外すことができなくなります。";
					// A SetCursedEquipment confirmation. Calling Yes again with doubleChecked true
					// skips it and equips.
					this.window.Init(0, 0, desc2, ConfirmWindow.Type.SetCursedEquipment, "NONE", 0, true, string.Empty, null, null, null);
				}
			}
			else
			{
				// Requires a GeneralDetailWindow clone in the scene, which performs the equip.
				GameObject.Find("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow>().SetEquip(this.m_item, Item.ItemType.Weapon);
			}
		}
		else if (this.m_item.itemType == Item.ItemType.Armor)
		{
			if (this.m_item.item_data.is_curse == "1" && !doubleChecked)
			{
				if (this.window != null)
				{
					return;
				}
				this.window = UnityEngine.Object.Instantiate<ConfirmWindow>(this.windowPrefab);
				if (this.m_item.item_data.is_curse == "1")
				{
					string desc3 = "この防具は呪われています。\n\n装備すると「解呪の巻物」を仕様しないと装備を外すことができなくなります。";
					this.window.Init(0, 0, desc3, ConfirmWindow.Type.SetCursedEquipment, "NONE", 0, true, string.Empty, null, null, null);
				}
			}
			else
			{
				GameObject.Find("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow>().SetEquip(this.m_item, Item.ItemType.Armor);
			}
		}
		else if (this.m_item.itemType == Item.ItemType.Supply)
		{
			if (this.window != null)
			{
				return;
			}
			this.window = UnityEngine.Object.Instantiate<ConfirmWindow>(this.windowPrefab);
			string title = "アイテムの使用";
			string desc4 = "チェックしたアイテムを使用します\n本当によろしいですか？";
			this.window.Init(0, 0, desc4, ConfirmWindow.Type.UseItem, title, 0, true, string.Empty, null, null, null);
			// Buttons are hidden while the use confirmation is open. The UseItem window handles
			// what follows.
			this.buttonSet.gameObject.SetActive(false);
		}
		else
		{
			this.MoveAndDestroy(0f);
		}
	}

	/// <summary>
	/// Waits for GameManager's UseSupply on the Main Camera object to finish, then slides this
	/// window out and refreshes the general detail window with m_general.
	/// </summary>
	public IEnumerator UseSupply()
	{
		NotEditor.Debug.Log("アイテム使用: " + this.m_item);
		yield return base.StartCoroutine(GameObject.Find("Main Camera").GetComponent<GameManager>().UseSupply(this.m_item, false));
		this.MoveAndDestroy(0f);
		GeneralDetailWindow generalDetailWindow = GameObject.Find("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow>();
		generalDetailWindow.UpdateStatus(this.m_general, null);
		yield break;
	}

	/// <summary>
	/// Uses every item selected in DeckMenu's multi-selection. Without a DeckMenu object it ends at
	/// once and the window stays open.
	/// </summary>
	public IEnumerator UseMultiSupply()
	{
		GameObject obj = GameObject.Find("DeckMenu");
		if (obj == null)
		{
			yield break;
		}
		DeckMenu deckMenu = obj.GetComponent<DeckMenu>();
		List<int> list = deckMenu.GetMulitSelectItemIndex();
		NotEditor.Debug.Log("複数アイテム使用: " + list);
		yield return base.StartCoroutine(GameObject.Find("Main Camera").GetComponent<GameManager>().UseMultiSupply(list, false));
		this.MoveAndDestroy(0f);
		GeneralDetailWindow generalDetailWindow = GameObject.Find("GeneralDetailWindow(Clone)").GetComponent<GeneralDetailWindow>();
		generalDetailWindow.UpdateStatus(this.m_general, null);
		yield break;
	}

	/// <summary>
	/// Closes with the slide-out and no sound, unlike No.
	/// </summary>
	public void CloseWindow()
	{
		this.MoveAndDestroy(0f);
	}

	/// <summary>
	/// Ignored while the window field refers to a confirm window; otherwise plays the cancel sound
	/// and slides out.
	/// </summary>
	public void No()
	{
		if (this.window != null)
		{
			return;
		}
		SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["cancel"], 1f, 0f);
		this.MoveAndDestroy(0f);
	}

	/// <summary>
	/// Covers the screen with a fully opaque new backdrop on AnnounceLayer. Inside the fade
	/// callback it opens the "Authentication" tab node and destroys both this window's backdrop and
	/// the window itself.
	/// </summary>
	public void MoveToAuthentication()
	{
		DarkScreen fadeScreen = UnityEngine.Object.Instantiate<GameObject>(this.darkScreenPrefab).GetComponent<DarkScreen>();
		fadeScreen.m_alpha = 1f;
		GameManager.AdjustForUI(fadeScreen.transform, GameObject.Find("AnnounceLayer").transform, Vector3.zero, Vector3.one * 10f);
		fadeScreen.FadeOutAndIn(delegate
		{
			TabView TabView = GameObject.Find("TabView").GetComponent<TabView>();
			TabView.ExecuteNodeAction("Authentication", false, true);
			UnityEngine.Object.Destroy(this.darkScreen.gameObject);
			UnityEngine.Object.Destroy(base.gameObject);
		}, 0.35f, 0.25f, true, null);
	}

	/// <summary>
	/// Numeric value per label, used for comparison rows. Labels with no branch, such as the weapon
	/// type, return 0.
	/// </summary>
	private int GetItemStatusNumber(Item item, string name)
	{
		if (name != null)
		{
			if (name == "攻撃力")
			{
				if (item.itemType == Item.ItemType.Weapon)
				{
					return item.atk;
				}
				if (item.itemType == Item.ItemType.Armor)
				{
					return item.armor_atk;
				}
				return 0;
			}
			else if (name == "射程")
			{
				return item.mdItem.range;
			}
			else if (name == "攻撃発生F")
			{
				return item.mdItem.hit_frame;
			}
			else if (name == "同時攻撃数")
			{
				return item.mdItem.hit_max;
			}
			else if (name == "命中率")
			{
				return item.mdItem.hit_ratio;
			}
			else if (name == "攻撃回数")
			{
				return item.mdItem.atk_times_num;
			}
			else if (name == "防御力")
			{
				return item.def;
			}
			else if (name == "被弾率補正")
			{
				// Hit-rate correction is negated, so ac 5 returns -5, while the display string
				// shows "5%".
				return -item.mdItem.ac;
			}
			else if (name == "属性耐性(剛)")
			{
				return item.mdItem.resist_gou;
			}
			else if (name == "属性耐性(智)")
			{
				return item.mdItem.resist_chi;
			}
			else if (name == "属性耐性(迅)")
			{
				return item.mdItem.resist_jin;
			}
			else if (name == "属性耐性(気)")
			{
				return item.mdItem.resist_ki;
			}
			else if (name == "HP補正値")
			{
				return item.mdItem.hp_hosei;
			}
			else if (name == "呪い")
			{
				// Curse maps to 1 when is_curse is "1", otherwise 0.
				return (!(item.item_data.is_curse == "1")) ? 0 : 1;
			}
			else if (name == "補正値")
			{
				return item.item_data.hosei;
			}
			else if (name == "補正限界値")
			{
				return item.mdItem.hosei_max;
			}
			else if (name == "特性")
			{
				return 0;
			}
		}
		return 0;
	}

	/// <summary>
	/// Display text per label. Signed stats use the "+#;-#;0" format, so 3 becomes "+3", -2 becomes
	/// "-2" and 0 becomes "0". Others append a unit suffix or use a prepared string, and unmatched
	/// labels return an empty string.
	/// </summary>
	private string GetItemStatusDisplay(Item item, string name)
	{
		if (name != null)
		{
			if (!(name == "武器タイプ"))
			{
				if (!(name == "攻撃力"))
				{
					if (!(name == "射程"))
					{
						if (!(name == "攻撃発生F"))
						{
							if (!(name == "同時攻撃数"))
							{
								if (!(name == "命中率"))
								{
									if (!(name == "攻撃回数"))
									{
										if (!(name == "防御力"))
										{
											if (!(name == "被弾率補正"))
											{
												if (!(name == "属性耐性(剛)"))
												{
													if (!(name == "属性耐性(智)"))
													{
														if (!(name == "属性耐性(迅)"))
														{
															if (!(name == "属性耐性(気)"))
															{
																if (!(name == "HP補正値"))
																{
																	if (!(name == "呪い"))
																	{
																		if (!(name == "補正値"))
																		{
																			if (!(name == "補正限界値"))
																			{
																				if (name == "特性")
																				{
																					return "なし";
																				}
																			}
																			else
																			{
																				return item.mdItem.hosei_max.ToString("+#;-#;0");
																			}
																		}
																		else
																		{
																			return item.item_data.hosei.ToString("+#;-#;0");
																		}
																	}
																	else
																	{
																		return (!(item.item_data.is_curse == "1")) ? "なし" : "呪われている";
																	}
																}
																else
																{
																	return item.mdItem.hp_hosei.ToString("+#;-#;0");
																}
															}
															else
															{
																return item.mdItem.resist_ki.ToString("+#;-#;0");
															}
														}
														else
														{
															return item.mdItem.resist_jin.ToString("+#;-#;0");
														}
													}
													else
													{
														return item.mdItem.resist_chi.ToString("+#;-#;0");
													}
												}
												else
												{
													return item.mdItem.resist_gou.ToString("+#;-#;0");
												}
											}
											else
											{
												return item.mdItem.ac + "%";
											}
										}
										else
										{
											return item.def.ToString();
										}
									}
									else
									{
										return item.mdItem.atk_times + "回";
									}
								}
								else
								{
									return item.mdItem.hit_ratio + "%";
								}
							}
							else
							{
								return item.mdItem.hit_max + "体";
							}
						}
						else
						{
							return item.mdItem.hit_frame + "フレーム";
						}
					}
					else
					{
						return item.rangeStr;
					}
				}
				else
				{
					// Any non-weapon item, armor included, shows armor_atk here.
					if (item.itemType == Item.ItemType.Weapon)
					{
						return item.atk.ToString();
					}
					return item.armor_atk.ToString();
				}
			}
			else
			{
				return item.mdItem.weapon_type_name;
			}
		}
		return string.Empty;
	}
}
