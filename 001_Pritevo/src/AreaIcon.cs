/*
 * Runs a map area icon button. Awake caches the icon's sprites and labels from a fixed child
 * layout, and Start finds the quest menu and the parent map. Each frame, Update uses the menu's
 * current sub-screen and any open detail window to decide which sub-icons and which speech bubble
 * are visible. The setters write progress, counts, time limits and symbol sprites straight into
 * the cached widgets, so they fail if called before Awake. SetOptionIcon flags decide which
 * optional icons may appear, and a click asks the quest menu to start the quest for symbol_id.
 */
using UnityEngine;

using System;
using DG.Tweening;
using Pritevo.Utility;

public class AreaIcon : CommandButton
{
    /* --------------------
     * フィールドクラス
     * --------------------
     */
    QuestMenu questMenu;
    Map   map;

    bool bTreasuse;
    
    UISprite combat; // アイコン
    /// <summary>
    /// Set only by SetOptionIcon. Update shows the combat icon only when this is true and the menu
    /// is on a scenario select screen; bFlag does the same for the flag icon.
    /// </summary>
    bool bCombat;
    UISprite boss;   // アイコン
    bool bBoss;
    UISprite flag;   // アイコン
    bool bFlag;

    UILabel    _progress; // 表示用の文字列
    UILabel       _time; // 残り時間表示用
    UISprite _fukidashi; // はるな吹き出し（クエストの説明）
    UILabel      _ralmerex; // はるな吹き出しに表示する文字列
    UISprite         _new; // New ラベル

    public int progress
    {
        // Adds a percent sign, so 75 is shown as "75%".
        set { _progress.text = value + "%"; }
    }

    public int ralmerex
    {
        set { _ralmerex.text = value.ToString(); }
    }

    public bool fukidashiEnabled
    {
        set { _fukidashi.gameObject.SetActive(value); }
    }

    public bool isNew
    {
        set { _new.enabled = value; }
        get { return _new.enabled; }
    }

    public bool timeEnabled
    {
        set { _time.gameObject.SetActive(value); } 
    }

    public int timeLimit
    {
        set { _time.text = TimeLimitString(value); }
    }
    
    /// <summary>
    /// Turns remaining seconds into text. Negative values clamp to 0. A day or more shows only the
    /// whole day count, an hour or more shows HH:mm:ss, and anything shorter shows mm:ss. For
    /// example, 90061 gives "1日", 3725 gives "01:02:05", 125 gives "02:05" and -5 gives "00:00".
    /// </summary>
    public static String TimeLimitString(int seconds)
    {
        seconds = Mathf.Max(seconds, 0);
        var ts = new TimeSpan(0, 0, seconds);
        if (ts.Days > 0)
        {
            return ts.Days + "日";
        }

        if (ts.Hours > 0)
        {
            // Adding a span of less than a day to the zero DateTime turns it into a time of day,
            // so the standard time format strings can be used.
            return new DateTime(0).Add(ts).ToString("HH:mm:ss");
        }
        return new DateTime(0).Add(ts).ToString("mm:ss");
    }


    /// <summary>
    /// Indexed by symbol_type. Entry 0 is empty and the setter rejects it, so the valid types run
    /// from 1 to 15.
    /// </summary>
    private string[] symbol_names = new string[] {
        String.Empty,
        "020_40syutujin_symbol1",
        "020_40syutujin_symbol2",
        "020_40syutujin_symbol3",
        "020_40syutujin_symbol4",
        "020_40syutujin_symbol5",
        "020_40syutujin_symbol6",
        "020_40syutujin_symbol7",
        "020_40syutujin_symbol8",
        "020_40syutujin_symbol9",
        "020_40syutujin_symbol10",
        "020_40syutujin_symbol11",
        "020_40syutujin_symbol12",
        "020_40syutujin_mapparts_toubatu",
        "020_40syutujin_mapparts_hikyou1",
        "020_40syutujin_symbol13",
    };
    
    public int symbol_id { get; set; }

    public int symbol_type
    {
        set
        {
            if (value >= 1 && value < symbol_names.Length)
            {
                boss.spriteName = symbol_names[value];
                boss.MakePixelPerfect();
            }
            else
            {
                // An out-of-range value logs a warning and clears the sprite; it does not throw.
                NotEditor.Debug.LogWarning("シンボルタイプが不正です。: " + value);
                boss.spriteName = String.Empty;
            }
        }
    }
    
    /* --------------------
     * メソッド
     * --------------------
     */
    protected void Awake()
    {
        var tr = transform;
        // Children 0 to 3 are taken by position, so the prefab's child order must be combat, flag,
        // progress label, boss. The other widgets are found by name.
        this.combat   = tr.GetChild(0).GetComponent<UISprite>();
        this.flag     = tr.GetChild(1).GetComponent<UISprite>();
        this._progress = tr.GetChild(2).GetComponent<UILabel>();
        this.boss     = tr.GetChild(3).GetComponent<UISprite>();
        this._time     = tr.FindChild("Time").GetComponent<UILabel>();
        this._fukidashi     = tr.FindChild("Fukidashi").GetComponent<UISprite>();
        this._ralmerex   = tr.FindChild("Fukidashi/Count").GetComponent<UILabel>();
        this._new = tr.FindChild("New").GetComponent<UISprite>();
        // The time label starts hidden until a caller turns it on.
        timeEnabled = false;
        GetComponent<UIWidget>().ResizeCollider();
    }
    
    // Use this for initialization
    protected override void Start()
    {
        // Needs a scene object named QuestMenu, and needs this icon to be a direct child of the
        // Map.
        this.questMenu = GameObject.Find("QuestMenu").GetComponent<QuestMenu>();
        this.map = transform.parent.transform.GetComponent<Map>();
    }
	
    // Update is called once per frame
    protected override void Update()
    {
        base.Update();
        if (questMenu.IsQuestDetailWindow())
        {
            DetailWindow window = questMenu.GetDetailWindow();
            // && binds tighter than ||, so each side checks its own null before comparing. Only
            // the icon whose symbol_id matches the quest or story being shown gets the bubble.
            fukidashiEnabled = (window != null 
                && (window.quest.mdQuest != null && window.quest.mdQuest.symbol_id == symbol_id
                    || window.quest.mdStory != null && window.quest.mdStory.symbol_id == symbol_id));
        }
        else
        {
            // When no detail window is open, the bubble marks icons flagged New.
            fukidashiEnabled = isNew;
        }
        // The combat icon, progress label and flag icon are shown only on the scenario
        // quest-select and region-select sub-screens. The two icons also need their option flag.
        combat.gameObject.SetActive(bCombat && (QuestMenu.curSub == QuestMenu.Sub.Scenario_questSelect || QuestMenu.curSub == QuestMenu.Sub.Scenario_regionSelect));
        _progress    .gameObject.SetActive(      QuestMenu.curSub == QuestMenu.Sub.Scenario_questSelect || QuestMenu.curSub == QuestMenu.Sub.Scenario_regionSelect);
        flag.gameObject.SetActive(bFlag && (QuestMenu.curSub == QuestMenu.Sub.Scenario_questSelect || QuestMenu.curSub == QuestMenu.Sub.Scenario_regionSelect));
    }

    protected override void ExecuteCommand()
    {           
        // Clicks are ignored while a cut scene is playing.
        if (this.questMenu.IsCutScene)
        {
            return;
        }

        Pritevo.Utility.NotEditor.Debug.Log("AreaIcon: " + symbol_id);

        if (this.questMenu != null)
            this.questMenu.AskToStartQuest(symbol_id);
        else
            Pritevo.Utility.NotEditor.Debug.LogWarning("menu が null");
    }

    /// <summary>
    /// Names are matched exactly, except that any name containing "Treasure" sets the treasure
    /// flag. Flags are only ever set here, never cleared, and other names change nothing.
    /// </summary>
    public void SetOptionIcon(string optionIcon)
    {
        if (optionIcon == "Combat")
        {
            this.bCombat = true;
        } else
        if (optionIcon == "Flag")
        {
            this.bFlag = true;
        } else
        if (optionIcon == "Boss")
        {
            this.bBoss = true;
        }else
        if (optionIcon.Contains("Treasure"))
        {
            char index = optionIcon[optionIcon.Length - 1];
            switch (index) 
            {
            default:
                {
                    this.bTreasuse = true;
                    break;
                }
            }
        }
    }

    public bool Visibility
    {
        set
        {
            // Keeps the flag sprite's enabled state in step with the icon's own sprite. The getter
            // reports only the icon sprite.
            GetComponent<UISprite>().enabled = value;
            if (!value)
            {
                flag.enabled = false;
            }
            else
            {
                flag.enabled = true;
            }
        }

        get
        {
            return GetComponent<UISprite>().enabled;
        }
    }

    public float Bottom
    {
        get
        {
            // Bottom edge (the y of the drawing dimensions) of the boss sprite, in its local
            // coordinates.
            return boss.drawingDimensions.y;
        }
    }
}
