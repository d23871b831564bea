/*
 * Navigation button that passes next, previous and current-area requests to the scene's QuestMenu.
 */
using UnityEngine;

public class AreaSelectButton : CommandButton
{
    /* ----------------------------------------
     * フィールド
     * ----------------------------------------
     */
    protected QuestMenu menu;

    /* ----------------------------------------
     * メソッド
     * ----------------------------------------
     */
    protected override void Update()
    {
        // The lookup is lazy and repeats every frame until QuestMenu is found. The Goto methods
        // need it to have been found already.
        if (menu == null)
        {
            this.menu = GameObject.Find("QuestMenu").GetComponent<QuestMenu>();
        }
    }

    public virtual void GotoNext()
    {
        this.menu.SwitchSelectionByTab(true);
    }
    
    public virtual void GotoPrevious()
    {            
        this.menu.SwitchSelectionByTab(false);
    }

    public virtual void GotoCurrent()
    {
        menu.SelectCurrentArea(Quest.Type.Scenario, false, false);
    }
}
