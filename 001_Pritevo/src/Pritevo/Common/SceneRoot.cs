using UnityEngine;

namespace Pritevo.Common
{
	/// <summary>
	/// 各シーンのルートオブジェクト（シーン名と同じ名前の GameObject）に付くクラスの基底。
	/// SceneManager は isReady になるまでローディングマスクを出したままにし、
	/// マスクを消す前に willAppear、消し終わったら didAppear を呼ぶ
	/// </summary>
	public class SceneRoot : MonoBehaviour
	{
		/// <summary>シーンの準備ができた（ローディングマスクを消してよい）</summary>
		public bool isReady = false;

		/// <summary>ローディングマスクを消す直前</summary>
		public virtual void willAppear()
		{
		}

		/// <summary>ローディングマスクを消し終わった</summary>
		public virtual void didAppear()
		{
		}
	}
}
