/*
 * Plays a timed gacha result sequence that Update advances each frame. Sound effects play at fixed
 * times, the result effects are unpaused after 2.1 seconds, and at 4 seconds a white flash covers
 * the change of background. After that the item image, its text and a mirror overlay fade in or
 * out in turn until the item name and description appear. Awake builds the helper objects, and
 * SetItem supplies the item and the effect objects that Update later starts or waits on. Press
 * either jumps to the end state or, once expressionIsDone is set, leaves the screen.
 */
using UnityEngine;
using System.Collections.Generic;
using Pritevo.Utility;
using Pritevo.Audio;

/// <summary>
/// ガチャの結果の演出を実行する
/// </summary>
public class GachaItemDisplay : MonoBehaviour
{
    // 演出：アイテムを出すのに約4秒間かかる
    private const float timeToResult = 4f;

    [SerializeField]
    private GameObject ralmerexImagePrefab;
    /// <summary>
    /// Created in Awake and kept for the object's lifetime. Its bg_alpha also drives the card image
    /// fade in Update, even when it is deactivated for a card item.
    /// </summary>
    private RalmerexImage ralmerexImage;

    [SerializeField]
    private GameObject flash_effectPrefab;
    /// <summary>
    /// Created once in Update when the fades begin, and destroyed in OnDestroy.
    /// </summary>
    private GameObject flash_effect;

    private Transform ralmerexImageBase;

    private UILabel itemNameLabel;
    private UILabel itemInstLabel;

    private CardImage cardImage;

    private float animSeed = 0f; // 各アニメーションのタイミングを計るための変数
    /// <summary>
    /// Set when the mirror has fully faded. From then on Press leaves the screen instead of
    /// skipping.
    /// </summary>
    private bool expressionIsDone;
    //受け取ったらtrue
    private bool withNewGeneral = false;

    /// <summary>
    /// Seconds of animSeed before the image, text and mirror fades start. SkipGachaAnimation sets
    /// animSeed straight to this value.
    /// </summary>
    private float wait = 2f;

    [SerializeField]
    private GameObject darkScreenPrefab;
    private DarkScreen darkScreen;

    [SerializeField]
    private GameObject whiteScreenPrefab;
    private UITexture whiteScreen;
    /// <summary>
    /// Keeps the white screen from being recreated after it has faded and been destroyed, since
    /// whiteScreen then compares equal to null again.
    /// </summary>
    private bool endWhiteOut = false;

    private bool[] sePlayed = new bool[3];
    /// <summary>
    /// Parallel to sePlayed: sound i plays once when the timer passes seWait[i] seconds, e.g. the
    /// second sound at 3.2 s.
    /// </summary>
    private float[] seWait = { 1.7f, 3.2f, 5.3f };

    private float m_timer = 0f;

    //戻りアニメーション用
    private GameObject m_effect_gachaOpen = null;
    /// <summary>
    /// Either appended to by the single-effect overload or replaced by the list overload.
    /// </summary>
    private List<GameObject> m_effect_gachaResult;

    //背景
    private SpriteRenderer gacha_bg;
    private Transform bg_base;

    //背景変更用ミラー(fadeout)
    [SerializeField]
    private SpriteRenderer mirrorImagePrefab;
    /// <summary>
    /// Fades out last, and its removal marks the end of the sequence.
    /// </summary>
    private SpriteRenderer mirrorImage = null;

    [SerializeField]
    private Sprite bg_room;
    [SerializeField]
    private Sprite bg_gachaHome;

    [SerializeField]
    private Sprite[] mirrorSprites;

    /// <summary>
    /// Set by a skip, after which no further sound effects are started.
    /// </summary>
    private bool skipped = false;

    // Use this for initialization
    void Awake()
    {
        // The child lookups expect RalmerexImageBase, ItemName, ItemInst and CardImage under this
        // object. The labels start disabled and transparent so they can fade in after the mirror.
        ralmerexImageBase = this.transform.FindChild("RalmerexImageBase").transform;

        itemNameLabel = this.transform.FindChild("ItemName").GetComponent<UILabel>();
        itemNameLabel.alpha = 0f;
        itemNameLabel.enabled = false;
        itemInstLabel = this.transform.FindChild("ItemInst").GetComponent<UILabel>();
        itemInstLabel.alpha = 0f;
        itemInstLabel.enabled = false;
        cardImage = this.transform.FindChild("CardImage").GetComponent<CardImage>();
        cardImage.alpha = 0f;

        this.ralmerexImage = Instantiate(this.ralmerexImagePrefab).GetComponent<RalmerexImage>();
        GameManager.AdjustForUI(this.ralmerexImage.transform, this.ralmerexImageBase, Vector3.zero, Vector3.zero);
        this.ralmerexImage.SetTransparency(0f);

        this.darkScreen = Instantiate(this.darkScreenPrefab).GetComponent<DarkScreen>();
        BoxCollider co = this.darkScreen.GetComponent<BoxCollider>();
        co.enabled = false;
        GameManager.AdjustForUI(this.darkScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100f);

        this.gacha_bg = GameObject.Find("BGImageGacha").GetComponent<SpriteRenderer>();
        bg_base = this.gacha_bg.transform.parent;

        this.mirrorImage = Instantiate(mirrorImagePrefab).GetComponent<SpriteRenderer>();
        this.mirrorImage.transform.SetParent(bg_base);
        // Vector3.back lowers z by one, so the mirror sits one unit in z from the background it
        // covers.
        this.mirrorImage.transform.localPosition = this.gacha_bg.transform.localPosition + Vector3.back;
    }

    /// <summary>
    /// Appends effect_gachaResult rather than replacing the list, so repeated calls accumulate
    /// effects that StartGachaAnim unpauses and a skip destroys.
    /// </summary>
    public void SetItem(Item item, int mirror_grade, bool withNewGeneral, GameObject effect_gachaOpen, GameObject effect_gachaResult)
    {
        this.itemNameLabel.text = item.name;
        this.itemInstLabel.text = item.mdItem.description;

        // Grade 2 picks sprite 2, grade 1 picks sprite 0, and any other grade, such as 0, picks
        // sprite 1, so mirrorSprites needs at least three entries.
        int mirrorSpriteIndex = (mirror_grade == 2) ? 2 : ((mirror_grade == 1) ? 0 : 1);
        this.mirrorImage.sprite = mirrorSprites[mirrorSpriteIndex];

        this.withNewGeneral = withNewGeneral;

        // Both images are hidden first, so only the one matching the item type ends up active.
        this.ralmerexImage.gameObject.SetActive(false);
        this.cardImage.gameObject.SetActive(false);
        if (item.itemType == Item.ItemType.Ralmerex)
        {
            this.ralmerexImage.Init(item.mdItem);
            this.ralmerexImage.gameObject.SetActive(true);
        }
        else
        {
            this.cardImage.cardName = item.imageName;
            this.cardImage.gameObject.SetActive(true);
        }

        NotEditor.Debug.Log("withNewGeneral : " + withNewGeneral.ToString());

        this.m_effect_gachaOpen = effect_gachaOpen;
        if (this.m_effect_gachaResult == null) {
            this.m_effect_gachaResult = new List<GameObject>();
        }
        this.m_effect_gachaResult.Add(effect_gachaResult);
    }
    /// <summary>
    /// Works like the other overload, except that the caller's list object becomes the stored list
    /// instead of being appended to.
    /// </summary>
    public void SetItem(Item item, int mirror_grade, bool withNewGeneral, GameObject effect_gachaOpen, List<GameObject> effect_gachaResult)
    {
        this.itemNameLabel.text = item.name;
        this.itemInstLabel.text = item.mdItem.description;

        int mirrorSpriteIndex = (mirror_grade == 2) ? 2 : ((mirror_grade == 1) ? 0 : 1);
        this.mirrorImage.sprite = mirrorSprites[mirrorSpriteIndex];

        this.withNewGeneral = withNewGeneral;

        this.ralmerexImage.gameObject.SetActive(false);
        this.cardImage.gameObject.SetActive(false);
        if (item.itemType == Item.ItemType.Ralmerex)
        {
            this.ralmerexImage.Init(item.mdItem);
            this.ralmerexImage.gameObject.SetActive(true);
        }
        else
        {
            this.cardImage.cardName = item.imageName;
            this.cardImage.gameObject.SetActive(true);
        }

        NotEditor.Debug.Log("withNewGeneral : " + withNewGeneral.ToString());

        this.m_effect_gachaOpen = effect_gachaOpen;
        this.m_effect_gachaResult = effect_gachaResult;
    }

    // Update is called once per frame
    void Update()
    {
        m_timer += Time.deltaTime;

        if (!skipped) {
            WatchTimeAndPlaySe(m_timer);
        }

        // Runs on every frame after 2.1 seconds, not just once, so the result effects are unpaused
        // and rescaled repeatedly.
        if (m_timer > 2.1f) {
            StartGachaAnim();
        }

        if (m_timer <= 4f) {
            return;
        }

        // Runs on the first frame past 4 seconds. It swaps the dark screen for a fully opaque
        // white one and switches the background to the room sprite. Destroyed objects compare
        // equal to null in Unity, so darkScreen fails this test on later frames.
        if (this.endWhiteOut == false && this.whiteScreen == null && this.darkScreen != null) {
            Destroy(this.darkScreen.gameObject);
            whiteScreen = Instantiate(whiteScreenPrefab).GetComponent<UITexture>();
            GameManager.AdjustForUI(whiteScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100f);
            whiteScreen.alpha = 1f;

            //ガチャ背景を部屋に
            gacha_bg.sprite = bg_room;
        }

        //ガチャ開けアニメ再生のときはここから下は無視。
        if (m_effect_gachaOpen != null) {
            return;
        }

        // Alpha falls by deltaTime, so the white screen clears in about one second.
        if (this.whiteScreen != null) {
            this.whiteScreen.alpha -= Time.deltaTime;
            if (this.whiteScreen.alpha <= 0f) {
                Destroy(this.whiteScreen.gameObject);
                this.endWhiteOut = true;
            }
        }

        this.animSeed += Time.deltaTime;
        if (this.ralmerexImage != null) {
            // A vertical bob with an amplitude of 5 units and a period of about 6.3 seconds (2π).
            float val = Mathf.Sin(this.animSeed) * 5;
            this.ralmerexImage.transform.localPosition = Vector3.up * val;
        }

        // animSeed only advances once the opening effect is gone, so the fades start wait seconds
        // after that point.
        if (this.animSeed < this.wait) {
            return;
        }

        if (this.ralmerexImage != null) {
            // First the background alpha, which is copied to the card image, rises to 1 in about a
            // second. Only then does the text alpha rise the same way.
            if (this.ralmerexImage.bg_alpha < 1f) {
                float newVal = this.ralmerexImage.bg_alpha + Time.deltaTime;
                this.ralmerexImage.bg_alpha = newVal;
                this.cardImage.alpha = newVal;
            }
            else if (this.ralmerexImage.textAlpha < 1f) {
                float newVal = this.ralmerexImage.textAlpha + Time.deltaTime;
                this.ralmerexImage.textAlpha = newVal;
            }
        }

        //フラッシュ！
        if (this.flash_effect == null) {
            this.flash_effect = Instantiate(flash_effectPrefab);
            this.flash_effect.transform.SetParent(GameObject.Find("SS5_View").transform);
        }

        // The mirror starts fading only after the text is fully shown. It loses half a unit of
        // alpha per second, so going from 1 to 0 takes two seconds.
        if (this.mirrorImage != null && this.ralmerexImage.textAlpha >= 1f) {
            var color = this.mirrorImage.color;
            Color newcolor = new Color(color.r, color.g, color.b, color.a - Time.deltaTime / 2f);
            this.mirrorImage.color = newcolor;

            // Reaching zero ends the sequence: the labels are enabled so the block below fades
            // them in over about a second, and Press now leaves the screen instead of skipping.
            if (this.mirrorImage.color.a <= 0f) {
                this.itemNameLabel.enabled = true;
                this.itemInstLabel.enabled = true;
                this.expressionIsDone = true;
                NotEditor.Debug.LogWarning("expressionIsDone");
                Destroy(this.mirrorImage.gameObject);
            }
        }

        if (this.itemNameLabel.enabled && this.itemInstLabel.enabled) {
            this.itemNameLabel.alpha += (this.itemNameLabel.alpha < 1f) ? Time.deltaTime : 0f;
            this.itemInstLabel.alpha += (this.itemInstLabel.alpha < 1f) ? Time.deltaTime : 0f;
        }
    }

    /// <summary>
    /// Unpauses the SpriteStudio animation in each result effect and halves its scale, passing over
    /// null or destroyed entries. It also moves the opening effect to z 1.5.
    /// </summary>
    private void StartGachaAnim() {
        if (m_effect_gachaResult != null) {
            foreach (GameObject e_result in m_effect_gachaResult) {
                if (e_result == null) {
                    continue;
                }
                Script_SpriteStudio_PartsRoot result_script = e_result.GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
                if (result_script != null) {
                    result_script.AnimationPause(false);
                    e_result.transform.localScale = Vector3.one * 0.5f;
                }
            }
        }
        if (m_effect_gachaOpen != null) {
            m_effect_gachaOpen.transform.localPosition = new Vector3(0, 0, 1.5f);
        }
    }

    /// <summary>
    /// Jumps both timers to the point where the fades would begin, destroys the effects, and forces
    /// the image and text to full alpha and the mirror to zero alpha. On the next Update, the
    /// mirror branch then ends the sequence at once. Destroying the opening effect also lets Update
    /// get past its early return.
    /// </summary>
    private void SkipGachaAnimation() {

        NotEditor.Debug.LogWarning("Skip gacha animation");
        // m_timer becomes exactly 4, and the next Update adds deltaTime, so the check for more
        // than 4 seconds passes.
        this.m_timer = timeToResult;
        this.animSeed = wait;

        if (m_effect_gachaOpen != null) {
            Destroy(m_effect_gachaOpen.gameObject);
        }

        if (m_effect_gachaResult != null) {
            foreach (GameObject e_result in m_effect_gachaResult) {
                if (e_result != null) {
                    Destroy(e_result.gameObject);
                }
            }
        }

        this.ralmerexImage.bg_alpha = 1f;
        this.ralmerexImage.textAlpha = 1f;
        this.mirrorImage.color = new Color(1, 1, 1, 0);

        skipped = true;
    }

    /// <summary>
    /// 演出中に押したら演出をスキップし、演出完了後に押したら次へ進む。
    /// </summary>
    public void Press()
    {
        NotEditor.Debug.LogWarning("Press: " + this);

        //ガチャ結果表示完了後 
        if (this.expressionIsDone) {
            // With a new general, or while a TutorialSet(Clone) object exists, control passes to
            // GachaMenu and this object is not destroyed here. Otherwise a fresh dark screen fades
            // out and back in, and this object is destroyed in its callback.
            GachaMenu gachaMenu = GameObject.Find("GachaMenu").GetComponent<GachaMenu>();
            if (withNewGeneral || GameObject.Find("TutorialSet(Clone)")) {
                gachaMenu.ShowNewGeneralExpression();
            }
            else {
                darkScreen = Instantiate(darkScreenPrefab).GetComponent<DarkScreen>();
                GameManager.AdjustForUI(this.darkScreen.transform, GameObject.Find("DarkScreenLayer3").transform, Vector3.zero, Vector3.one * 100f);
                darkScreen.FadeOutAndIn(() => {
                    Destroy(this.gameObject);
                    return;
                });
            }
        }
        else {
            SkipGachaAnimation();
        }

    }


    /// <summary>
    /// Each flag is set before its sound plays and is never cleared, so each of the three sounds
    /// plays at most once while the timer stays past its time.
    /// </summary>
    private void WatchTimeAndPlaySe(float timer) {
        for (int i = 0; i < seWait.Length; i++) {
            if (timer > seWait[i] && !sePlayed[i]) {
                sePlayed[i] = true;
                switch (i) {
                    case 0:
                        AudioManager.Instance.playSE(FileName.se["openDoor"]);
                        break;
                    case 1:
                        AudioManager.Instance.playSE(FileName.se["flashMirror"]);
                        break;
                    case 2:
                        AudioManager.Instance.playSE(FileName.se["appearChara"]);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The background returns to bg_gachaHome only when withNewGeneral is false. Otherwise the
    /// background is left as it is.
    /// </summary>
    public void OnDestroy() {
        if (this.flash_effect != null) {
            Destroy(this.flash_effect.gameObject);
        }

        //背景を元に戻す
        if (!withNewGeneral) {
            gacha_bg.sprite = bg_gachaHome;
        }
    }
}
