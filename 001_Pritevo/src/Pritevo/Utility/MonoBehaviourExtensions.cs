/*
 * Extension helper that instantiates a prefab under a parent, resets its local position, rotation
 * and scale, and copies the parent's layer to the new root object only, while its children keep
 * their own.
 */
using UnityEngine;

namespace Pritevo.Utility
{
	public static class MonoBehaviourExtensions
	{
		/// <summary>Prefab を parent の子として作る（ローカルの位置・回転・拡大は初期値、レイヤーは親に合わせる）</summary>
		public static GameObject InstantiatePrefab(this MonoBehaviour self, GameObject prefab, Transform parent)
		{
			GameObject obj = Object.Instantiate(prefab);
			obj.transform.SetParent(parent, false);
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one;
			obj.layer = parent.gameObject.layer;
			return obj;
		}
	}
}
