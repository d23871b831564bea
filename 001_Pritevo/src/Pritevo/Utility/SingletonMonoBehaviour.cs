/*
 * Generic base keeping one static instance per T: Awake stores the first object to wake, and
 * Instance searches the loaded scenes whenever the field is null or its object was destroyed.
 */
using UnityEngine;

namespace Pritevo.Utility
{
	/// <summary>
	/// アプリ中に一つだけのコンポーネント。Instance は最初に見つかった生きているオブジェクト
	/// （サブクラスの Awake で base.Awake() を呼ぶ前でも引ける）
	/// </summary>
	public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
	{
		protected static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
				}
				return instance;
			}
		}

		public virtual void Awake()
		{
			if (instance == null)
			{
				instance = this as T;
			}
		}
	}
}
