/*
 * Debug button that adds one to a general's affinity and spawns the heart effect for the resulting
 * intimacy level. Its label shows the current value every frame, so SetGeneral must be called
 * before the first Update.
 */
using UnityEngine;

using Pritevo;

public class Debug_addFriendly : MonoBehaviour
{
    General m_general;
    UILabel label;

    [SerializeField] GameObject[] effect_heart;

	public void Awake () {

        label = transform.GetChild(0).GetComponent<UILabel>();		
	}
	
	// Update is called once per frame
	void Update () {
        label.text = "親密度+1\n\n現在の値：" + m_general.unit_data.friendly.ToString();		
	}

    public void SetGeneral(General general)
    {
        m_general = general;
    }


    public void Press()
    {
        m_general.unit_data.friendly++;

        // Intimacy level 1 uses effect_heart[0]; levels outside the array spawn nothing.
        int friendlyLv = m_general.intimacyLv - 1;

        if (friendlyLv >= 0 && friendlyLv < effect_heart.Length)
        {
            GameObject o = Instantiate(effect_heart[friendlyLv]) as GameObject;
            GameManager.AdjustForUI(o.transform, transform);
        }
    }
}
