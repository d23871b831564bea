/*
 * Spawns one star sprite at a random offset around itself every interval seconds. It destroys
 * itself when its lifetime runs out, leaving its children in place.
 */
using UnityEngine;

public class BreakCurse : MonoBehaviour {
    float m_timer;
    [SerializeField]
    UISprite star;
    float m_lifeTimer = 2.5f;
    [SerializeField]
    float interval = 0.2f;

    float offsetMax = 20f;

	// Use this for initialization
	void Start () {
	    if(GetComponent<UISprite>()){
            // The spread is a quarter of the scaled texture width; for example, width 128 at x
            // scale 1 gives ±32.
            offsetMax = GetComponent<UISprite>().mainTexture.width * GetComponent<RectTransform>().localScale.x*0.25f;
        }
	}

    public void Remove()
    {
        //子オブジェクトがいたら地面に引き抜く
        transform.DetachChildren();
        // Children were detached first, so they survive this Destroy.
        Destroy(gameObject);
    }

	// Update is called once per frame
	void Update () {
        if(m_timer > interval){
            m_timer = 0;

            int count = 1;
            do{
                UISprite obj = Instantiate(star);
                float offsetX = Random.Range(-offsetMax, offsetMax);
                float offsetY = Random.Range(-offsetMax, offsetMax);
                obj.transform.SetParent(transform.parent);
                obj.transform.localPosition = transform.localPosition + new Vector3(offsetX, offsetY, 0);
                obj.transform.localScale = Vector3.one;
                --count;
            }while(count>0);
        }else{
            m_timer += Time.deltaTime;
            // Lifetime counts down only on frames that do not spawn a star. PostponeLife resets it
            // to one second.
            m_lifeTimer -= Time.deltaTime;
            if(m_lifeTimer<0){
                Remove();
            }
        }
	}

    protected void PostponeLife()
    {
        m_lifeTimer = 1.0f;
    }
}
