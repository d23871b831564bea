/*
 * Lays table items out in one row under this node, centred on it. With the defaults 50 and 7, the
 * start is -(3.5 - 0.5) × 50 = -150, giving positions -150, -100 and so on up to 150. Items beyond
 * maxNumInLine keep going to the right.
 */
using UnityEngine;
using System.Collections.Generic;

public class TableNode : MonoBehaviour
{

    public void Init(List<TableItem> tableItems, float itemPosInterval = 50, int maxNumInLine = 7)
    {
        float startPosX = 0f;
        if(maxNumInLine == 4) {
            startPosX = - ((float)maxNumInLine / 2 - 0.5f) * itemPosInterval;
        }

        else {
            startPosX = -((float)maxNumInLine / 2 - 0.5f) * itemPosInterval;
        }

        for (int i = 0; i < tableItems.Count; i++)
        {
            TableItem item = tableItems[i];
            item.transform.SetParent(this.transform);
            Vector3 pos = Vector3.right * (startPosX + itemPosInterval * i);
            item.transform.localPosition = pos;
        }
    }
}
