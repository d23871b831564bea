/*
 * Drives the detail screen for one general: three stacked panels (status list, skills, trait
 * levels) that take turns in front, a side view chosen by DispMode, the trait level-up flow and
 * equipment changes. Awake builds the panels and caches their labels, while UpdateStatus must be
 * given a general before any labels are filled. Each frame Update hides stale side views one per
 * frame, creates the view for the current mode and keeps the 3D unit positioned. Trait level-ups
 * go from a button to a confirm dialog, a server request and back to UpdateStatus. Remove restores
 * the scene objects that the screen hid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Pritevo;
using Pritevo.MasterDataManager;
using Pritevo.Audio;
using Pritevo.Outgame;
using Pritevo.Utility;
using Debug = Pritevo.Utility.NotEditor.Debug;

/// <summary>
/// Extends TweeningObject, so the whole window slides in and out by the base class offset, and
/// OnCompleteDestroy runs Remove once the exit slide ends.
/// </summary>
public class GeneralDetailWindow : TweeningObject
{
    /// <summary>
    /// Root must stay the first member: Update and RemoveViewContainer compare (int)curDispMode
    /// with 0 to mean Root. Root and CvProfile both show the character portrait.
    /// </summary>
    public enum DispMode
    {
        Root,
        Weapons,
        Armors,
        Supplies,
        CvProfile,
        Sort,
    }

    // 武将の情報
    private General m_general;

    /// <summary>
    /// The first child transform. Update passes its world position every frame to place the 3D unit
    /// model under the window.
    /// </summary>
    private Transform myImageBase;
    /// <summary>
    /// Resolved lazily from the "UnitRoot" object on the first UpdateStatus call, so it stays null
    /// until a general has been shown.
    /// </summary>
    private OutgameUnitView unitView;

    // 詳細画面の見出し以下のステータス類
    // カードが存在しない場合は空欄
    private string[] statusTitles = {
      "レベル","属性","経験値","コスト",
      "HP","攻撃力","防御力","射程",
      "移動速度","攻撃間隔","命中率","状態",
      "装備武器","装備防具","補正値","隠し特性"
    };

    /// <summary>
    /// Shown only while the general is a favourite. Update re-syncs it each frame, so a favourite
    /// change made elsewhere appears without a full refresh.
    /// </summary>
    private UISprite favoriteIcon;
    /// <summary>
    /// Slides in from 100 units to the right when the status window is built, and is fully opaque
    /// only in Root mode.
    /// </summary>
    private UISprite loveMeter;
    private FavoriteButton favoriteButton;
    /// <summary>
    /// Holds up to five star sprites. UpdateStatus hides the ones above the rarity and shifts the
    /// row to keep the lit stars centered.
    /// </summary>
    private Transform starBase;
    /// <summary>
    /// Captured once at build time so each recentering starts from the same origin instead of
    /// adding up shifts.
    /// </summary>
    private Vector2 starBaseOrigin;
    [SerializeField]
    private UISprite star;
    /// <summary>
    /// Every status label below is null until AttachReference matches its title in statusTitles.
    /// </summary>
    private UILabel generalName;
    private UILabel lv;
    private UILabel elem;
    private UILabel exp;
    private UILabel cost;
    private UILabel hp;
    private UILabel atk;
    private UILabel def;
    private UILabel range;
    private UILabel mspd;
    private UILabel aspd;
    private UILabel hit_ratio;
    private UILabel cond;
    private UILabel weapon;
    private UILabel armor;
    private UILabel adjust;
    private UILabel friendly;
    /// <summary>
    /// Shows the player's trait point total, not a per-general value.
    /// </summary>
    private UILabel tokusei;
    /// <summary>
    /// Set only to a yes/no text by UpdateAbilityStatus, depending on whether the equipped items
    /// carry any ability.
    /// </summary>
    private UILabel ability;

    // スキル詳細（ばさみ）
    private ScrollLabel PADesc;
    /// <summary>
    /// This label and the ones below it are filled both in CreateSkillWindow (if a general is
    /// already set) and again in UpdateStatus.
    /// </summary>
    private UILabel skillName;
    private ScrollLabel skillDesc;
    private UILabel LSName;
    private ScrollLabel LSDesc;

    // 特性レベル
    private UILabel PowerAttackLv;
    /// <summary>
    /// Mirrors power_attack_lv and deathblow_lv from the general, which UpdateGeneralTokusei
    /// overwrites from the server response.
    /// </summary>
    private UILabel DeathBlowLv;

    // 隠し特性
    private UILabel PA_now;
    /// <summary>
    /// Displays skill_lv + 1 even at max level; PA_point shows "--" and PA_max lights up in that
    /// case instead.
    /// </summary>
    private UILabel PA_next;
    private UILabel PA_point;
    private UISprite PA_max;
    private UILabel DB_now;
    private UILabel DB_next;
    private UILabel DB_point;
    private UISprite DB_max;

    // 探索中表示オブジェクト
    private UISprite searchInfo;

    // アセット
    private DarkScreen m_darkScreen;
    /// <summary>
    /// Depth for each slot of the three-panel stack: front 30, middle 20, back 10. Child panels
    /// inside a window use this value +1 and +2 so they draw above their own background.
    /// </summary>
    private static int[] windowDepth = { 30, 20, 10 };
    private SpriteRenderer detailBack;
    private GameObject mapBase;
    private GameObject countryMenuBG;
    [SerializeField]
    private GeneralStatusNode statusNodePrefab;
    [SerializeField]
    private TableView itemViewPrefab;
    /// <summary>
    /// Shared by the weapon, armor and supply tables; only the table for the current mode exists at
    /// a time, so one field is enough.
    /// </summary>
    private TableView itemView;
    private StatusGauge gauge;
    /// <summary>
    /// Unlike the other containers, this is an existing child of the window (child 1) rather than
    /// an instantiated prefab.
    /// </summary>
    private Transform viewContainerForStatus;
    [SerializeField]
    private GameObject charaImagePrefab;
    private CharaImageOutgame charaImage;
    private Transform charaUpRoot;
    [SerializeField]
    private GameObject charaEffectPrefab;
    private GameObject charaEffect;
    private Transform nodeTop;
    private Transform statusWindowBg;
    /// <summary>
    /// Index into windowObj of the panel drawn in front: 0 status, 1 skills, 2 trait levels. The
    /// trait buttons act only while this is 2.
    /// </summary>
    private int frontWindow = 0;
    /// <summary>
    /// Base local positions for the three panels, stepped 10 units left and down so the ones behind
    /// peek out. Entry k belongs to the panel at windowObj[k].
    /// </summary>
    private Vector3[] windowPos = {
        new Vector3(-130, -10),
        new Vector3(-140, -20),
        new Vector3(-150, -30)
    };
    [SerializeField]
    private ViewContainer viewContainerForTablePrefab;
    private ViewContainer viewContainerForWeapons;
    private ViewContainer viewContainerForArmors;
    private ViewContainer viewContainerForSupplies;
    private ViewContainer viewContainerForSort;
    [SerializeField]
    private ViewContainer viewContainerForSkillsPrefab;
    private ViewContainer viewContainerForSkills;
    [SerializeField]
    private ViewContainer viewContainerForTokuseiPrefab;
    private ViewContainer viewContainerForTokusei;
    /// <summary>
    /// Set from outside through SwitchDisplayMode. Update compares it every frame against which
    /// side views exist.
    /// </summary>
    private DispMode curDispMode = DispMode.Root;
    [SerializeField]
    private GameObject sortViewPrefab;
    private SortView sortView;
    [SerializeField]
    private ItemDetailWindow itemDetailWindowPrefab;
    private ItemDetailWindow itemDetailWindow;
    [SerializeField]
    private UIScrollBar scrollBarPrefab;
    private UIScrollBar scrollbar;
    private GameObject statusView;
    /// <summary>
    /// Always 3 here. It is the modulus for rotating frontWindow and the depth slots in
    /// SwitchDisplay.
    /// </summary>
    private readonly int windowCount = GeneralDetailWindow.windowDepth.Length;
    /// <summary>
    /// Order must match windowDepth, windowPos and the meaning of frontWindow: status, skills,
    /// trait levels, as added in Awake.
    /// </summary>
    private List<GameObject> windowObj = new List<GameObject>();

    [SerializeField]
    private GameObject windowPrefab;
    /// <summary>
    /// Holds only the most recently opened confirm dialog; each new dialog overwrites the
    /// reference.
    /// </summary>
    private ConfirmWindow window;
    
    /// <summary>
    /// Ease settings go to the TweeningObject slide: OutBack on entry, InBack on exit.
    /// </summary>
    protected override void Awake()
    {
        myEase = DG.Tweening.Ease.OutBack;
        myEase2 = DG.Tweening.Ease.InBack;

        myImageBase = transform.GetChild(0);

        // The panels must be created before windowObj is filled, because the list stores their
        // game objects. Each panel takes slot k of depth and position.
        CreateStatusWindow(windowDepth[0], windowPos[0]);
        CreateSkillWindow(windowDepth[1], windowPos[1]);
        CreateTokuseiWindow(windowDepth[2], windowPos[2]);
        
        windowObj.Add(viewContainerForStatus.gameObject);
        windowObj.Add(viewContainerForSkills.gameObject);
        windowObj.Add(viewContainerForTokusei.gameObject);

        // Child 2 is the "exploring" badge. UpdateStatus turns it on when the general appears in
        // the player's search list.
        searchInfo = transform.GetChild(2).GetComponent<UISprite>();
        // The character portrait is reparented under this scene object in Update, so it must exist
        // when the window wakes.
        charaUpRoot = GameObject.Find("CharaUpRoot").transform;
    }

    private void CreateStatusWindow(int depth, Vector3 pos)
    {
        // Builds the status panel from existing children: child 0 is the scrolling list (depth
        // +2), child 1 the background (depth +1), child 2 the header with name, favourite icon and
        // stars (depth +2).
        viewContainerForStatus = transform.GetChild(1);
        viewContainerForStatus.GetComponent<UIPanel>().depth = depth;
        viewContainerForStatus.transform.localPosition = pos;

        statusView = viewContainerForStatus.GetChild(0).gameObject;
        statusView.GetComponent<UIPanel>().depth = depth + 2;

        statusWindowBg = viewContainerForStatus.transform.GetChild(1);
        statusWindowBg.GetComponent<UIPanel>().depth = depth + 1;

        nodeTop = viewContainerForStatus.transform.GetChild(2);
        nodeTop.GetComponent<UIPanel>().depth = depth + 2;
        generalName = nodeTop.GetChild(0).GetComponent<UILabel>();

        favoriteIcon = nodeTop.GetChild(1).GetComponent<UISprite>();
        starBase = nodeTop.GetChild(3);
        starBaseOrigin = starBase.transform.localPosition;
        favoriteButton = favoriteIcon.gameObject.GetComponent<FavoriteButton>();
        // The love meter and its text are found from the window root, not from the status panel,
        // so panel rotation does not move them.
        loveMeter = transform.FindChild("LoveMeter").GetComponent<UISprite>();
        friendly = loveMeter.transform.FindChild("Text").GetComponent<UILabel>();

        // On 4:3 screens the meter is moved first, so the slide-in below starts from the adjusted
        // x.
        if (GameManager.screenMode == GameManager.ScreenMode.SCREEN_4_3)
        {
            loveMeter.transform.localPosition = new Vector3(162, -45, 0);
        }

        float x = loveMeter.transform.localPosition.x;
        float moveX = 100.0f;
        // A zero-length tween snaps the meter 100 units right, then a 0.5 s tween after a 0.5 s
        // delay brings it back to x, giving a delayed slide-in.
        loveMeter.transform.DOLocalMoveX(x + moveX, 0);
        loveMeter.transform.DOLocalMoveX(x, 0.5f).SetDelay(0.5f);
        tokusei = transform.FindChild("LoveMeter/TokuseiPlate/Text").GetComponent<UILabel>();

        // Entering the detail screen shows its background and hides the map and the country menu
        // background. Remove reverses these three steps.
        detailBack = GameObject.Find("BGImageDetail").GetComponent<SpriteRenderer>();
        detailBack.enabled = true;

        mapBase = GameObject.Find("MapBase");
        mapBase.SetActive(false);

        countryMenuBG = GameObject.Find("CountryMenu").transform.GetChild(0).gameObject;
        countryMenuBG.SetActive(false);

        //--------スクロールバー
        //ウィンドウのテーブルをインスタンス化
        // ステータス表示部
        float interval = -17;
        // One node per title, stacked downward 17 units apart: node 0 at y = -17, node 15 at y =
        // -272.
        for (int i = 0; i < statusTitles.Length; ++i)
        {
            GeneralStatusNode node = Instantiate(statusNodePrefab).GetComponent<GeneralStatusNode>();
            node.transform.SetParent(statusView.transform);
            node.transform.localPosition = new Vector3(-12, interval * (i + 1), 0);
            node.transform.localScale = Vector3.one;
            // The second argument is true only for index 2, the experience row, which
            // AttachReference maps to a StatusGauge instead of a plain label.
            node.Init(statusTitles[i], (i == 2) ? true : false);

            // Tapping any row rotates the panel stack, the same as tapping the panel itself.
            UIButton button = node.gameObject.AddComponent<UIButton>();
            EventDelegate.Add(button.onClick, SwitchDisplay);

            // 各表示対象の値のラベルを取得
            AttachReference(node, statusTitles[i]);
        }
        // Run after all nodes are added so the scroll view measures the full list.
        statusView.GetComponent<UIScrollView>().ResetPosition();

        // スクロールをインスタンス化
        scrollbar = Instantiate(scrollBarPrefab) as UIScrollBar;
        scrollbar.GetComponent<UIPanel>().depth = depth + 2;
        scrollbar.transform.SetParent(statusView.transform.parent);
        // The final depth equals the list's depth (depth + 2), the same value SwitchDisplay later
        // gives the scrollbar.
        scrollbar.GetComponent<UIPanel>().depth = statusView.GetComponent<UIPanel>().depth;
        scrollbar.transform.localPosition = new Vector2(70, interval);
        scrollbar.transform.localScale = Vector3.one;

        // 生成したスクロールバーをセットする
        statusView.GetComponent<UIScrollView>().verticalScrollBar = scrollbar;
    }

    /// <summary>
    /// Instantiates the skills panel from its prefab. Children 0, 1 and 2 hold the power attack
    /// description, the special move name and description, and the leader skill name and
    /// description, in that order.
    /// </summary>
    private void CreateSkillWindow(int depth, Vector3 pos)
    {
        viewContainerForSkills = Instantiate(viewContainerForSkillsPrefab) as ViewContainer;
        viewContainerForSkills.name = "viewContainerForSkills";
        GameManager.AdjustForUI(viewContainerForSkills.transform, transform, pos, Vector3.zero);

        UIPanel panel = viewContainerForSkills.GetComponent<UIPanel>();
        panel.depth = depth;

        PADesc = viewContainerForSkills.transform.GetChild(0).GetChild(0).GetComponent<ScrollLabel>();
        PADesc.GetComponent<UIPanel>().depth = panel.depth + 2;

        skillName = viewContainerForSkills.transform.GetChild(1).GetChild(0).GetComponent<UILabel>();
        skillDesc = viewContainerForSkills.transform.GetChild(1).GetChild(1).GetComponent<ScrollLabel>();
        skillDesc.GetComponent<UIPanel>().depth = panel.depth + 2;

        LSName = viewContainerForSkills.transform.GetChild(2).GetChild(0).GetComponent<UILabel>();
        LSDesc = viewContainerForSkills.transform.GetChild(2).GetChild(1).GetComponent<ScrollLabel>();
        LSDesc.GetComponent<UIPanel>().depth = panel.depth + 2;

        PowerAttackLv = viewContainerForSkills.transform.FindChild("Skill/PowerAttackLv").GetComponent<UILabel>();
        DeathBlowLv = viewContainerForSkills.transform.FindChild("SkillSP/DeathBlowLv").GetComponent<UILabel>();

        // At Awake time no general has normally been given yet, so the texts are usually left for
        // UpdateStatus to fill.
        if (m_general != null)
        {
            PADesc.Text = m_general.powerAttackSkill.description;
            skillName.text = m_general.deathBlowSkill.skill_name;
            skillDesc.Text = m_general.deathBlowSkill.description;
            LSName.text = m_general.leaderSkill.ls_name;
            LSDesc.Text = m_general.leaderSkill.description;
            PowerAttackLv.text = m_general.power_attack_lv.ToString();
            DeathBlowLv.text = m_general.deathblow_lv.ToString();
        }

        UIButton button = viewContainerForSkills.GetComponent<UIButton>();
        EventDelegate.Add(button.onClick, SwitchDisplay);
    }

    /// <summary>
    /// The trait panel shows the current level, next level and point cost for both power attack and
    /// special move, plus a max marker.
    /// </summary>
    private void CreateTokuseiWindow(int depth, Vector3 pos)
    {
        viewContainerForTokusei = Instantiate(viewContainerForTokuseiPrefab) as ViewContainer;
        viewContainerForTokusei.name = "viewContainerForTokusei";
        GameManager.AdjustForUI(viewContainerForTokusei.transform, transform, pos, Vector3.zero);

        UIPanel panel = viewContainerForTokusei.GetComponent<UIPanel>();
        panel.depth = depth;

        PA_now = panel.transform.FindChild("PowerAttack/Now").GetComponent<UILabel>();
        PA_next = panel.transform.FindChild("PowerAttack/Next").GetComponent<UILabel>();
        PA_point = panel.transform.FindChild("PowerAttack/Point").GetComponent<UILabel>();
        PA_max = panel.transform.FindChild("PowerAttack/Max").GetComponent<UISprite>();

        DB_now = panel.transform.FindChild("DeathBlow/Now").GetComponent<UILabel>();
        DB_next = panel.transform.FindChild("DeathBlow/Next").GetComponent<UILabel>();
        DB_point = panel.transform.FindChild("DeathBlow/Point").GetComponent<UILabel>();
        DB_max = panel.transform.FindChild("DeathBlow/Max").GetComponent<UISprite>();

        // Tapping the panel body rotates the stack; the two buttons below start the level-up flow.
        UIButton button = panel.GetComponent<UIButton>();
        EventDelegate.Add(button.onClick, SwitchDisplay);

        // 特性レベルボタン
        // パワーアタック
        UIButton PAButton = panel.transform.FindChild("PowerAttack/Button").GetComponent<UIButton>();
        EventDelegate.Add(PAButton.onClick, OnPowerAttack);

        // 必殺技
        UIButton DBButton = panel.transform.FindChild("DeathBlow/Button").GetComponent<UIButton>();
        EventDelegate.Add(DBButton.onClick, OnDeathBlow);
    }

    // 特性レベルアップ
    void OnPowerAttack()
    {
        // 特性ウィンドウ表示じゃなかったら無効
        if (frontWindow != 2) { return; }
        MdSkill powerAttack = m_general.powerAttackSkill;
        Debug.Log("パワーアタックレベルアップ: " + powerAttack);
        // Target 1 means power attack and 2 means special move. The same code goes to the server
        // and picks the level for the result message.
        OnUseTokuseiPoint(powerAttack, 1);
    }

    void OnDeathBlow()
    {
        // 特性ウィンドウ表示じゃなかったら無効
        if (frontWindow != 2) { return; }
        MdSkill deathBlow = m_general.deathBlowSkill;
        Debug.Log("必殺技レベルアップ: " + deathBlow);
        // Target 2 selects the special move in AddLevel and in the confirmation texts.
        OnUseTokuseiPoint(deathBlow, 2);
    }

    /// <summary>
    /// Checks are ordered: a maxed skill gets the max-level notice even when points would suffice.
    /// Only otherwise is the player's trait point total compared against lvup_exp.
    /// </summary>
    void OnUseTokuseiPoint(MdSkill skill, int target)
    {
        if (skill.is_lv_max) // レベルマックス
        {
            ConfirmLevelMax();
        }
        else
        {
            if (GameManager.m_player.data.tokusei_point < skill.lvup_exp) // 特性P不足
            {
                ConfirmNotEnoughPoint();
            }
            else // それ以外
            {
                ConfirmUsePoint(skill, target);
            }
        }
    }

    /// <summary>
    /// Only informs the player; no state is changed. This and the max-level dialog use the same
    /// sound effect.
    /// </summary>
    void ConfirmNotEnoughPoint()
    {
        // 確認ウィンドウ
        window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
        window.Init("[000000]レベルアップに必要な\r\n[ff0000]特性Pを所持していません。",
                ConfirmWindow.Type.ConfirmTokusei,
                "特性Pが足りません",
                true);
        AudioManager.Instance.playSE(FileName.se["accept"]);
    }

    void ConfirmLevelMax()
    {
        // 確認ウィンドウ
        window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
        window.Init("[ff0000]これ以上レベルを上げることはできません。",
                ConfirmWindow.Type.ConfirmTokusei,
                "レベルが限界です",
                true);
        AudioManager.Instance.playSE(FileName.se["accept"]);
    }

    /// <summary>
    /// With lvup_exp 3 and skill_lv 2 the text reads: use 3 points to raise the skill from Lv2 to
    /// Lv3. The [rrggbb] tags color the following text.
    /// </summary>
    void ConfirmUsePoint(MdSkill skill, int target)
    {
        // 使うか確認
        // 確認ウィンドウ
        string text = string.Format("[000000]特性Pを[ff0000]{0}[000000]使用して\r\n{1}を\r\n[ff0000]Lv{2} → Lv{3}\r\n[000000]にレベルアップします。\r\n\r\nよろしいですか？",
                skill.lvup_exp,
                (target == 1) ? "パワーアタック" : "必殺技",
                skill.skill_lv,
                skill.skill_lv + 1);
        window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
        // The closing callback runs only when the dialog confirms; it starts AddLevel for the
        // general shown at that moment.
        window.Init(0,
                    0,
                    text,
                    ConfirmWindow.Type.UseTokusei,
                    "特性P使用確認",
                    0,
                    true,
                    string.Empty,
                    () => { StartCoroutine(AddLevel(m_general, target)); }
                );
        AudioManager.Instance.playSE(FileName.se["accept"]);
    }

    /// <summary>
    /// Builds the request from the player id, the owned unit's id and the target (1 or 2). It waits
    /// on the CorrespondenceManager coroutine found on "Main Camera" and passes its response to
    /// UpdateGeneralTokusei.
    /// </summary>
    IEnumerator AddLevel(General general, int target)
    {
        CorrespondenceManager.AddLevelParam param = new CorrespondenceManager.AddLevelParam();
        param.id = GameManager.m_player.data.id;
        param.own_unit_id = general.unit_data.id;
        param.target = target;

        // CM取得
        CorrespondenceManager cm = GameObject.Find("Main Camera").GetComponent<CorrespondenceManager>();
        yield return StartCoroutine(cm.AddLevel(param,
            (CorrespondenceManager.AddLevelResponse res) =>
            {
                UpdateGeneralTokusei(res, general, target);
            })
        );
    }

    /// <summary>
    /// A nonzero err_no only logs a warning. Points, levels and labels stay as they were and no
    /// result dialog is shown.
    /// </summary>
    void UpdateGeneralTokusei(CorrespondenceManager.AddLevelResponse res, General general, int target)
    {
        Debug.Log(res);
        // error
        if (res.err_no != 0)
        {
            Debug.LogWarning("特性レベルアップできません。: " + res);
            return;
        }

        // Both levels are copied from the response, not only the targeted one, so the client
        // matches the server's values.
        GameManager.m_player.data.tokusei_point = res.tokusei_point;
        general.power_attack_lv = res.power_attack_lv;
        general.deathblow_lv = res.deathblow_lv;
        // Redraws the whole screen. Because no dark screen is passed, m_darkScreen is cleared
        // here.
        UpdateStatus(general);

        // Picks the level that belongs to the target: power_attack_lv for 1, deathblow_lv for 2.
        ConfirmLevelUp(target, (target==1)? res.power_attack_lv: res.deathblow_lv);
    }

    void ConfirmLevelUp(int target, int level)
    {
        // 確認ウィンドウ
        string text = string.Format("[000000]{0}を\r\n[ff0000]Lv{1}\r\n[000000]にレベルアップしました。",
            ((target == 1) ? "パワーアタック" : "必殺技"),
                    level);

        window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
        window.Init(text,
                                    ConfirmWindow.Type.TokuseiOK,
                                    "特性レベルアップ！",
                                    true);
    }

    /// <summary>
    /// Nothing runs until a general is set. When a stale view is being removed, the frame ends
    /// right after that so the new view is built only once the old ones are gone.
    /// </summary>
    protected override void Update()
    {
        if (m_general == null)
        {
            return;
        }
        if (favoriteIcon != null)
        {
            favoriteIcon.enabled = m_general.isFavorite; // お気に入りマークの表示の有無の反映（スワイプによるお気に入り移行時用）
        }

        // Removes at most one stale view per frame, in a fixed order: portrait, weapons, armors,
        // supplies, sort.
        if (RemoveViewContainer()) { return; }

        switch (curDispMode)
        {
            case DispMode.Root:
            case DispMode.CvProfile:
                // The portrait is made once and kept across Root and CvProfile. It is reparented
                // under CharaUpRoot after placement, with its scale reset.
                if (charaImage == null)
                {
                    charaImage = Instantiate(charaImagePrefab).GetComponent<CharaImageOutgame>();
                    GameManager.AdjustForUI(charaImage.transform, transform, new Vector3(140, -8));
                    charaImage.transform.parent = charaUpRoot.transform;
                    charaImage.transform.localScale = Vector3.one;
                    charaImage.MoveAndFit();
                }
                // Loads a new image only when the shown unit id differs, so the same general is
                // not reloaded every frame.
                if (m_general != null && charaImage.imageIdx != m_general.unit_data.unit_id)
                {
                    charaImage.SetImage(m_general.unit_data.unit_id, m_general.name);
                }
                break;

            case DispMode.Weapons:
                // Each table mode builds its container once, places it at (120, -10), slides it in
                // and fills a TableView with 56-unit rows. The sort index comes from the shared
                // DeckMenu state for that item type.
                if (viewContainerForWeapons == null)
                {
                    viewContainerForWeapons = Instantiate(viewContainerForTablePrefab) as ViewContainer;
                    GameManager.AdjustForUI(viewContainerForWeapons.transform, transform, Vector3.zero, Vector3.zero);
                    viewContainerForWeapons.transform.localPosition = new Vector2(120, -10);
                    viewContainerForWeapons.MoveAndFit();

                    itemView = Instantiate(itemViewPrefab) as TableView;
                    GameManager.AdjustForUI(itemView.transform, viewContainerForWeapons.transform, Vector3.zero, Vector3.zero);
                    itemView.GetComponent<UIGrid>().cellHeight = 56;
                    itemView.Init(TableItem.Type.Weapon, true, DeckMenu.curUseWeaponSortIndex);
                }
                break;

            case DispMode.Armors:
                if (viewContainerForArmors == null)
                {
                    viewContainerForArmors = Instantiate(viewContainerForTablePrefab) as ViewContainer;
                    GameManager.AdjustForUI(viewContainerForArmors.transform, transform, Vector3.zero, Vector3.zero);
                    viewContainerForArmors.transform.localPosition = new Vector2(120, -10);
                    viewContainerForArmors.MoveAndFit();

                    itemView = Instantiate(itemViewPrefab) as TableView;
                    GameManager.AdjustForUI(itemView.transform, viewContainerForArmors.transform, Vector3.zero, Vector3.zero);
                    itemView.GetComponent<UIGrid>().cellHeight = 56;
                    itemView.Init(TableItem.Type.Armor, true, DeckMenu.curUseArmorSortIndex);
                }
                break;

            case DispMode.Supplies:
                if (viewContainerForSupplies == null)
                {
                    viewContainerForSupplies = Instantiate(viewContainerForTablePrefab) as ViewContainer;
                    GameManager.AdjustForUI(viewContainerForSupplies.transform, transform, Vector3.zero, Vector3.zero);
                    viewContainerForSupplies.transform.localPosition = new Vector2(120, -10);
                    viewContainerForSupplies.MoveAndFit();

                    itemView = Instantiate(itemViewPrefab) as TableView;
                    GameManager.AdjustForUI(itemView.transform, viewContainerForSupplies.transform, Vector3.zero, Vector3.zero);
                    itemView.GetComponent<UIGrid>().cellHeight = 56;
                    itemView.Init(TableItem.Type.Supply, true, DeckMenu.curUseItemSortIndex);
                }
                break;

            case DispMode.Sort:
                // The sort view uses the same container prefab but holds a SortView built from
                // DeckMenu's sort labels.
                if (viewContainerForSort == null)
                {
                    viewContainerForSort = Instantiate(viewContainerForTablePrefab) as ViewContainer;
                    viewContainerForSort.name = "ViewContainerForSort";
                    GameManager.AdjustForUI(viewContainerForSort.transform, transform, Vector3.zero, Vector3.zero);
                    viewContainerForSort.transform.localPosition = new Vector2(120, -10);
                    viewContainerForSort.MoveAndFit();

                    sortView = Instantiate(sortViewPrefab).GetComponent<SortView>();
                    GameManager.AdjustForUI(sortView.transform, viewContainerForSort.transform, Vector3.zero, Vector3.zero);
                    sortView.Init(DeckMenu.usageSortLables);
                }
                break;
        }

        // The love meter is visible only in Root mode and hidden in every other mode.
        loveMeter.alpha = ((int)curDispMode == 0) ? 1 : 0;

        if (m_general != null && unitView != null)
        {
            // Keeps the 3D unit under myImageBase every frame, shifted 2 units down.
            unitView.setPosition(m_general.unit_data.unit_id, myImageBase.transform.position, Vector3.down * 2.0f);
            // The dark overlay from UpdateStatus fades out once the unit view reports it is no
            // longer processing.
            if (!unitView.isProcess() && m_darkScreen != null)
            {
                // ライティング完了したら同時に暗転を解除
                m_darkScreen.FadeInAndDelete();
            }
        }
    }

    /// <summary>
    /// Returns true as soon as one view that does not belong to curDispMode is found and sent off.
    /// The portrait is kept for both Root and CvProfile.
    /// </summary>
    private bool RemoveViewContainer()
    {
        if (charaImage != null)
        {
            if ((int)curDispMode != 0 && curDispMode != DispMode.CvProfile)
            {
                charaImage.MoveAndDestroy();
                return true;
            }
        }
        if (viewContainerForWeapons != null && curDispMode != DispMode.Weapons)
        {
            viewContainerForWeapons.MoveAndDestroy();
            return true;
        }
        if (viewContainerForArmors != null && curDispMode != DispMode.Armors)
        {
            viewContainerForArmors.MoveAndDestroy();
            return true;
        }
        if (viewContainerForSupplies != null && curDispMode != DispMode.Supplies)
        {
            viewContainerForSupplies.MoveAndDestroy();
            return true;
        }
        if (viewContainerForSort != null && curDispMode != DispMode.Sort)
        {
            viewContainerForSort.MoveAndDestroy();
            // Leaving sort mode clears all three DeckMenu sorting flags.
            DeckMenu.sortingInUseItem = false;
            DeckMenu.sortingInUseWeapon = false;
            DeckMenu.sortingInUseArmor = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Passing null keeps the previous general, which lets callers just refresh. The dark screen is
    /// always replaced, so a call without one clears any overlay still waiting in Update.
    /// </summary>
    public void UpdateStatus(General general = null, DarkScreen darkScreen = null)
    {
        if (general != null) { m_general = general; }
        if (m_general == null) { return; }

        m_darkScreen = darkScreen;

        if (unitView == null)
        {
            unitView = GameObject.Find("UnitRoot").GetComponent<OutgameUnitView>();
        }
        // A missing weapon or armor is sent as id 0 when the unit model is added.
        int weaponId = m_general.weapon != null ? m_general.weapon.mdItem.id : 0;
        int armorId = m_general.armor != null ? m_general.armor.item_data.item_id : 0;
        unitView.setDispPosition(false); // 詳細画面では普通の位置にずらさなくていい
        // Adds the unit model and starts its idle animation before the labels are filled.
        unitView.addCharacter(m_general.unit_data.unit_id, 0, -1.7f, true, weaponId, armorId);
        unitView.playAnime(m_general.unit_data.unit_id, "Idle");
        generalName.text = m_general.name;

        // お気に入りマークの表示の有無を設定
        favoriteIcon.enabled = m_general.isFavorite;
        // Gives the favourite button the current general so its toggles act on that general.
        favoriteButton.SetGeneralInfo(m_general);


        UISprite[] starSpriteArray = starBase.GetComponentsInChildren<UISprite>();
        // Enables stars whose index is below the rarity: rarity 3 lights stars 0, 1 and 2.
        for (int i = 0; i < starSpriteArray.Length; ++i)
        {
            starSpriteArray[i].enabled = m_general.rarity > i ? true : false;
        }

        // スターの位置をセンタリング
        const float starWidth = 16;
        const int starMax = 5;
        // Shifts the row by half a star width per missing star: rarity 3 gives 16 × 0.5 × (5 − 3)
        // = 16 units right of the origin.
        float diff = starWidth * 0.5f * (starMax - m_general.rarity);
        starBase.transform.localPosition = new Vector2(starBaseOrigin.x + diff, starBaseOrigin.y);

        lv.text = m_general.lv.ToString();
        elem.text = m_general.element.ToString();

        string expToNext = m_general.expToNext.ToString();
        string text = "つぎのレベルまであと";

        // 最大レベルならゲージを最大表示
        if (m_general.is_max_lv)
        {
            gauge.SetGaugeMax(text);
        }
        else
        {
            gauge.SetGauge(m_general.expAtCurLv,
                            m_general.maxExpAtCurLv,
                            expToNext,
                            text);
        }

        cost.text = m_general.cost.ToString();
        hp.text = m_general.hp.ToString();
        atk.text = m_general.atk.ToString();
        def.text = m_general.def.ToString();
        range.text = m_general.range;
        mspd.text = m_general.move_speed;
        aspd.text = m_general.atk_interval.ToString();
        hit_ratio.text = m_general.hit_ratio.ToString();
        cond.text = m_general.condition.ToString();
        weapon.text = m_general.weapon != null ? m_general.weapon.name : "装備していない";
        armor.text = m_general.armor != null ? m_general.armor.name : "装備していない";
        // Format "+#;-#;0" prints 5 as "+5", -3 as "-3" and 0 as "0".
        adjust.text = m_general.adjustedVal.ToString("+#;-#;0");

        UpdateAbilityStatus();

        // スキル詳細
        PADesc.Text = m_general.powerAttackSkill.description;
        skillName.text = m_general.deathBlowSkill.skill_name;
        skillDesc.Text = m_general.deathBlowSkill.description;
        LSName.text = m_general.leaderSkill.ls_name;
        LSDesc.Text = m_general.leaderSkill.description;

        // 特性レベル
        PowerAttackLv.text = m_general.power_attack_lv.ToString();
        DeathBlowLv.text = m_general.deathblow_lv.ToString();

        // 特性レベルアップ
        if (viewContainerForTokusei != null)
        {
            MdLs leaderSkill = m_general.leaderSkill;
            MdSkill powerAttack = m_general.powerAttackSkill;
            MdSkill deathBlow = m_general.deathBlowSkill;

            Debug.Log("特性P: " + GameManager.m_player.data.tokusei_point);
            Debug.Log("パワーアタック: " + powerAttack);
            Debug.Log("必殺技: " + deathBlow);
            Debug.Log("LS: " + leaderSkill);

            PA_now.text = powerAttack.skill_lv.ToString();
            PA_next.text = (powerAttack.skill_lv + 1).ToString();
            PA_point.text = powerAttack.is_lv_max ? "--" : powerAttack.lvup_exp.ToString();
            PA_max.enabled = powerAttack.is_lv_max;

            DB_now.text = deathBlow.skill_lv.ToString();
            DB_next.text = (deathBlow.skill_lv + 1).ToString();
            DB_point.text = deathBlow.is_lv_max ? "--" : deathBlow.lvup_exp.ToString();
            DB_max.enabled = deathBlow.is_lv_max;
        }

        // 探索中の武将の場合は
        // 探索中表示
        int searchEndTime = -1;
        foreach (PlayerOutgame.SearchInfo info in GameManager.m_player.searchInfoList)
        {
            if (info.general_id == m_general.unit_data.id)
            {
                searchEndTime = (int)info.timeToSearchEnd;
                break;
            }
        }
        searchInfo.enabled = !(searchEndTime == -1);

        // 好感度と特性マグロお得情報
        friendly.text = m_general.unit_data.friendly.ToString();

        // The player's global trait point total, refreshed here after a level-up.
        tokusei.text = GameManager.m_player.data.tokusei_point.ToString();

        // Looks up the debug button by name on every refresh and points it at the current general.
        transform.FindChild("DebugButton").GetComponent<Debug_addFriendly>().SetGeneral(m_general);
    }

    // 隠し特性は武器と防具の特性を｜区切りで連結して有無を判定する
    private static Dictionary<string, int> abd;
    /// <summary>
    /// Joins the weapon and armor ability strings with "|" only when both are set, then counts the
    /// pieces. For "A|B" and "C" that gives "A|B|C" and 3; with no abilities the count is 0 and
    /// "なし" is shown.
    /// </summary>
    private void UpdateAbilityStatus()
    {
        string weaponAbility = m_general.weapon != null &&
            !string.IsNullOrEmpty(m_general.weapon.mdItem.ability) ?
            m_general.weapon.mdItem.ability : string.Empty;

        string armorAbility = m_general.armor != null &&
            !string.IsNullOrEmpty(m_general.armor.mdItem.ability) ?
            m_general.armor.mdItem.ability : string.Empty;

        // 文字列連結
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(weaponAbility);
        // どちらにも文字列が入っていれば
        if (!string.IsNullOrEmpty(weaponAbility) && !string.IsNullOrEmpty(armorAbility))
        {
            builder.Append('|');
        }
        builder.Append(armorAbility);

        int abCount = string.IsNullOrEmpty(builder.ToString()) ?
            0 : builder.ToString().Split('|').Length;
        // 表示
        ability.text = (abCount > 0) ? "あり" : "なし";
    }

    /// <summary>
    /// Every node has a "Value/Label" child, but for the experience row the StatusGauge child is
    /// kept instead. Titles that match no case leave every field as it was.
    /// </summary>
    private void AttachReference(GeneralStatusNode node,
        string name)
    {
        UILabel label = node.transform.FindChild("Value/Label")
            .GetComponent<UILabel>();
        switch (name)
        {
            case "レベル"     : lv = label; break;
            case "属性"       : elem = label; break;
            case "経験値"     : gauge = node.transform.FindChild("StatusGauge").GetComponent<StatusGauge>(); break;
            case "コスト"     : cost = label; break;
            case "HP"         : hp = label; break;
            case "攻撃力"     : atk = label; break;
            case "防御力"     : def = label; break;
            case "射程"       : range = label; break;
            case "移動速度"   : mspd = label; break;
            case "攻撃間隔"   : aspd = label; break;
            case "命中率"     : hit_ratio = label; break;
            case "状態"       : cond = label; break;
            case "装備武器"   : weapon = label; break;
            case "装備防具"   : armor = label; break;
            case "補正値"     : adjust = label; break;
            case "隠し特性"   : ability = label; break;
        }
    }

    /// <summary>
    /// Changes only the mode field; Update does the actual view swap over the following frames.
    /// </summary>
    public void SwitchDisplayMode(DispMode newDispMode)
    {
        curDispMode = newDispMode;
    }

    /// <summary>
    /// The detail window is parented under "DarkScreenLayer3". The modulo keeps a non-negative
    /// boxIndex within item_box.
    /// </summary>
    public void DisplayItemDetail(int boxIndex)
    {
        Transform darkScreenLayer3 = GameObject.Find("DarkScreenLayer3").transform;

        itemDetailWindow = Instantiate(itemDetailWindowPrefab) as ItemDetailWindow;
        GameManager.AdjustForUI(itemDetailWindow.transform, darkScreenLayer3, Vector3.zero, Vector3.zero);
        Item.ItemType itemType = GameManager.m_player.item_box[boxIndex].itemType;

        Item item = null;
        Item equippedItem = null;

        // Supplies have no equipped counterpart, so only the selected box entry is passed.
        if (itemType == Item.ItemType.Supply)
        {
            equippedItem = GameManager.m_player.item_box[boxIndex % GameManager.m_player.item_box.Count];
            itemDetailWindow.UpdateStatus(null, equippedItem, itemType, m_general);
        }
        else
        {
            // For weapons and armor, the first item is the general's current gear of that type
            // (found through IndexOf in item_box) and the second is the selected entry; with
            // nothing equipped the first is null.
            if ((itemType == Item.ItemType.Weapon && m_general.weapon != null) ||
                (itemType == Item.ItemType.Armor && m_general.armor != null))
            {
                item = GameManager.m_player.item_box[
                    (GameManager.m_player.item_box.IndexOf(itemType == Item.ItemType.Weapon
                                                            ? m_general.weapon : m_general.armor)
                        % GameManager.m_player.item_box.Count)];
            }
            else
            {
                item = null;
            }

            equippedItem = GameManager.m_player.item_box[boxIndex % GameManager.m_player.item_box.Count];
            itemDetailWindow.UpdateStatus(item, equippedItem, itemType, m_general);
        }

        itemDetailWindow.MoveAndFit();
    }

    /// <summary>
    /// Updates the local unit data and label right away, then sends the whole unit to the server.
    /// The model and screen redraw happen in AnnounceChangeEquipment, not here.
    /// </summary>
    public void SetEquip(Item item, Item.ItemType itemType)
    {
        if (item == null)
        {
            Debug.Log("Weapon is null");
            return;
        }

        // An item counts as cursed only when is_curse is exactly the string "1". The request tag
        // then gets a "_cursed" suffix.
        bool cursed = item.item_data.is_curse == "1";

        if (itemType == Item.ItemType.Weapon)
        {
            m_general.unit_data.weapon_own_item_id = item.item_data.id;
            weapon.text = item.name;
        }
        else if (itemType == Item.ItemType.Armor)
        {
            m_general.unit_data.armor_own_item_id = item.item_data.id;
            armor.text = item.name;
        }

        // The request carries a list with only this general's unit data, plus the player id.
        CorrespondenceManager.StUnitData unitData = new CorrespondenceManager.StUnitData();
        unitData.unit_data = new List<CorrespondenceManager.StUnit>() { m_general.unit_data };
        unitData.id = GameManager.m_player.data.id;

        List<General> generals = new List<General>() { m_general };

        StartCoroutine(GameObject.Find("Main Camera").GetComponent<GameManager>()
            .UpdateGeneral(unitData, "ChangeEquipment" + (cursed ? "_cursed" : string.Empty), generals));
    }

    // 装備変更完了メッセージ
    public void AnnounceChangeEquipment(bool cursed, List<General> generals = null)
    {
        window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
        string text = "装備を変更しました。";

        // Passes the cursed flag as 1 or 0 to the dialog. ConfirmEquipmentChange takes the same
        // 0/1 value and shows the curse notice only for nonzero.
        window.Init(text, ConfirmWindow.Type.ConfirmEquipmentChange, "NONE", true, cursed ? 1 : 0);

        // The equipment ids come from the first general in the list, and the model with that id is
        // the current general's.
        int weaponId = generals[0].weapon != null ? generals[0].weapon.mdItem.id : 0;
        int armorId = generals[0].armor != null ? generals[0].armor.mdItem.id : 0;
        Debug.Log("weapon_id : " + weaponId.ToString() + ", armor_id : " + armorId.ToString());
        unitView.setBukiBougu(m_general.unit_data.unit_id, weaponId, armorId);

        // Full redraw with the same general, which also clears any pending dark screen.
        UpdateStatus(m_general);
    }

    // 呪われてたらメッセージ
    public void ConfirmEquipmentChange(int cursedEquip)
    {
        // 0 means the new gear is not cursed, so there is no sound and no dialog.
        if (cursedEquip == 0)
        {
            return;
        }
        AudioManager.Instance.playSE(FileName.se["getCursed"]);

        window = Instantiate(windowPrefab).GetComponent<ConfirmWindow>();
        string text = "武将が「呪い」状態になりました。\n以降装備を変更したい場合は、解呪をおこなってください。";
        string title = "武将が呪われました";

        window.Init(text, title, true);
    }

    // 移動
    public override void MoveAndFit(float delay = 0)
    {
        // Slides from the current position to current + offset, with offset coming from
        // TweeningObject.
        Vector3 origin = transform.localPosition;
        Vector3 target = transform.localPosition + offset;
        base.MoveAndFit(origin, target, delay);
    }

    // ウィンドウを消す
    public override void MoveAndDestroy(float delay = 0)
    {
        // Slides back by -offset. The unit model is removed at once rather than after the slide;
        // Remove deletes it again when the slide ends.
        Vector3 target = transform.localPosition + -offset;
        base.MoveAndDestroy(target, delay);
        if (m_general != null && unitView != null)
        {
            unitView.delCharacter(m_general.unit_data.unit_id);
        }
    }

    protected override void OnCompleteDestroy()
    {
        Remove();
    }

    public override void Remove()
    {
        // Reverses the scene changes made in CreateStatusWindow: detail background off, map and
        // country menu background back on.
        detailBack.enabled = false;
        mapBase.SetActive(true);
        countryMenuBG.SetActive(true);
        if (m_general != null && unitView != null)
        {
            unitView.delCharacter(m_general.unit_data.unit_id);
        }

        // チュートリアル帰還用
        GameObject GO;
        // The assignment inside the condition stores the found object; the tutorial is told to
        // return only when that tutorial object exists.
        if (GO = GameObject.Find("TutorialSet(Clone)"))
        {
            GO.GetComponent<TutorialSet>().ReturnFromGacha();
        }

        if (charaImage != null)
        {
            Destroy(charaImage.gameObject);
        }

        // Fades and deletes an overlay that Update has not yet cleared, so it cannot stay on
        // screen after the window closes.
        if (m_darkScreen != null) { m_darkScreen.FadeInAndDelete(); }

        base.Remove();
    }

    // for button
    public void SwitchDisplay()
    {
        AudioManager.Instance.playSE(FileName.se["selectQuest"]);

        // コライダー切る
        viewContainerForSkills.GetComponent<BoxCollider>().enabled = false;
        viewContainerForStatus.GetComponent<BoxCollider>().enabled = false;
        viewContainerForTokusei.GetComponent<BoxCollider>().enabled = false;

        // The panel now in front is the one that slides out 350 units left and back over two 0.25
        // s tweens.
        GameObject target = windowObj[frontWindow];
        Vector3 origin = windowPos[frontWindow];
        Debug.LogFormat("SwitchDisplay: {0}, {1}, {2}", frontWindow, target.name, origin);

        // After the increment, the panel at windowObj[frontWindow] gets depth 30. With frontWindow
        // 1: status gets windowDepth[2] = 10, skills windowDepth[0] = 30, traits windowDepth[1] =
        // 20.
        frontWindow = (frontWindow + 1) % windowCount;
        int newDepthForStatus = windowDepth[(windowCount - frontWindow + 0) % windowCount];
        int newDepthForSkill = windowDepth[(windowCount - frontWindow + 1) % windowCount];
        int newDepthForTokusei = windowDepth[(windowCount - frontWindow + 2) % windowCount];

        float moveX = 350;
        float duration = 0.25f;
        target.transform.DOLocalMoveX(origin.x - moveX, duration)
        .OnComplete(() =>
        {
            // Depths change only at the far point of the slide, so the outgoing panel drops behind
            // while it is off to the side. Each child panel keeps its +1 or +2 step over its
            // window.
            viewContainerForStatus.GetComponent<UIPanel>().depth = newDepthForStatus;
            nodeTop.GetComponent<UIPanel>().depth = newDepthForStatus + 2;
            statusView.GetComponent<UIPanel>().depth = newDepthForStatus + 2;
            statusWindowBg.GetComponent<UIPanel>().depth = newDepthForStatus + 1;
            scrollbar.GetComponent<UIPanel>().depth = newDepthForStatus + 2;

            viewContainerForSkills.GetComponent<UIPanel>().depth = newDepthForSkill;
            PADesc.GetComponent<UIPanel>().depth = newDepthForSkill + 1;
            skillDesc.GetComponent<UIPanel>().depth = newDepthForSkill + 1;
            LSDesc.GetComponent<UIPanel>().depth = newDepthForSkill + 1;

            viewContainerForTokusei.GetComponent<UIPanel>().depth = newDepthForTokusei;

            // Returns to the stored base x from windowPos, not the current x, so repeated taps
            // cannot drift the panel.
            target.transform.DOLocalMoveX(origin.x, duration).OnComplete(() =>
            {
                // コライダーもどす
                viewContainerForSkills.GetComponent<BoxCollider>().enabled = true;
                viewContainerForStatus.GetComponent<BoxCollider>().enabled = true;
                viewContainerForTokusei.GetComponent<BoxCollider>().enabled = true;
            });
        });
    }
}
