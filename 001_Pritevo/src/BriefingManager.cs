/*
 * Holds a briefing-screen mode, which Awake sets to ChooseHelper while also clearing the button
 * list. Update compares the mode against each value and then logs its name on every frame.
 */
using UnityEngine;

public class BriefingManager : MonoBehaviour {
    [SerializeField] private GameObject       windowPrefab;
    private                 ConfirmWindow     window;
    [SerializeField] private GameObject       darkScreenPrefab;
    private                 DarkScreen        darkScreen;
    private                 SpriteRenderer    darkScreenObject;
    [SerializeField] private GameObject       tableViewPrefab;
    private                 TableView         tableView;
    private                 ViewContainer     viewContainer;
    private                 GameObject        commandButton;
    private                 UISprite          buttonImage;
    [SerializeField] private GameObject       friendNodePrefab;
    private                 FriendNode        friendNode;

    private Mode curMode = Mode.Default;
    /// <summary>
    /// Mode starts at Default in its field initializer, but Awake overwrites it before the first
    /// Update.
    /// </summary>
    private enum                               Mode {
        ChooseHelper,
        ChooseDeck,
        EditDeck,
        Default,
    }

    private System.Collections.Generic.List<TabNode> button = new System.Collections.Generic.List<TabNode>();

    public void Awake ( ) {
        curMode = Mode.ChooseHelper;

        button.Clear ( );
    }

    public void Update ( ) {
        if ( curMode == Mode.ChooseHelper ) {
        }
        else if ( curMode == Mode.ChooseDeck ) {
        }
        else if ( curMode == Mode.EditDeck ) {
        }
        else if ( curMode == Mode.Default ) {
        }

        // Logs through NotEditor.Debug on every frame, so the mode name is printed once per
        // rendered frame.
        Pritevo.Utility.NotEditor.Debug.Log(curMode.ToString());
    }
}
