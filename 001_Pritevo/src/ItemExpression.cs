/*
 * Plays a short effect for an item, chosen by Display: a new-skill effect that dims the screen and
 * animates a label in and out, or a break-curse effect that spawns a prefab. Both end by
 * destroying this object.
 */
using UnityEngine;
using System.Collections;

public class ItemExpression : MonoBehaviour
{
    public enum Type
    {
        NewSkill,
        BreakCurse,
    }

    [SerializeField]
    private UILabel newSkill;

    [SerializeField]
    private BreakCurse breakCurse;

    [SerializeField]
    private DarkScreen darkScreen;

    private void Start ()
    {
    }

    public void Display(Type type)
    {
        switch (type)
        {
            case Type.NewSkill:
                {
                    // The dark screen goes under the same parent as this object, at the local
                    // origin, rather than as its child.
                    DarkScreen screen = Instantiate(darkScreen).GetComponent<DarkScreen>();
                    screen.transform.SetParent(transform.parent);
                    screen.transform.localPosition = Vector2.zero;
                    screen.SetContentWith(gameObject);
                    StartCoroutine (DisplayLabel (0.5f));
                    break;
                }

			case Type.BreakCurse :
				{
					// Spawned as a child, so the Destroy 2.5 seconds later removes it together
					// with this object.
					BreakCurse breakCurse = Instantiate (this.breakCurse).GetComponent<BreakCurse> ();
					breakCurse.transform.SetParent (transform);
					breakCurse.transform.localPosition = Vector2.zero;
					breakCurse.transform.localScale = Vector3.one;
                    Destroy(gameObject, 2.5f);
				}
                break;
            default:
                break;
        }
    }

    private IEnumerator DisplayLabel(float wait)
    {
        yield return new WaitForSeconds(wait);
        UILabel label = Instantiate(newSkill).GetComponent<UILabel>();
        label.transform.SetParent(transform);
        label.transform.localPosition = Vector2.zero;
        label.transform.localScale = new Vector3(5, 5, 1);
        // Alpha starts at zero, so the label fades in while it shrinks from five times its size to
        // normal over one second. It then fades back to zero over one second, and when that ends
        // the whole object is destroyed.
        label.color = new Color(label.color.r, label.color.g, label.color.b, 0);
        TweenScale.Begin(label.gameObject, 1f, Vector3.one);
        TweenAlpha.Begin(label.gameObject, 1f, 1f).AddOnFinished(() => {
            TweenAlpha.Begin(label.gameObject, 0f, 1f).delay = 2f;
            TweenAlpha.Begin(label.gameObject, 1f, 0f).AddOnFinished(() =>
            {
                Destroy(gameObject);
            });
        });
    }
}
