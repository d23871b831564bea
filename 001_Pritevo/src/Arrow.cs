/*
 * Arrow sprite that picks its facing from its GameObject name in Start. Every two seconds it
 * nudges itself 10 units in that direction.
 */
using UnityEngine;
using Pritevo.Utility;
using DG.Tweening;

public class Arrow : MonoBehaviour
{

    //フィールドクラス
    private UISprite uiSprite;
    private float m_plpha;

    //独自クラス
    enum DIR //　向きに関するenum
    {
        RIGHT,
        BOTTOM,
        LEFT,
        TOP
    }
    private DIR myDir;

    //プライベート変数
    private bool m_awake;
    private const float AWAKE_DELAY = 0.25f;
    private float punchTimer = 0f;
    private Vector3 punchDir = new Vector3();
    

	// Use this for initialization
	void Start ()
    {
        m_awake = true;
        uiSprite = GetComponent<UISprite>();
        uiSprite.enabled = m_awake;
        // The name is checked for R, then L, then B, with case mattering. The first letter that
        // matches wins, and a name with none of them faces TOP.
        myDir = (gameObject.name.Contains("R")) ? DIR.RIGHT : (gameObject.name.Contains("L")) ? DIR.LEFT : (gameObject.name.Contains("B")) ? DIR.BOTTOM : DIR.TOP;
        
        //どの矢印か判別するのと、パンチスケールする向きを決定
        if (myDir == DIR.RIGHT)
        {
            punchDir = new Vector3(10f, 0f, 0f);
        }
        else if (myDir == DIR.LEFT)
        {
            punchDir = new Vector3(-10f, 0f, 0f);
        }
        else if (myDir == DIR.BOTTOM)
        {
            punchDir = new Vector3(0f, -10f, 0f);
        }
        else if (myDir == DIR.TOP)
        {
            punchDir = new Vector3(0f, 10f, 0f);
        }

        
    }

    // Update is called once per frame
    void Update()
    {
        if (punchTimer > 2f)
        {
            punchTimer = 0f;
            Punch();
        }
        else
        {
            punchTimer += Time.deltaTime;
        }
    }

    public void SetVisible(bool key)
    {
        uiSprite.enabled = key;
    }

    public bool GetVisible()
    {
        return uiSprite.enabled;
    }

    private void Punch()
    {
        // Each punch lasts 0.25 s, with two vibrations and no elasticity, and is looped twice.
        transform.DOPunchPosition(punchDir, AWAKE_DELAY, 2, 0, false).SetLoops(2);
    }
}
