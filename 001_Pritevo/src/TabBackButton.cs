/*
 * Back arrow of the tab bar. Every frame it decides from the directory name and TabView's root
 * flag whether the arrow is drawn and pressable. A press either rewrites
 * GameManager.curDirectoryName or asks TabView to deselect the tab named like this object.
 */
using UnityEngine;
using Pritevo.Audio;

public class TabBackButton : CommandButton
{
    UISprite mySprite;
    //情報表示階層かどうかを確認用.
    TabView tabView;

    //クエストフロア選択とクエスト一覧は戻れず真ん中のタブを出す.
    //真ん中のタブを参照して、タブを変更する必要がある.
    UIButton uiButton;

    protected void Awake()
    {
        // Needs an object named TabView in the scene when this awakes.
        tabView = GameObject.Find("TabView").GetComponent<TabView>();
        uiButton = GetComponent<UIButton>();
    }

    //ここから矢印表示条件[bool]を設定していく.
    protected override void Start()
    {
        base.Start();

        mySprite = GetComponent<UISprite>();
    }

    //毎フレームチェックをする.
    protected override void Update()
    {
        base.Update ();

        //矢印表示条件１：ルートやほかより下の階層にいないなら帰る矢印廃止.
        if (TabView.InRootHierarchy &&
            GameManager.curDirectoryName.ToString() != "Present" && GameManager.curDirectoryName.ToString() != "Info") {
            mySprite.enabled = false;
            uiButton.isEnabled = false;
        } else {
            //矢印表示条件２：戻るボタンでエラーが発生する場所では消す.
            bool isInvalidDirectory = ( GameManager.curDirectoryName.ToString() == "Gacha" && GameManager.inTutorial);

            //矢印は共通スプライトなのでチュートリアル用「キャンセル不可ローディング」スプライトと
            //共用している.
            //そのためisInvalidDirectoryになったとき(無効時)はボタンも表示しない.
            mySprite.enabled = !isInvalidDirectory;
            //ボタンも、失敗するボタンを押さない用無効化する.
            uiButton.isEnabled = (GameManager.curDirectoryName.ToString() != "Defection" && !isInvalidDirectory);
        }
    }

    protected override void ExecuteCommand()
    {
        AudioManager.Instance.playSE(FileName.se["cancel"]);
        // Present and Info go back to Root and StorySelect goes back to Story; every other
        // directory is handed to TabView.
        if (GameManager.curDirectoryName.ToString() == "Present" || GameManager.curDirectoryName.ToString() == "Info")
        {
            GameManager.curDirectoryName = new System.Text.StringBuilder("Root");
        }
        else if (GameManager.curDirectoryName.ToString() == "StorySelect")
        {
            GameManager.curDirectoryName = new System.Text.StringBuilder("Story");
        }
        else
        {
            //ここに来るときはタブが選択されているのでそれを解除する.
            tabView.ExecuteNodeAction(this.gameObject.name, false, true);
        }
    }
}
