/*
 * Builds the grid of sort choices. Init takes the label list and creates one SortNode per label in
 * rows of three. It gives each node its label's array position and the button sprite mapped from
 * that label. The table maps display labels to sprite names and must contain every label a menu
 * passes in for its button to get an image.
 */
using UnityEngine;
using System.Collections.Generic;

public class SortView : ScrollView {

    /// <summary>
    /// 表示名,ボタン名
    /// </summary>
    Dictionary<string, string> buttonLabelToSpriteName = new Dictionary<string,string>() {
        {"入手順", "020_52ichiran_btn_sort2"},
        {"属性", "020_52ichiran_btn_sort3"},
        {"総合値", "020_52ichiran_btn_sort28"},
        {"レアリティ", "020_52ichiran_btn_sort4"},
        {"装備可能武器", "020_52ichiran_btn_sort29"},
        {"レベル", "020_52ichiran_btn_sort5"},
        {"コスト", "020_52ichiran_btn_sort6"},
        {"hp", "020_52ichiran_btn_sort7"},
        {"攻撃間隔", "020_52ichiran_btn_sort8"},
        {"回復力", "020_52ichiran_btn_sort11"},
        {"移動速度", "020_52ichiran_btn_sort12"},
        {"ユニット状態", "020_52ichiran_btn_sort14"},
        {"親密度", "020_52ichiran_btn_sort15"},
        {"補正値", "020_52ichiran_btn_sort16"},
        {"攻撃力", "020_52ichiran_btn_sort17"},
        {"防御力", "020_52ichiran_btn_sort18"},
        {"射程", "020_52ichiran_btn_sort19"},
        {"武器", "020_52ichiran_btn_sort20"},
        {"防具", "020_52ichiran_btn_sort21"},
        {"アイテム", "020_52ichiran_btn_sort22"},
        {"榛名", "020_52ichiran_btn_sort23"},
        {"戦利品", "020_52ichiran_btn_sort24"},
        {"グレード", "020_52ichiran_btn_sort25"},
        {"その他", "020_52ichiran_btn_sort26"},
        {"鑑定料", "020_52ichiran_btn_sort27"},
        {"武将順", "020_52ichiran_btn_sort38"},
        {"闘気回復", "020_52ichiran_btn_sort30"},
        {"全軍闘気回復", "020_52ichiran_btn_sort31"},
        {"必殺技", "020_52ichiran_btn_sort32"},
        {"範囲", "020_52ichiran_btn_sort33"},
        {"威力up", "020_52ichiran_btn_sort34"},
        {"回復", "020_52ichiran_btn_sort35"},
        {"全軍回復", "020_52ichiran_btn_sort36"},
        {"状態回復", "020_52ichiran_btn_sort37"},
        {"カテゴリ", "020_52ichiran_btn_sort39"}
    };


    /// <summary>
    /// Used by Init as the number of nodes per row; nodeInterval holds the horizontal and vertical
    /// spacing between them.
    /// </summary>
    int row = 3;
    Vector3 nodeInterval = new Vector3(100f, 40, 0f);

    /// <summary>
    /// Overridden with an empty body, so the nodes come only from Init.
    /// </summary>
    protected override void CreateNodes()
    {
    }

    protected override void Start()
    {
        UIPanel panel = GetComponent<UIPanel>();
        panel.depth = 2;
    }

    public void Init(string[] sortLabels)
    {
        int sortLabelNum = sortLabels.Length;

        // The local row shadows the field. 7 labels give 7/3+1 = 3 rows. 6 labels also give 3
        // rows, and the last of them stays empty because every cell breaks at the label count.
        int row = sortLabelNum / this.row +1;
        // Integer division: 3/2 = 1, so the columns sit at -100, 0 and 100, centred on the panel.
        Vector3 startPos = new Vector3(-(this.row / 2 * nodeInterval.x), 0f, 0f);

        int buttonIndex = 0;
        for (int y = 0; y < row; y++)
        {
            for (int x = 0; x < this.row; x++)
            {
                // This break leaves only the inner loop, so the remaining rows each stop at once.
                if(buttonIndex >= sortLabelNum)
                {
                    break;
                }
                SortNode node = ((Transform)Instantiate(m_node)).GetComponent<SortNode>();
                // Nodes go under the second child, which must exist.
                node.transform.SetParent(transform.GetChild(1));
                node.transform.localScale = Vector3.one;
                Vector3 localPos = startPos + new Vector3(nodeInterval.x * x, -nodeInterval.y * y, 0f);
                node.transform.localPosition = localPos;
                // A label missing from the table still gets a positioned node, but Init is
                // skipped, so its index stays -1 and its sprite is unchanged.
                if (buttonLabelToSpriteName.ContainsKey(sortLabels[buttonIndex]))
                {
                    node.Init(buttonIndex, buttonLabelToSpriteName[sortLabels[buttonIndex]]);
                }
                buttonIndex++;
            }
        }

        // Runs after all nodes exist, so the scroll view's reset takes the new content into
        // account.
        myUIScrollView.ResetPosition();
    }
}
