/*
 * Fills the header of a general's status panel: name, favorite mark, lock sprite and a row of
 * rarity stars. Awake caches the child widgets by index. Each Init destroys the stars from the
 * previous call and makes new ones, so calling it repeatedly does not pile them up.
 */
using System.Collections.Generic;
using UnityEngine;

public class GeneralStatusNodeTop : MonoBehaviour
{
    private UILabel generalName;
    private UISprite favorite;
    private UISprite lockIamge;
    private Transform starBase;

    [SerializeField]
    private UISprite star;

    private readonly List<UISprite> stars = new List<UISprite>();

    // Use this for initialization
    private void Awake()
    {
        generalName = transform.GetChild(1).GetComponent<UILabel>();
        favorite = transform.GetChild(2).GetComponent<UISprite>();
        lockIamge = transform.GetChild(3).GetComponent<UISprite>();
        starBase = transform.GetChild(4);
    }

    public void Init(string generalName, bool isFavorite, int rarity)
    {
        this.generalName.text = generalName;
        favorite.enabled = isFavorite;

        if (isFavorite)
        {
            // The lock sprite follows the favorite flag, so favorites show as locked.
            lockIamge.spriteName = "lock";
        }
        else
        {
            lockIamge.spriteName = "unlock";
        }

        float offsetX = 2f;
        // Null checks skip stars that were already destroyed elsewhere.
        foreach (UISprite oldStar in stars)
        {
            if (oldStar != null)
            {
                Destroy(oldStar.gameObject);
            }
        }
        stars.Clear();
        // Makes one star for each rarity point, spaced offsetX apart: rarity 3 puts stars at x =
        // 0, 2, 4. A rarity of zero or less shows no stars.
        for (int i = 0; i < rarity; i++)
        {
            UISprite star = Instantiate(this.star);
            stars.Add(star);
            star.transform.SetParent(starBase);
            star.transform.localScale = Vector3.one;
            star.transform.localPosition = new Vector2(offsetX * i, 0f);
        }
    }
}
