/*
 * Shows a gacha's cover image. At Start the UITexture is hidden and the tobirae_image named by the
 * gacha is loaded from the "outgame" asset bundle. On success the texture is set pixel-perfect at
 * half scale and shown. While loading, GameManager.corresponding is set, which makes
 * FriendMenu.MyUpdate skip its work. Press asks GachaMenu for a gacha.
 */
using Pritevo;
using Pritevo.Audio;
using Pritevo.Utility;
using System.Collections;
using UnityEngine;
using Debug = Pritevo.Utility.NotEditor.Debug;
public class GachaImageBase : TweeningObject
{
    private UITexture tobira;

    public CorrespondenceManager.StGacha gacha;

    protected override void Start()
    {
        this.tobira = base.GetComponent<UITexture>();
        this.tobira.enabled = false;
        this.Load();
    }

    public void Load()
    {
        base.StartCoroutine(this.LoadTobiraeImage());
    }

    private IEnumerator LoadTobiraeImage()
    {
        if (this.gacha == null)
        {
            Debug.LogError("ガチャ情報が見つかりません。: gacha");
            yield break;
        }
        string fileName = this.gacha.tobirae_image;

        var ab = LoadAssetBundle(fileName);
        // After the nested coroutine ends, Current holds its last yielded value. That is the
        // Texture2D on success, the load operation if the asset was missing, and null if no
        // operation was created. The "as" cast turns both failure values into null.
        yield return base.StartCoroutine(ab);

        Texture2D image = ab.Current as Texture2D;
        Debug.Log("LoadTobiraeImage: " + image);
        if (image == null)
        {
            Debug.LogError("扉絵がロードできません。: " + fileName);
            yield break;
        }
        this.tobira.mainTexture = image;
        this.tobira.MakePixelPerfect();
        this.tobira.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        this.tobira.enabled = true;
    }

    private IEnumerator LoadAssetBundle(string fileName)
    {
        // The flag is cleared again on each path the loader reaches, before the image is yielded.
        GameManager.corresponding = true;
        AssetBundleLoadAssetOperation imageLoadRequest = AssetBundleManager.LoadAssetAsync("outgame", fileName, typeof(Texture2D));
        if (imageLoadRequest == null)
        {
            Debug.LogError(fileName + "(AssetBundleLoadAssetOperation) がロードできない");
            GameManager.corresponding = false;
        }
        else
        {
            yield return base.StartCoroutine(imageLoadRequest);
            Texture2D image = imageLoadRequest.GetAsset<Texture2D>();
            if (image == null)
            {
                Debug.LogError(fileName + "(sprite) がロードできない");
                GameManager.corresponding = false;
            }
            else
            {
                GameManager.corresponding = false;
                yield return image;
            }
        }
    }



    public override void MoveAndDestroy(float delay = 0f)
    {
        // The exit target is the current position shifted by the inherited offset.
        Vector3 eventPosition = base.transform.localPosition + this.offset;
        base.MoveAndDestroy(eventPosition, delay);
    }

    public void Press()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["accept"], 1f, 0f);
        GameObject.Find("GachaMenu").GetComponent<GachaMenu>().AskForGacha();
    }
}
