/*
 * Turns a horizontal drag on an NGUI widget into a single left or right callback. OnPress resets
 * the running totals. OnDrag adds each event's x movement, and once the total passes limit it runs
 * onRight for a positive sum or onLeft for a negative one, exposing the sender through current
 * while the handlers run.
 */
namespace Pritevo.Outgame
{
using System.Collections.Generic;
using UnityEngine;

public class QuickScroll : MonoBehaviour
{
    private float max_x;

    private float delta_x;

    public List<EventDelegate> onLeft = new List<EventDelegate>();

    public List<EventDelegate> onRight = new List<EventDelegate>();

    public float limit = 25f;

    /// <summary>
    /// Static, so one flag is shared by every instance; only a press sets it and a fired swipe
    /// clears it, so another swipe needs a new press.
    /// </summary>
    public static bool onDrag;

    public static QuickScroll current = null;

    private void OnPress(bool isDown)
    {
        if (isDown)
        {
            max_x = 0f;
            delta_x = 0f;
            onDrag = true;
        }
    }

    private void OnDrag(Vector2 delta)
    {
        if (onDrag)
        {
            delta_x += delta.x;
            max_x = Mathf.Max(Mathf.Abs(delta.x), max_x);
            // With limit 25, drags of +10, +10 and +8 sum to 28, so onRight fires on the third
            // event.
            if (Mathf.Abs(delta_x) > limit)
            {
                onDrag = false;
                if (Mathf.Sign(delta_x) > 0f)
                {
                    Debug.LogFormat("OnRight: {0} -> {1}({2}), {3}",
                        gameObject, delta, max_x, delta_x);
                    if (NGUITools.GetActive(this) && EventDelegate.IsValid(onRight))
                    {
                        current = this;
                        EventDelegate.Execute(onRight);
                        current = null;
                    }
                }
                else
                {
                    Debug.LogFormat("OnLeft: {0} -> {1}({2}), {3}",
                        gameObject, delta, max_x, delta_x);
                    if (NGUITools.GetActive(this) && EventDelegate.IsValid(onLeft))
                    {
                        current = this;
                        EventDelegate.Execute(onLeft);
                        current = null;
                    }
                }
            }
        }
    }
}
}
