/*
 * Shows a URL in an embedded web view with a small close button anchored to the top-right corner
 * of the UI root. Start creates the web view, anchors the button, works out the top margin from
 * the screen height and passes margins and url to the web view; Close plays the cancel sound and
 * destroys the whole view.
 */
using Pritevo.Audio;
using Pritevo.Utility;
using Pritevo.Utility.NotEditor;
using UnityEngine;
using Debug = Pritevo.Utility.NotEditor.Debug;

public class TermsView : MonoBehaviour {

    [SerializeField]
    private WebViewSample webViewSamplePrefab;
    private WebViewSample webViewSample;

    [SerializeField]
    private GameObject closeButton;

    /// <summary>
    /// Must be set before Start runs, since Start hands it to the web view.
    /// </summary>
    public string url;

    // Use this for initialization
    void Start () {
        //webViewサンプル起動.
        webViewSample = Instantiate(webViewSamplePrefab).GetComponent<WebViewSample>();
        webViewSample.transform.SetParent(transform);
        webViewSample.transform.localScale = Vector3.one;

        //閉じるボタン.
        UISprite test = closeButton.GetComponent<UISprite>();

        var root = "UI Root";
        if (!GameObject.Find(root))
        {
            Debug.LogWarning(root + "が見つからない");
        }
        else
        {
            // All four anchors are relative 1 to the root, so with left and bottom at -44 the
            // button is a 44-unit square in the top-right corner.
            test.SetAnchor(GameObject.Find(root));
            test.topAnchor.relative = 1;
            test.topAnchor.absolute = 0;
            test.rightAnchor.relative = 1;
            test.rightAnchor.absolute = 0;
            test.bottomAnchor.relative = 1;
            test.bottomAnchor.absolute = -44;
            test.leftAnchor.relative = 1;
            test.leftAnchor.absolute = -44;
        }


        Debug.Log("screen size = (" + Screen.width + ", " + Screen.height + ")");

        // ステータスバー、タブバー対応.
        var side = 0;
        // Integer maths; for example a 1136-pixel-high screen gives 44 * 1136 / 640 = 78.
        var top = (int)(44 * Screen.height / 640);
        var bottom = 0;

        var outgame = GameObject.Find("OutgameScene");
        Debug.Log("TermsView: " + outgame);
        if(outgame != null)
        {
            // Under the outgame scene the button shrinks to half size, -44 becoming -22.
            test.bottomAnchor.absolute /= 2;
            test.leftAnchor.absolute /= 2;
        }
        
        Debug.Log("side = " + side + ", top = " + top + ", bottom = " + bottom);

        Debug.Log("Webビューで表示します。: " + url);
        // Side and bottom margins are 0, so only the top margin is inset.
        webViewSample.Init(top, side, bottom, side, url);
    }

    public void Close()
    {
        SingletonMonoBehaviour<AudioManager>.Instance.playSE(FileName.se["cancel"], 1.0f, 0);
        Destroy(gameObject);
    }
}
