/*
 * Draws a card or icon from eight NGUI sprites, driven by the name assigned to cardName. The
 * setter re-enables every child sprite and splits the name on underscores. For the harunacard,
 * senricard and senriIcon prefixes it parses the remaining parts as integers for SetImage; any
 * other name is shown as one sprite by SetImageWithOneSprite. Each path disables the sprites it
 * does not use and builds sprite names by joining a prefix with a number from the parsed parts or
 * master data. The alpha property pushes one value to all eight sprites.
 */
using Pritevo.MasterDataManager;
using Pritevo.Utility;
using System.Collections.Generic;
using UnityEngine;

public class CardImage : MonoBehaviour {
	[SerializeField] private UISprite m_bg;
	[SerializeField] private UISprite m_rare;
	[SerializeField] private UISprite m_elem;
    [SerializeField] private UISprite m_item;
    [SerializeField] private UISprite m_chara;
    [SerializeField] private UISprite m_moji;
    
	public string debug;
	float t;
    [SerializeField] private UISprite m_miniIcon;
    [SerializeField] private UISprite m_miniBg;

    public void Update () {
		
		t += Time.deltaTime;
		if ( t >= 2 ) {
			t = 0;
			if ( debug != string.Empty ) {
			}
		}
	}

	private float m_alpha = 1.0f;
	public float alpha{
		get{ 
			return m_alpha;
		}
		set{ 
			m_alpha = value;
			m_chara.alpha = value;
			m_bg.alpha = value;
			m_elem.alpha = value;
			m_moji.alpha = value;
			m_rare.alpha = value;
            m_item.alpha = value;
            m_miniIcon.alpha = value;
            m_miniBg.alpha = value;
        }
	}
	string m_value;
	public string cardName{
		set{
			m_value = value;
            // Turns every child sprite back on, so sprites hidden by an earlier name reappear
            // before the new path hides the ones it does not need.
            for ( int i = 0; i < transform.childCount; i++ ) {
                UISprite m = transform.GetChild ( i ).GetComponent < UISprite > ( );
                if ( m != null ) m.enabled = true;
            }

            var cardNameParam = m_value.Split('_');
			var typeStr = cardNameParam[0];

			List<int> param = new List<int>();
		
			// Any other prefix treats the whole name, underscores included, as a sprite name in
			// the background atlas.
			if (typeStr != "harunacard" && typeStr != "senricard" && typeStr != "senriIcon") {
				SetImageWithOneSprite(m_value);
				return;
			}
            if (typeStr == "senricard") {
                // A senricard name needs at least four parts; for example,
                // senricard_wep2_grade3_ele1 loses its text prefixes and becomes 2, 3 and 1.
                cardNameParam[1] = cardNameParam[1].Replace("wep", string.Empty);
                cardNameParam[2] = cardNameParam[2].Replace("grade", string.Empty);
                cardNameParam[3] = cardNameParam[3].Replace("ele", string.Empty);
            }

            for (var n = 1; n < cardNameParam.Length; n++) {
                // int.Parse throws on any part that is not a plain integer, so a name with extra
                // text after an underscore fails here.
                param.Add(int.Parse(cardNameParam[n]));
            }

            SetImage(param,typeStr);
		}
		get{ return m_value;}
	}
    public Item item;

	private void SetImage(List<int> param,string typeStr){
        //デフォルト値
        var bgImage = "card128x160_bg";
        var rareImage = "icon_fame";
        var frameImage = "card128x160_frame";
		var rare = "0";
		var field = "card128x160_zokusei";
		var element = "0";

        var senriImage = "0";
        var senriImagePost = string.Empty;
        var senriRareImage = "0";
        var senriRareImagePost = string.Empty;
        var senriMojiImage = "1";
        var senriMojiImagePost = string.Empty;
        var senriElementImage = "1";
        var senrielementImagePost = string.Empty;
        var senriIconImage = "1";

		if (typeStr == "harunacard") {
            m_miniIcon.enabled = false;
            m_miniBg.enabled = false;
            // param[0] is the ralmerex character id and param[1] the effect id, and only category
            // 3 items match. If no item matches, the error is logged and the sprites keep their
            // earlier names.
            var mdItem = MasterData.item.data.Find(md => md.item_category == 3 && md.ralmerex_character_id == param[0] && md.ralmerex_kouka_id == param[1]);
            if(mdItem == null) {
                NotEditor.Debug.LogErrorFormat("アイテムが見つかりません: {0}, {1}, {2}, {3}",typeStr, MasterData.item.count, param[0],param[1]);
                return;
            }
			
			rare = mdItem.rarity.ToString();
            var effectMaster = new Dictionary<int,string>() {
                {1,"y"},
                {2,"y"},
                {3,"n"},
                {4,"r"},
                {5,"r"},
                {6,"g"},
                {7,"g"},
                {8,"g"},
            };
			senriImagePost = "ralmerex_";
            // Maps effect ids 1 to 8 to a letter suffix; an id outside that range throws
            // KeyNotFoundException.
            senriRareImage = effectMaster[mdItem.ralmerex_kouka_id].ToString();
            senriRareImagePost = "ralmerex_";
            // Pads the character id to three digits, so id 7 gives the chara sprite ralmerex_007;
            // the moji sprite becomes ralmerex_moji followed by the effect id.
            senriMojiImage =	string.Format("{0:D3}", mdItem.ralmerex_character_id);
            senriMojiImagePost = "ralmerex_moji";
            
			senriElementImage =	mdItem.ralmerex_kouka_id.ToString();
            element = mdItem.zokusei.ToString();

		} else if(typeStr == "senricard"){
            m_chara.enabled = false;
            m_item.enabled = false;
            m_miniBg.enabled = false;

            senriImage = param[0].ToString();
            senrielementImagePost = "weapon_icon_l_";
            senriIconImage = senriImage;
            senriMojiImagePost = "card128x160_senMoji";
            senriElementImage = senriImage;
            //---uiAtlasが変な順番で並んでる部分があるので並びを変更-----
            //名称 | 第1引数 | 出力金枠
            //武器 | 0		  | 1枠
            //刀	| 1		  | 3枠
            //弓	| 2		  | 4枠
            //槍	| 3		  | 5枠
            var senriMap = new Dictionary<int, int>() {
                {0, 1},
                {1, 3},
                {2, 4},
                {3, 5},

            };
            // Trace for 2, 3, 1: grade 3 maps to 5, so bg is card128x160_bg5, frame
            // card128x160_frame5, mini icon weapon_icon_l_2, moji card128x160_senMoji2 and element
            // card128x160_zokusei1. Grades outside the map pass through unchanged.
            rare = senriMap.ContainsKey(param[1])? senriMap[param[1]].ToString() : param[1].ToString();
            //-----------------------------------


            element = param[2].ToString();
		}else if(typeStr == "senriIcon") {
            m_chara.enabled = false;
            m_bg.enabled = false;
            m_elem.enabled = false;
            m_moji.enabled = false;
            m_rare.enabled = false;
            m_item.enabled = false;

            senriImage = param[0].ToString();
            senrielementImagePost = "icon_sen";
            senriIconImage = senriImage;
            
            //---uiAtlasが変な順番で並んでる部分があるので並びを変更-----
            var senriMap = new Dictionary<int, int>() {
                {1, 1},
                {2, 2},
                {3, 3},
                {4, 4},

            };
            // rare becomes param[1] as text, and the mini icon becomes icon_sen followed by
            // param[0].
            rare = senriMap.ContainsKey(param[1]) ? senriMap[param[1]].ToString() : param[1].ToString();
            //-----------------------------------
        }
        
		// Every path sets all the sprite names below, including those of disabled sprites, and
		// uses the defaults wherever the branch set nothing.
		m_bg.spriteName = bgImage + rare;

        // ラベル無し用ボタンならこちらも変更
        UIButton btn = m_bg.GetComponent<UIButton>();
        // Setting the button's normal and hover sprites to the background keeps the new image
        // shown in both states.
        if (btn != null)
        {
            btn.normalSprite = m_bg.spriteName;
            btn.hoverSprite = m_bg.spriteName;
        }

        m_miniBg.spriteName = rareImage + rare;
		m_rare.spriteName = frameImage+ rare;

		m_item.spriteName = senriImagePost + senriRareImage;
        m_miniIcon.spriteName = senrielementImagePost + senriIconImage;
		m_chara.spriteName = senriRareImagePost + senriMojiImage;

		m_moji.spriteName = senriMojiImagePost + senriElementImage;
        m_elem.spriteName = field + element;
	}


	private void SetImageWithOneSprite(string spriteName) {
        m_chara.enabled = false;
        m_miniBg.enabled = false;
        m_elem.enabled = false;
        m_moji.enabled = false;
        m_rare.enabled = false;
        m_item.enabled = false;
        m_miniIcon.enabled = false;

        bool isSpriteFound = false;
        // Checks the background atlas for an exact name match before assigning. A missing name
        // logs a warning and leaves m_bg on its previous sprite, while the other sprites stay
        // disabled.
        foreach(var sprite in m_bg.atlas.spriteList) {
            if(sprite.name == spriteName) {
                isSpriteFound = true;
                break;
            }
        }
        if (!isSpriteFound) {
            NotEditor.Debug.LogWarning(spriteName + " が見つかりません。");
            return;
        }
        
		m_bg.spriteName = spriteName;

        UIButton btn = m_bg.GetComponent<UIButton>();
        if(btn != null) {
            btn.normalSprite = m_bg.spriteName;
            btn.hoverSprite = m_bg.spriteName;
        }
    }
}
