/*
 * Plain serializable container of saved values; the nested class is also marked serializable, so
 * its string and int are saved along with the outer fields.
 */
using UnityEngine;

using System;

using Pritevo;
using Pritevo.SceneParameter;

/// <summary>
/// intに出来ない場合もあるのでクラス内部にクラスを持つこともある。
/// このため、アクセス可能にするためにprivateにはしない
/// </summary>

[System.Serializable]
public class SaveData
{
    public int aaaaaaa;
    public float bbbbbb;
    public string cccccccc;
    public int[] ddddddd;
    public InnerClass eeeeeeee;

    [System.Serializable]
	public class InnerClass {
		public string ppppppp;
        public int ggggggg;
	}
}
