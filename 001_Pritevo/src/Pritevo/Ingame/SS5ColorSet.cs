/*
 * Fades every child sprite of a cut-in effect from opaque to transparent over opacityFadeTime
 * seconds once that time is set above zero, then destroys the effect's GameObject.
 */
using UnityEngine;

namespace Pritevo.Ingame
{
	/// <summary>
	/// カットインの演出（ＳＳ５）の不透明度。opacityFadeTime が入ると、その秒数で消えていき、消えきったら演出ごと削除する（画面の減光を戻す）
	/// </summary>
	public class SS5ColorSet : MonoBehaviour
	{
		public float opacityFadeTime = 0.0f;		// 0 の間は表示したまま

		private float opacity = 1.0f;

		void Update()
		{
			if( this.opacityFadeTime <= 0.0f )
			{
				return;
			}
			// ポーズ（timeScale = 0）中も戻す
			this.opacity -= Time.unscaledDeltaTime / this.opacityFadeTime;
			if( this.opacity < 0.0f )
			{
				this.opacity = 0.0f;
			}
			// Children are fetched again each frame, so sprites added during the fade take the
			// current opacity too.
			foreach( SpriteRenderer sr in this.GetComponentsInChildren<SpriteRenderer>() )
			{
				Color c = sr.color;
				sr.color = new Color( c.r, c.g, c.b, this.opacity );
			}
			if( this.opacity <= 0.0f )
			{
				this.opacityFadeTime = 0.0f;
				Destroy( this.gameObject );
			}
		}
	}
}
