/*
 * Per-scene singleton: each Awake overwrites the instance, so the newest object wins, and
 * _onDestroy clears it only while the destroyed object is still the registered one.
 */
using UnityEngine;

namespace Pritevo.Utility
{
	/// <summary>
	/// シーン中に一つだけのコンポーネント。シーンが変われば新しいシーンのオブジェクトが Instance になる
	/// </summary>
	public class SingletonMonoBehaviour_OneScene<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
	{
		public override void Awake()
		{
			instance = this as T;
		}

		/// <summary>サブクラスの OnDestroy から呼ぶ。消えたオブジェクトを次のシーンに残さない</summary>
		protected void _onDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
