/*
 * Shows the player's current and maximum stamina and the countdown to the next refill, read from
 * GameManager every frame. The two count labels are rewritten only when their values change. The
 * timer is hidden while stamina is at its cap, and the global display setting switches its object
 * off entirely.
 */
using UnityEngine;
using System;

public class StaminaIndicator : MonoBehaviour {
    private UILabel current, max, timer;    //今日行動力,最大行動力,回復時間.
    private int oldCur = -1, oldMax = -1, oldTimer = -1;    //更新チェック用変数.
    void Awake()
    {
        current = transform.GetChild (0).GetComponent<UILabel>();
        max = transform.GetChild (1).GetComponent<UILabel>();
        timer = transform.FindChild ("Timer").GetComponent<UILabel>();
    }//awake.
    
    void Update()
    {
        //毎フレーム更新のパターン.
        if (GameManager.m_player.data.hyourou != oldCur) {
            current.text = GameManager.m_player.data.hyourou.ToString();
            oldCur = GameManager.m_player.data.hyourou;
        }//if.

        if (GameManager.m_player.hyourou_max != oldMax) {
            max.text = GameManager.m_player.hyourou_max.ToString();
            oldMax = GameManager.m_player.hyourou_max;
        }//if.
        
        //回復時間も更新する.
        if((int)GameManager.m_player.hyourou_time != oldTimer) {
            // Seconds are rounded up by one and never go negative: 59.4 becomes 60, shown as 1:00.
            int newTime = Mathf.Max((int)GameManager.m_player.hyourou_time + 1, 0);
            TimeSpan oldTs = new TimeSpan(0, 0, newTime);
            // Adding the seconds to DateTime zero lets "m:ss" format them, and "m" shows only the
            // minutes within the hour.
            timer.text = string.Format("あと{0}", new DateTime(0).Add(oldTs).ToString("m:ss"));
            oldTimer = newTime;
        }//if.
        
        //表示条件は「行動力が上限ではない」から.
        timer.enabled = oldCur < oldMax;
        //総合設定・非表示条件.
        timer.gameObject.SetActive(GameManager.stamina_timer_disp);     
    }
}
