/*
 * Shows one tip from master data, either text with a next button or an image loaded from the
 * outgame asset bundle. Start shows a tip requested through SceneManager.nextTips, or a random one
 * when that is 0, and OnDisable resets the request. NextTips steps through the random list in a
 * loop, and Update keeps the window for at least three seconds before honoring del_flag.
 */
using UnityEngine;
using System.Collections;

using Pritevo.Audio;
using Pritevo.Common;
using Pritevo.Utility;
using Pritevo.Utility.NotEditor;
using Pritevo.MasterDataManager;

using Random = UnityEngine.Random;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class TipsWindow : MonoBehaviour
{
    /// <summary>
    /// Minimum time in seconds the window stays, even if del_flag is set earlier.
    /// </summary>
    private const float mimimun_dur = 3.0f;
    [SerializeField] private UILabel title_lb;
    [SerializeField] private UILabel text_lb;
    [SerializeField] private GameObject beginner_icon;
    [SerializeField] private UISprite next_btn;
    [SerializeField] private UITexture image;

    private float disp_timer = 0.0f;
    /// <summary>
    /// Set from outside to close the window; it is destroyed only once mimimun_dur has also passed.
    /// </summary>
    [HideInInspector] public bool del_flag = false;

    /// <summary>
    /// Position in MasterData.tips.randoms used by NextTips.
    /// </summary>
    private int tips_idx;

	// Use this for initialization
	private void Start ()
    {
        // Without tip data the window hides itself and shows nothing.
        if (MasterData.tips == null)
        {
            Debug.LogWarning("Tipsが見つかりません。");
            gameObject.SetActive(false);
            return;
        }

        var tips_id = SingletonMonoBehaviour<SceneManager>.Instance.nextTips;
        // A random start index is chosen even when a specific id was requested, so NextTips
        // continues from that random place.
        tips_idx = Random.Range(0, MasterData.tips.randoms.Count);
        if (tips_id == 0)
        {
            tips_id = MasterData.tips.randoms[tips_idx].id;
        }

        Debug.LogWarning("Tips: " + tips_id);
        SetTips(tips_id);
    }

    private void OnDisable()
    {
        if(SingletonMonoBehaviour<SceneManager>.Instance != null)
        {
            // Resetting the request means a requested tip is shown only once; later windows fall
            // back to random tips.
            SingletonMonoBehaviour<SceneManager>.Instance.nextTips = 0;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        disp_timer += Time.deltaTime;
        if (disp_timer > mimimun_dur && del_flag)
        {
            Destroy(gameObject);
        }
    }

    public void NextTips()
    {
        // Wraps around the list; with 5 tips, index 4 goes to 0.
        tips_idx = (tips_idx + 1) % MasterData.tips.randoms.Count;
        SetTips(MasterData.tips.randoms[tips_idx].id);
    }

    private void SetTips(int id)
    {
        Debug.LogFormat("Tipsを表示: {0}/{1}", id, MasterData.tips.count);
        var data = MasterData.tips.forId(id);
        if (data == null)
        {
            Debug.LogError("Tipsが見つかりません。: " + id);
            return;
        }

        title_lb.text = data.title;
        // Text, button and image are hidden first so content from the previous tip does not stay
        // visible.
        text_lb.enabled = false;
        next_btn.enabled = false;
        image.enabled = false;

        if (data.isImage)
        {
            StartCoroutine(LoadTexture(data.tips_img, (tex) =>
            {
                // MakePixelPerfect resizes to the texture; the saved scale is put back afterwards
                // so the window layout is unchanged.
                var scale = image.transform.localScale;
                image.mainTexture = tex;
                image.MakePixelPerfect();
                image.transform.localScale = scale;
                image.enabled = true;
            }));
        }
        else
        {
            text_lb.text = data.text;
            text_lb.enabled = true;
            next_btn.enabled = true;
        }
    }

    /// <summary>
    /// Loads a texture from the "outgame" asset bundle and calls callback only on success; failures
    /// just log.
    /// </summary>
    private IEnumerator LoadTexture(string fileName, System.Action<Texture2D> callback)
    {
        var req = AssetBundleManager.LoadAssetAsync("outgame", fileName, typeof(Texture2D));
        if (req == null)
        {
            Debug.LogError("AssetBundleLoadAssetOperation が見つかりません。");
            yield break;
        }

        yield return StartCoroutine(req);

        var tex = req.GetAsset<Texture2D>();
        if (tex == null)
        {
            Debug.LogError("アセットバンドルが見つかりません。: " + fileName);
            yield break;
        }
        Debug.Log("LoadTexture: " + tex);

        callback(tex);
        yield return tex;
    }
}
