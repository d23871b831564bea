/*
 * Opens the command button's window with a fixed title string when the command runs.
 */
using Pritevo.MasterDataManager;
using UnityEngine;

public class TitleButton : CommandButton
{
    /// <summary>
    /// Commandを実行する
    /// </summary>
    protected override void ExecuteCommand()
    {
        // Makes a new instance of the window set up on the base CommandButton.
        var window = Instantiate(this.window);
        var title = "称号を表示しています。";
        window.Init(title);
    }
}
