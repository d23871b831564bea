/*
 * Shows a character illustration for out-of-game screens, with its rarity stars, a speech line,
 * voice playback and a love meter that runs the "onedari" mission flow. SetImage loads the texture
 * asynchronously from the "outgame" asset bundle, and a load serial makes sure only the latest
 * request is displayed. SetRarity trims and animates the star row that Awake prepared, and
 * MoveAndFit slides the image by the shared offset and plays the voice when the slide finishes.
 * The onedari flow is a chain of server coroutines and dialog callbacks on GameManager, all driven
 * through the static m_onedari, and every exit path ends in MoveBack.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Linq;
using Pritevo.Utility;
using Pritevo.MasterDataManager;
using Pritevo.Audio;

public class CharaImageOutgame : TweeningObject
{
    /// <summary>
    /// Server error number compared against OnedariClear.err_no; when it matches, the failure
    /// dialog shows the ralmerex price instead of the item count.
    /// </summary>
    const int ERROR_NOT_ENOUGH_RALMEREX = 903;

    UILabel label;
    private int _unit_id;
    public int imageIdx { get { return _unit_id; } }
    string m_voiceSituationKey = string.Empty;
    bool uiMode = true;

    GameObject imageBase;
    int m_depth;
    /// <summary>
    /// Incremented by each _proc call; a load that finishes after a newer call has started sees a
    /// different value and discards its texture.
    /// </summary>
    int m_loadSerial;
    GameObject saying;

    UIGrid rarity_grid;
    GameObject loveMeter;
    UILabel loveText;
    GameObject loveEffect;
    GameObject button;
    LongPress longpress;

    /// <summary>
    /// Static, so every instance shares the last status built by ShowLoveMeter; all the mission
    /// handlers below read and mutate this one object.
    /// </summary>
    public static Onedari m_onedari;

    GameManager gm;

    int m_rarity;


    protected override void Awake()
    {
        base.Awake();

        label = transform.GetChild(0).GetComponent <UILabel>();
        label.enabled = false;

        imageBase = transform.FindChild("ImageBase").gameObject;
        saying = transform.FindChild("SayingFree").gameObject;
        button = transform.FindChild("Button").gameObject;
        longpress = button.gameObject.GetComponent<LongPress>();
        gm = GameManager.Find();
        // Slide distance used by MoveAndFit and MoveAndDestroy; MoveAndFit may replace it with a
        // nonzero custom offset.
        offset = new Vector3(450, 0);

        // Must run before any SetRarity or SetRarityDepth call, because both of those read
        // rarity_grid, which is assigned here.
        InitRarity();
        InitOnedari();
    }

    void InitRarity()
    {
        rarity_grid = transform.FindChild("Rarity").GetComponent<UIGrid>();

        //初期化
        for (int i = 0; i < rarity_grid.GetChildList().Count; i++)
        {
            var _rar = rarity_grid.GetChild(i);

            var _rarTexture = _rar.GetComponent<UITexture>();
            // Stars start fully transparent and their tweens stay disabled, so nothing shows until
            // StartRarity enables them.
            _rarTexture.color = new Color(1f, 1f, 1f, 0);

            var _rarScale = _rar.GetComponent<TweenScale>();
            _rarScale.duration = 0.1f;
            // Staggers the stars by 0.1 s after a 1 s lead, so the third star (i = 2) starts at
            // 1.2 s and each pops in over 0.1 s.
            _rarScale.delay = 1 + 0.1f * i;
            _rarScale.enabled = false;

            var _rarAlpha = _rar.GetComponent<TweenAlpha>();
            _rarAlpha.delay = 1 + 0.1f * i;
            _rarAlpha.enabled = false;
        }

        rarity_grid.Reposition();
    }

    void InitOnedari()
    {
        // The love meter is optional in the prefab; when it is absent, loveMeter, loveText and
        // loveEffect stay null.
        if (transform.FindChild("LoveMeter") != null)
        {
            loveMeter = transform.FindChild("LoveMeter").gameObject;
            loveText = transform.FindChild("LoveMeter/Text").GetComponent<UILabel>();
            loveEffect = transform.FindChild("LoveMeter/LoveEffect").gameObject;

            // 4:3の場合は移動する
            if (GameManager.screenMode == GameManager.ScreenMode.SCREEN_4_3)
            {
                loveMeter.transform.localPosition = new Vector3(60, -20, 0);
            }
        }
    }

    public void SetRarity(int rarity)
    {
        NotEditor.Debug.LogWarning("SetRarity: " + rarity);

        this.m_rarity = rarity;

        //余計な星を削除する
        foreach (var _rar in rarity_grid.GetChildList ().Skip (rarity))
        {
            rarity_grid.RemoveChild(_rar);
            NGUITools.Destroy(_rar);
        }
            
        rarity_grid.Reposition();
        rarity_grid.gameObject.SetActive(true);
        StartRarity();
    }

    public void SetRarityDepth(int depth)
    {
        // Touches only the first m_rarity stars, so it should follow SetRarity; before that call
        // m_rarity is 0 and nothing changes.
        for (var i = 0; i < m_rarity; i++)
        {
            var _rar = rarity_grid.GetChild(i);
            if (_rar != null)
            {
                var _rarTexture = _rar.GetComponent<UITexture>();
                if (_rarTexture != null)
                {
                    _rarTexture.depth = depth;
                }
            }
        }
    }

    void StartRarity()
    {
        AudioManager.Instance.playSE(FileName.se["showRarity"], 1f, 0);
        for (int i = 0; i < m_rarity; i++)
        {
            var _rar = rarity_grid.GetChild(i);

            var _rarTexture = _rar.GetComponent<UITexture>();
            _rarTexture.color = new Color(1f, 1f, 1f, 0);

            var _rarScale = _rar.GetComponent<TweenScale>();
            // Resetting tweenFactor to 0 makes the scale and alpha tweens replay from the start,
            // including the delays set in InitRarity.
            _rarScale.tweenFactor = 0;
            _rarScale.enabled = true;

            var _rarAlpha = _rar.GetComponent<TweenAlpha>();
            _rarAlpha.tweenFactor = 0;
            _rarAlpha.enabled = true;
        }
    }

    void OnEnable()
    {
    }

    public void SetImage(int unit_id, string text = "", string voiceSituationKey = "", bool uiMode = true, int depth = 1)
    {
        _unit_id = unit_id;
        // StartCoroutine runs _proc up to its first yield, and _proc reads uiMode and m_depth only
        // after that point, once it is waiting on the load.
        StartCoroutine(_proc(unit_id));

        m_voiceSituationKey = voiceSituationKey;
        this.uiMode = uiMode;
        m_depth = depth;
    }

    /// <summary>
    /// Loads by asset name and passes unit id 0, so _unit_id keeps its previous value, which
    /// PlayVoice and SetLoveMeter still read.
    /// </summary>
    public void SetImage(string filename,  string voiceSituationKey = "", bool uiMode = true, int depth = 0)
    {
        NotEditor.Debug.Log("SetImage: " + filename);
        string imageFile = filename;
        StartCoroutine(_proc(0, imageFile));
        m_voiceSituationKey = voiceSituationKey;
        this.uiMode = uiMode;
        m_depth = depth;
    }

    /// <summary>
    /// With a duration of 0 the line stays visible until ClearSaying; otherwise it hides after the
    /// wait unless an onedari mission is in its starting phase, so mission dialogue is not cut off.
    /// </summary>
    public IEnumerator SetSaying (string newText, float duration = 0f)
    {
        if (saying == null || string.IsNullOrEmpty (newText))
        {
            yield break;
        }

        saying.SetActive(true);

        UILabel label = saying.GetComponent<UILabel>();
        label.text = newText;

        if (duration == 0f)
        {
            yield break;
        }

        yield return new WaitForSeconds (duration);

        if (saying != null && !OnedariMissionStarting ())
        {
            saying.SetActive(false);
        }
    }

    void ClearSaying ()
    {
        if (saying != null)
        {
            saying.SetActive(false);
        }
    }

    string GetIllustName(int unit_id)
    {
        // Returns null when the player does not own the unit, and _proc then requests a null asset
        // name.
        var _general = GameManager.m_player.GetGeneral(unit_id);
        return _general != null ? _general.illust_name : null;
    }

    private IEnumerator _proc(int unit_id = 0, string fileName = null)
    {
        int serial = ++m_loadSerial;
        //古いアイコンの削除
        var child = imageBase.GetComponentsInChildren<Transform>();
        foreach (var item in child)
        {
            if (item != imageBase.transform) Destroy(item.gameObject);
        }

        Texture2D texture2D = null;
        if (string.IsNullOrEmpty (fileName))
        {
            fileName = GetIllustName(unit_id);
        }

        //Textureのロード開始
        AssetBundleLoadAssetOperation imageLoadRequest = AssetBundleManager.LoadAssetAsync("outgame", fileName, typeof(Texture2D), false);

        if (imageLoadRequest == null)
        {
            NotEditor.Debug.LogError(fileName + "(AssetBundleLoadAssetOperation) がロードできない");
            yield break;
        }

        //Textureのロード完了を待つ
        yield return StartCoroutine(imageLoadRequest);
        texture2D = imageLoadRequest.GetAsset<Texture2D>();
        // Checked after the wait: if SetImage was called again during the load, m_loadSerial has
        // moved on and this stale texture is dropped without touching imageBase.
        if (serial != m_loadSerial)
        {
            yield break;
        }

        if (texture2D == null)
        {
            NotEditor.Debug.LogError(fileName + "(sprite) がロードできない");
            yield break;
        }

        //imageObj
        GameObject imageObj = new GameObject();
        imageObj.name = fileName;
        // In UI mode the image takes imageBase's layer so the NGUI camera renders it; otherwise it
        // goes on the Default layer as a world sprite.
        string layerName = uiMode ? LayerMask.LayerToName(imageBase.layer) : "Default";
        imageObj.layer = LayerMask.NameToLayer(layerName);
        imageObj.transform.parent = imageBase.transform;
        imageObj.transform.localPosition = Vector3.zero;

        if (uiMode == true)
        {
            UITexture uiTexture = imageObj.AddComponent<UITexture>();
            uiTexture.mainTexture = texture2D;

            //適当な画像処理
            uiTexture.width = texture2D.width;
            uiTexture.height = texture2D.height;
            imageObj.transform.localScale = Vector3.one * 0.5f;
            uiTexture.depth = m_depth;

        }
        else
        {
            //SpriteRendererを加えて
            SpriteRenderer spriteRenderer = imageObj.AddComponent<SpriteRenderer>();
            // The pivot is centred, so the sprite sits centred on imageBase at a 0.3 scale.
            Sprite sprite = Sprite.Create(texture2D,
                                          new Rect(0, 0, texture2D.width, texture2D.height),
                                          new Vector2(0.5f, 0.5f));
            spriteRenderer.sprite = sprite;
            //適当な画像処理
            imageObj.transform.localScale = Vector3.one * 0.3f;
            // Only the sprite path moves the long-press button onto the UI layer, so it stays
            // hit-testable by the UI camera.
            longpress.gameObject.layer = LayerMask.NameToLayer("UI");
        }
    }

    public void Press()
    {
        // generalDetail
        if (GameManager.cur_page.Equals(GameManager.PAGE.MYPAGE) && GameManager.resulting == false)
        {
            GameObject.Find("MyPageMenu").GetComponent<MyPageMenu>().GotoGeneralDetail();
        }
    }


    public void LongPress()
    {
        // general viewer
        if (GameManager.cur_page.Equals(GameManager.PAGE.MYPAGE) && GameManager.resulting == false)
        {
            GameObject.Find("MyPageMenu").GetComponent<MyPageMenu>().GotoCharacterViewer();
        }
        else if (GameManager.cur_page.Equals(GameManager.PAGE.DECK) && GameManager.resulting == false)
        {
            GameObject.Find("DeckMenu").GetComponent<DeckMenu>().GotoCharacterViewer();
        }
    }

    public void MoveAndFit(float delay = 0, Vector3 customOffset = default(Vector3))
    {
        // A zero vector counts as "no custom offset", so a zero offset can never be set through
        // this parameter.
        if (customOffset != default(Vector3))
        {
            this.offset = customOffset;
        }
        // Slides from the current position to the current position plus offset; OnCompleteFit
        // fires when the slide ends.
        MoveAndFit(transform.localPosition, transform.localPosition + offset, delay);
    }

    protected override void OnCompleteFit()
    {
        StartCoroutine(PlayVoice());//遅延せずすぐに鳴らす
    }

    public IEnumerator PlayVoice(float wait = 0f)
    {
        // An empty situation key skips the voice, but the MyPageMenu voice flag below is still
        // cleared on every call.
        if (m_voiceSituationKey != string.Empty)
        {
            yield return new WaitForSeconds(wait);
            var _voiceAvailable = true;
            if (_voiceAvailable)
            {
                string _fileName = FileName.GetVoiceFileStr(m_voiceSituationKey, _unit_id);
                NotEditor.Debug.Log(_fileName + "を再生");
                AudioManager.Instance.playVoiceFile(_fileName, -1, -1);
            }
        }
        MyPageMenu.voiceFlagAbsolute = false;
        yield break;
    }

    public override void MoveAndDestroy(float delay = 0)
    {
        // Exits by moving a further offset past the current position before the base class
        // destroys the object.
        MoveAndDestroy(transform.localPosition + offset, delay);
    }

    public void SetLoveMeter()
    {
        var general = GameManager.m_player.GetGeneral(_unit_id);
        if (general == null)
        {
            NotEditor.Debug.LogError("武将が見つかりません。: " + _unit_id);
            return;
        }

        if (MasterData.onedari == null)
        {
            NotEditor.Debug.LogError("おねだりミッションのマスターデータが見つかりません。: " + "MasterData.onedari");
            return;
        }

        // Fetches the mission status from the server through a GameManager coroutine; the meter is
        // shown only in the callback.
        StartCoroutine(gm.GetOnedariCleared(general.unit_data.unit_id, res =>
        {
            ShowLoveMeter(res, general);
        }));
    }

    void ShowLoveMeter (CorrespondenceManager.OnedariStatus res, General general)
    {
        NotEditor.Debug.LogWarning(res);

        // Rebuilding m_onedari here replaces the status that any other instance was using.
        m_onedari = new Onedari(res, general);
        NotEditor.Debug.LogWarning("おねだりミッション: " + m_onedari);

        var onedari = m_onedari.NextOnedari();
        NotEditor.Debug.LogWarning("次のおねだりミッション: " + onedari);

        if (onedari == null)
        {
            NotEditor.Debug.LogWarning("おねだりミッションが見つかりません。: " + general);
            return;
        }

        // The meter glows and becomes clickable only when the affection requirement is met and no
        // mission has been done today; otherwise it is shown inert, with the current affection
        // value.
        var isOk = m_onedari.OnedariOk(onedari);
        if(!isOk)
        {
            NotEditor.Debug.LogWarningFormat("親密度が不足しています。: {0} < {1}", general.unit_data.friendly, onedari.like);
        }
        if (m_onedari.done_today)
        {
            NotEditor.Debug.LogWarning("本日は実行済みです。: " + general);
            isOk  = false;
        }

        loveText.text = general.unit_data.friendly.ToString();

        SetLoveEffect (isOk);
    }

    void SetLoveEffect (bool enabled)
    {
        loveEffect.SetActive(enabled);

        var button = loveMeter.GetComponent<UIButton>();

        button.enabled = enabled;

        loveMeter.SetActive(true);
    }

    bool OnedariMissionStarting ()
    {
        if (m_onedari == null)
        {
            return false;
        }

        return m_onedari.IsStarting;
    }

    /// <summary>
    /// Entry point of the mission flow: darken the screen, move the character in front, mark the
    /// mission as starting and show its first start line.
    /// </summary>
    public void OnOnegdari ()
    {
        AudioManager.Instance.playSE(FileName.se["accept"], 1f, 0);

        if (m_onedari == null)
        {
            NotEditor.Debug.LogError("おねだりミッションが見つかりません。");
            return;
        }

        var onedari = m_onedari.NextOnedari();
        if (onedari == null) {
            NotEditor.Debug.LogError("おねだりミッションが見つかりません。");
            return;
        }
        MoveFront ();
        NotEditor.Debug.LogWarning("おねだり開始セリフ: " + onedari.serifu_start);
        m_onedari.Start ();
        ShowOnedariSerifu ();
    }

    void MoveFront ()
    {
        gm.HalfDark ();
        // The object is deactivated around SetParent and then reactivated, and the main button is
        // hidden so taps during the mission do not open the detail or viewer screens.
        gameObject.SetActive (false);
        transform.SetParent (GameObject.Find ("DarkScreenLayer3").transform);
        gameObject.SetActive (true);
        button.SetActive (false);
    }

    void MoveBack ()
    {
        gm.ClearDark ();
        gameObject.SetActive (false);
        // Returns the character under MyPageMenu/BG and resets the mission; every cancel or close
        // callback in this flow ends here.
        transform.SetParent (GameObject.Find ("MyPageMenu/BG").transform);
        gameObject.SetActive (true);
        this.button.SetActive (true);

        m_onedari.Reset ();
    }

    public void OnSerifu ()
    {
        NotEditor.Debug.LogWarning("OnSerifu: " + OnedariMissionStarting());

        // Taps are ignored unless the mission is in its starting phase, so the speech line can
        // only be advanced during the dialogue.
        if (!OnedariMissionStarting())
        {
            return;
        }

        NotEditor.Debug.Log("セリフを進める。");
        ShowOnedariSerifu ();
    }

    void ShowOnedariSerifu ()
    {
        NotEditor.Debug.LogWarning("ShowOnedariSerifu: " + m_onedari.mode);

        if (m_onedari.mode == Onedari.OnedariMode.Starting)
        {
            // Each call advances the split start text by one line and appends ▼ as the continue
            // marker; once the lines run out, the enumerator is dropped and the confirmation
            // dialog opens.
            if (m_onedari.serifu_start_split.MoveNext ())
            {
                string line = m_onedari.serifu_start_split.Current;
                StartCoroutine(SetSaying (line + "▼"));
            } else {
                AudioManager.Instance.playSE(FileName.se["rankUp"], 1f, 0);
                m_onedari.serifu_start_split = null;
                ClearSaying ();
                ShowConfirmOnedari ();
            }
        } else if (m_onedari.mode == Onedari.OnedariMode.Success)
        {
            if (m_onedari.serifu_ok_split.MoveNext ())
            {
                string line = m_onedari.serifu_ok_split.Current;
                StartCoroutine(SetSaying (line + "▼"));
            } else {
                AudioManager.Instance.playSE(FileName.se["showQuestReward"], 1f, 0);
                ClearSaying ();

                NotEditor.Debug.LogWarning("おねだり達成ダイアログ");
                // The reward count is read from the mission fetched before End is called.
                var onedari = m_onedari.NextOnedari();
                m_onedari.End ();

                var _item = m_onedari.reward_item;
                gm.ShowOnedariSuccess(_item.name, onedari.reward_num, MoveBack);
            }
        }
    }

    /*
     * おねだりで解決しますか？ダイアログ
     * */
    void ShowConfirmOnedari()
    {
        var onedari = m_onedari.NextOnedari();
        NotEditor.Debug.LogWarning ("おねだりミッション: " + onedari);
        if (onedari == null) {
            NotEditor.Debug.LogError ("おねだりミッションが見つかりません。");
            return;
        }

        var _use_item = m_onedari.use_item;
        var _reward_item = m_onedari.reward_item;
        var _general = m_onedari.general;
		var _mdChara = _general.mdChara;

        var generalName = _general.name;
        var itemName = _use_item.name;
        var itemHoldNum = onedari.use_item_num;
        var rewardName = _reward_item.name + "×" + onedari.reward_num;

        // Three callbacks: resolve with items, resolve with ralmerex (which opens a second
        // confirmation), or cancel back through MoveBack.
        gm.ConfirmOnedari (generalName, itemName, itemHoldNum, rewardName
                           ,
            () => {
                RunOnedari (onedari);
            }
                           ,
            () =>
            { 
                RunRalmerex (onedari);
            }

                           ,MoveBack);
    }

    /*
     * アイテムで解決
     * */
    void RunOnedari (MdOnedari onedari)
    {
        NotEditor.Debug.LogWarning ("アイテムで解決");

        // The second argument selects the payment method: 0 here pays with items, and UseRalmerex
        // passes 1.
        StartCoroutine(gm.SetOnedariCleared(onedari.id, 0, res => {
            ShowOnedariCleared(res);
        }));
    }

    /*
     * 榛名のかけらで解決するか確認ダイアログ
     * */
    void RunRalmerex (MdOnedari onedari)
    {
        NotEditor.Debug.LogWarning ("榛名のかけらで解決するか確認");
        AudioManager.Instance.playSE(FileName.se["accept"], 1f, 0);
        int price = m_onedari.data.use_ralmerex_num;
        // Confirming calls UseRalmerex, which fetches the next mission again; cancelling returns
        // through MoveBack.
        gm.ConfirmOnedariRalmerex(price, UseRalmerex, MoveBack);
    }

    /*
     * 榛名のかけらで解決
     * */
    void UseRalmerex ()
    {
        var onedari = m_onedari.NextOnedari();
        if (onedari == null) {
            NotEditor.Debug.LogError ("おねだりミッションが見つかりません。");
            return;
        }
        NotEditor.Debug.LogWarning ("榛名のかけらで解決");
        StartCoroutine(gm.SetOnedariCleared(onedari.id, 1, res => {
            ShowOnedariCleared(res);
        }));
    }

    void ShowOnedariCleared(CorrespondenceManager.OnedariClear res)
    {
        NotEditor.Debug.LogWarning(res);

        // err_no 0 means the server accepted the clear; the local player data is then overwritten
        // with the balances the server returned.
        if(res.err_no == 0)
        {
            NotEditor.Debug.LogWarning("おねだり達成");

            SetLoveEffect (false);

            GameManager.m_player.data.ralmerex_free = res.ralmerex_free;
            GameManager.m_player.data.ralmerex_pay = res.ralmerex_pay;

            if (res.add_ralmerex > 0) {
                NotEditor.Debug.LogWarning ("報酬榛名のかけら: " + res.add_ralmerex);
            }
            if (res.add_zeni > 0) {
                NotEditor.Debug.LogWarning("報酬銭: "+ res.add_zeni);
                // Zeni is synced only when the reward added some; otherwise the local value is
                // left as it was.
                GameManager.m_player.data.zeni = res.zeni;
            }

            if(res.used_own_item_ids != null)
            {
                NotEditor.Debug.LogWarning ("必要アイテム: " + res.used_own_item_ids.Count);
                res.used_own_item_ids.ForEach (item_id => {
                    Item used_item = GameManager.m_player.GetItem(item_id);
                    NotEditor.Debug.LogWarning("used_item: " + used_item);
                    // Items the server consumed are removed by their ids, and reward items are
                    // added afterwards, so the inventory matches the server's result.
                    GameManager.m_player.RemoveItem(item_id);
                    });
            }

            if (res.own_items != null) {
                NotEditor.Debug.LogWarning ("報酬アイテム: " + res.own_items.Count);
                res.own_items.ForEach (item => {
                    Item reward_item = new Item (item);
                    NotEditor.Debug.LogWarning("reward_item: " + reward_item);
                    GameManager.m_player.AddItem(item);
                });
            }

            // Switching to Success makes ShowOnedariSerifu step through the success lines and then
            // show the reward dialog.
            m_onedari.mode = Onedari.OnedariMode.Success;
            ShowOnedariSerifu ();
        }
        else
        {
            NotEditor.Debug.LogWarning("おねだり失敗: " + res.err_no);
            // Remembers whether the failure was a ralmerex shortage, so ShowOnedariFailure shows
            // the ralmerex price rather than the item count.
            m_onedari.withRalmerex = (res.err_no == ERROR_NOT_ENOUGH_RALMEREX);
            ShowOnedariFailure ();
        }
    }

    /*
     * おねだり失敗ダイアログ
     * */
    void ShowOnedariFailure()
    {
        var onedari = m_onedari.NextOnedari();
        var _use_item = m_onedari.use_item;
        // The failure dialog offers three actions: close through MoveBack, retry with ralmerex, or
        // open the hint.
        gm.ShowOnedariFailure(_use_item.name, m_onedari.withRalmerex ? onedari.use_ralmerex_num : onedari.use_item_num, MoveBack
            ,
            () =>
            {
                RunRalmerex (onedari);
            }
            ,
            ShowOnedariHint
        );
    }

    /*
     * おねだりヒントダイアログ
     * */
    void ShowOnedariHint()
    {
        NotEditor.Debug.LogWarning("おねだりヒント: " + m_onedari.NextOnedari().info);

        if(m_onedari.NextOnedari ().info == null)
        {
            NotEditor.Debug.LogError("おねだりヒントが見つかりません。: " + m_onedari.NextOnedari());
            return;
        }

        // Closing the hint reopens the failure dialog, so the player can move between the hint and
        // the failure options until they close or pay.
        gm.ShowOnedariHint (m_onedari.NextOnedari().info.info, ShowOnedariFailure);
    }
}
