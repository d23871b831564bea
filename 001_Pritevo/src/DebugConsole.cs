/*
 * Marks the debug console's object to survive scene loads.
 */
using Pritevo.Utility;
using UnityEngine;

public class DebugConsole : SingletonMonoBehaviour<DebugConsole>
{
    public override void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
