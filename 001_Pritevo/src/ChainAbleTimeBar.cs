/*
 * Drives a chain-timer bar whose width and label follow the UnitManager chain countdown, though
 * Awake schedules the host object for destruction as soon as it wakes.
 */
using Pritevo.Utility;
using UnityEngine;
using Pritevo.Ingame;
using System;

public class ChainAbleTimeBar : MonoBehaviour
{
    private void Awake()
    {
        UnityEngine.Object.Destroy(base.gameObject);
    }

    private void Update()
    {
        float chainEnableTime = SingletonMonoBehaviour_OneScene<UnitManager>.Instance.chainEnableTime;
        int chainCou = SingletonMonoBehaviour_OneScene<UnitManager>.Instance.chainCou;
        // Width scales at 568 pixels per 10 seconds: with chainEnableTime 7 and chainCou 2, the
        // width is 397 (truncated) and the label reads chain(3) : 7.0.
        base.GetComponent<UISprite>().width = (int) (568f * chainEnableTime / 10f);
        UILabel componentInChildren = base.GetComponentInChildren<UILabel>();
        if (chainEnableTime > 0f)
        {
			componentInChildren.text = "chain(" + (chainCou + 1) + ") : " + chainEnableTime.ToString("#0.0");
        }
        else
        {
            componentInChildren.text = string.Empty;
        }
    }
}
