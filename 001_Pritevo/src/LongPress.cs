/*
 * Adds a list of long-press delegates to a button. They run only when the button is enabled and no
 * other button is current, and handlers can read the button through UIButton.current.
 */
using UnityEngine;
using System.Collections.Generic;

public class LongPress : UIButton {
    [SerializeField]
    public List<EventDelegate> onLongPress = new List<EventDelegate>();

    void OnLongPress () {
        if (UIButton.current == null && isEnabled) {
            UIButton.current = this;
            EventDelegate.Execute (onLongPress);
            UIButton.current = null;
        }
    }
}
