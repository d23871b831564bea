/*
 * Battle marker that spawns its effect as a child drawn one depth below itself and can pulse its
 * scale. ActionAndDelete fades it out while it grows to three times its size over one second, then
 * destroys it.
 */
using UnityEngine;
using DG.Tweening;

public class BattleIcon : MonoBehaviour
{

    [SerializeField]
    GameObject effect = null;

    public void Start()
    {
        GameObject fx = Instantiate(effect, this.transform.position, this.transform.rotation) as GameObject;
        fx.transform.SetParent(this.transform);
        fx.GetComponent<UIWidget>().depth = this.GetComponent<UIWidget>().depth - 1;
    }

    public void ActionAndDelete()
    {
        float duration = 1f;
        TweenAlpha.Begin(this.gameObject, duration, 0.0f);
        this.transform.DOScale(3f, duration).OnComplete(() => Object.Destroy(this.gameObject));
    }

    public void PunchScale()
    {
        // Scale is reset to one at once, so repeated punches start from the same size.
        this.transform.DOScale(Vector3.one, 0f);
        this.transform.DOPunchScale(Vector3.one * 1.0f, 0.75f, 0, 0f);	
    }
}
