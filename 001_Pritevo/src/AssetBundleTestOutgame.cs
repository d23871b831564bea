/*
 * Test hooks. test logs a marker. kisekaeTest starts a coroutine that loads a named GameObject
 * asset from the ingame bundle without blocking. If no load operation comes back it logs an error
 * and stops; otherwise it waits for the load and then one more frame.
 */
using UnityEngine;
using System.Collections;

using Pritevo.Utility;

public class AssetBundleTestOutgame : MonoBehaviour
{
    public void mantSelect()
    {
    }
    
    public void test()
    {
        NotEditor.Debug.Log("AssetBundleTestOutgame");
    }

    public void kisekaeTest(string textureName, string posName)
    {
        StartCoroutine(_kisekaeTest(textureName, posName));
    }

    private IEnumerator _kisekaeTest(string textureName, string posName)
    {
        AssetBundleLoadAssetOperation loadObj = AssetBundleManager.LoadAssetAsync("ingame", textureName, typeof(GameObject), false);
        if (loadObj == null)
        {
            NotEditor.Debug.LogError("AssetBundleLoadAssetOperation is null");
            yield break;
        }

        yield return StartCoroutine(loadObj);
        yield return null;
    }
}
