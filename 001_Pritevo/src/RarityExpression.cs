/*
 * Animates a row of rarity icons held in a UIGrid. Awake hides every icon and sets staggered tween
 * delays, and SetRarity trims the grid down to the first rarity icons. Play plays a sound and
 * restarts each icon's scale and alpha tweens. When ReCycle is set, trimmed icons are kept so that
 * Dorecycle can put them back and redo Awake's setup.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Pritevo;
using Pritevo.Audio;
using Pritevo.Utility;

public class RarityExpression : MonoBehaviour {
    public bool ReCycle { get; set; }
	private UIGrid rarity_grid;

    private List<Transform> _removed_grid = new List<Transform>();

	private void Awake() {
		this.rarity_grid = GetComponent<UIGrid>();
		for (int i = 0; i < this.rarity_grid.GetChildList().Count; i++) {
			var child_trans = this.rarity_grid.GetChild(i);
			var image = child_trans.GetComponent<UITexture>();
			image.color = new Color(1f, 1f, 1f, 0f);
			var scale_tween = child_trans.GetComponent<TweenScale>();
			scale_tween.duration = 0.1f;
			// Each icon starts 0.1 s after the previous one, following a 1 s wait: the third icon
			// (i = 2) waits 1.2 s.
			scale_tween.delay = 1.0f + 0.1f*i;
			scale_tween.enabled = false;
			var alpha_tween = child_trans.GetComponent<TweenAlpha>();
			alpha_tween.delay= 1.0f + 0.1f*i;
			alpha_tween.enabled = false;
		}
		this.rarity_grid.Reposition();
	}

	public void SetRarity(int rarity) {
		Debug.Log("SetRarity: " + rarity);
        // Keeps the first rarity children: with five icons, SetRarity(3) removes the last two, and
        // a rarity of 0 or less removes all of them.
        foreach (var grid in this.rarity_grid.GetChildList().Skip(rarity)) {
            this.rarity_grid.RemoveChild(grid);
            if (ReCycle) {
                _removed_grid.Add(grid);
                // Detached, deactivated icons stay in _removed_grid so that Dorecycle can restore
                // them.
                grid.SetParent(null);
                grid.gameObject.SetActive(false);
            } else {
                NGUITools.Destroy(grid);
            }
        }
		this.rarity_grid.Reposition();
	}

	[ContextMenu("Play")]
	public void Play() {
		/*
		 * SE
		 */
		SingletonMonoBehaviour<AudioManager>.Instance.playSE( FileName.se["showRarity"], 1f, 0f );
		for (int i = 0; i < this.rarity_grid.GetChildList().Count; i++) {
			var child_trans = this.rarity_grid.GetChild(i);
			var image = child_trans.GetComponent<UITexture>();
			image.color = new Color(1f, 1f, 1f, 0f);
			var scale_tween = child_trans.GetComponent<TweenScale>();
			scale_tween.tweenFactor = 0f;//一度表示位置をリセット
			scale_tween.enabled = true;
			var alpha_tween = child_trans.GetComponent<TweenAlpha>();
			// Both tweens restart from factor 0, so repeated Play calls replay from the beginning.
			alpha_tween.tweenFactor = 0f;
			alpha_tween.enabled = true;
		}
	}

    public void Dorecycle() {
        foreach (var trans in _removed_grid) {
            trans.gameObject.SetActive(true);
            // Restored icons are appended after the kept ones, and the loop below then reassigns
            // delays by their new positions.
            this.rarity_grid.AddChild(trans);
        }
        for (int i = 0; i < this.rarity_grid.GetChildList().Count; i++) {
            var child_trans = this.rarity_grid.GetChild(i);
            var image = child_trans.GetComponent<UITexture>();
            image.color = new Color(1f, 1f, 1f, 0f);
            var scale_tween = child_trans.GetComponent<TweenScale>();
            scale_tween.duration = 0.1f;
            scale_tween.delay = 1.0f + 0.1f*i;
            scale_tween.enabled = false;
            var alpha_tween = child_trans.GetComponent<TweenAlpha>();
            alpha_tween.delay= 1.0f + 0.1f*i;
            alpha_tween.enabled = false;
        }
        this.rarity_grid.Reposition();
        _removed_grid.Clear();
    }
}
