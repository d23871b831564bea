/*
 * Positions and scales the stage background from text config entries and, during play, raises it
 * according to how crowded the units are. Update first loads the entry for bgName through
 * updateValue and setBgConfig. After that, each frame it writes bgScale, bgPosY and scale3 onto
 * the objects named StageBG and bg2, but only when they differ from their _bak copies or isUpdate
 * is set. In play, calcUnitCollisionLevel measures unit overlap and also pushes overlapping
 * walkers apart on posy_ratio; the peak of its last 120 results drives wideRatio, which shifts
 * bgPosY by wideWidBG per unit of ratio. Outside play, setBG and updateValue read and rewrite the
 * entries held by the selectBG popup list instead.
 */
using UnityEngine;
using System;

namespace Pritevo.Ingame
{
	public class StageBG : MonoBehaviour {

	
		public string bgName = "BG_001";
		/// <summary>
		/// Space-separated entries, each split on '|': the first token names the background and
		/// later tokens are bgScale=, bgPosY=, scale3= or wideRatioDisable. Entries are matched by
		/// substring of the name.
		/// </summary>
		public string bgConfigList;
		public float unitOfsY = -2.0f;
		public float unitWidY = 1.0f;
		public float wideWidBG = 0.97f;
		public float wideWidUnitPos = 1.5f;
		public float wideWidUnitOfs = 0;
	
        public float bgPosY_org;
        public float bgPosY;
        public float bgScale;
	    public float scale3;
	    /// <summary>
	    /// The _bak fields hold the values last written to the transforms, so a transform is only
	    /// touched when its value changes; setBgConfig sets them together with the live values and
	    /// raises isUpdate instead.
	    /// </summary>
	    private float bgPosY_bak;
	    private float bgScale_bak;
	    private float scale3_bak;
	    private bool isInit;
	    private bool isUpdate;

	    private GameObject stageBG;
	    private GameObject bgObj;
	    private const int kCollisionLevelBufferLen = 120;
		/// <summary>
		/// Ring of the last 120 collision levels, one per unpaused in-game frame; the target for
		/// wideRatio only drops once a high sample has been overwritten.
		/// </summary>
		private float[] collisionLevelBuffer = new float[kCollisionLevelBufferLen];
	
		public float wideRatio;
		public bool isWideRatioDisable;

	    public int dbKillUnit = 0;

	    private int collisonLevelBufferMem;

	    void Update()
	    {
		    if (!isInit)
		    {
			    // Loads the entry once, then records the resulting Y as the base so the wide
			    // offset added below never accumulates.
			    isInit=true;
			    updateValue(bgName);
                bgPosY_org = bgPosY;
		    }
            // Example: base -1.0, wideWidBG 0.97 and wideRatio 0.5 give bgPosY -0.515.
            bgPosY = bgPosY_org+wideWidBG*wideRatio;
            if (IngameScene.Instance == null)
            {
                // Outside play, any change is written back into the popup entry through
                // updateValue with no name, which keeps the current values rather than re-reading
                // them.
                if (bgPosY != bgPosY_bak || bgScale != bgScale_bak || scale3 != scale3_bak)
                {
                    isUpdate = true;
                    updateValue();
                }
            }

		    // Looked up by name each frame until found; while absent, its values are not applied.
		    if (stageBG == null)
		    {
			    stageBG = GameObject.Find("StageBG");
		    }
            if (stageBG != null)
            {
	        Transform stageBGTrans = stageBG.transform;
                if (isUpdate || bgScale != bgScale_bak)
                {
                    bgScale_bak = bgScale;
                    stageBGTrans.localScale = new Vector3(bgScale, bgScale, 1);
                }
                if (isUpdate || bgPosY != bgPosY_bak)
                {
                    bgPosY_bak = bgPosY;
                    stageBGTrans.localPosition = new Vector3(stageBG.transform.localPosition.x, bgPosY, stageBG.transform.localPosition.z);
                }
            }
            
            if (bgObj == null)
            {
                bgObj = GameObject.Find("bg2");
            }
            if(bgObj!=null && (isUpdate || scale3 !=scale3_bak))
            {
                scale3_bak = scale3;
                var t = bgObj.transform;
                
                t.localScale  = new Vector3(bgObj.transform.localScale.x, scale3, bgObj.transform.localScale.z);
		    }
	        // Backups are refreshed even when an object was missing, so a value changed before the
	        // object appears is not applied until it changes again or isUpdate is set.
	        bgPosY_bak = bgPosY;
	        bgScale_bak = bgScale;
            scale3_bak = scale3;
	        isUpdate = false;
	    
	    
		if (!UnitManager.Instance.IsPause())
		{
		    if (isWideRatioDisable)
		    {
			    wideRatio = 0;
		    }else if (IngameScene.Instance != null) {
			    float d;
			    float nowCollisionLevel = calcUnitCollisionLevel();
			    if (collisonLevelBufferMem >= collisionLevelBuffer.Length)
			    {
				    collisonLevelBufferMem = 0;
			    }
			    collisionLevelBuffer[collisonLevelBufferMem++] = nowCollisionLevel;
		        float maxCollisonLevel = 0;
			    foreach (var level in collisionLevelBuffer)
			    {
				    if (level > maxCollisonLevel)
				    {
					    maxCollisonLevel=level;
				    }
			    }

			    // wideRatio rises at most 0.010 and falls at most 0.002 per frame, both scaled by
			    // gameSpeed2; at speed 1, going from 0 to 1 takes 100 frames and back 500.
			    float widRatioAdjSpd = 0.010f*IngameScene.Instance.gameSpeed2;
			    float widRatioAdjSpd2 = 0.002f*IngameScene.Instance.gameSpeed2;
			    // A decrease is applied only when the scroll position changed since the last
			    // frame, so the background stays raised while the view is still; increases are
			    // never held back.
			    if (!((d = maxCollisonLevel-wideRatio)<0 && IngameScene.Instance.scrollPos == IngameScene.Instance.scrollPosBak))
			    {
				    if (d>widRatioAdjSpd)
				    {
					    d = widRatioAdjSpd;
				    }
				    if (d < (-widRatioAdjSpd2))
				    {
					    d = -widRatioAdjSpd2;
				    }
				    wideRatio+=d;
			    }
		    }else {
			    // Outside play wideRatio is only clamped to 0..1.
			    if (wideRatio>1)
			    {
				    wideRatio = 1;
			    }
			    if (wideRatio < 0)
			    {
				    wideRatio = 0;
			    }
		    }
		}


	        // Setting dbKillUnit to a character_id kills the first unit with that id and clears
	        // the field; an id with no unit stays set and is searched again each frame.
	        if (dbKillUnit != 0)
		    {
		       foreach (UnitOne u in UnitManager.Instance.EnumAllUnit())
		       {
		           if (u.character_id == dbKillUnit)
		           {
		               dbKillUnit = 0;
		               u.deathUnit();
		               break;
		           }
		       }
		    }

	    }



		/// <summary>
		/// Returns the largest overlap between any unit and a neighbour as (4 - distance) / 4, in
		/// 0..1, for example 0.75 for units 1.0 apart. As a side effect it nudges each walking
		/// unit's posy_ratio away from its chosen neighbour.
		/// </summary>
		float calcUnitCollisionLevel()
		{
			float collisionLevel = 0; // 0.0f ～ 1.0f
			if (UnitManager.Instance == null)
			{
				return collisionLevel;
			}
			foreach(UnitOne unit1 in UnitManager.Instance.EnumAllUnit())
			{
			    // A null entry ends the whole scan, not just this unit.
			    if (unit1 == null)
			    {
					break;
			    }
				var collisonUnits = new System.Collections.Generic.List<UnitOne>();
				// Pass 1 runs only for a unit that pass 0 moved, so a crowded unit can shift twice
				// per frame, the second time from its new ratio.
				for (int pass = 0; pass < 2; pass++)
				{
				    if (pass == 1)
				    {
				        if (collisonUnits.Contains(unit1) == false)
				        {
				            continue;
				        }
				    }
        			float selUnitLen2 = 999999;
				UnitOne selUnit = null;
				float collisonLen = 4.0f;
				float collisonPosyRatioMax = 1.0f;
				foreach(UnitOne unit2 in UnitManager.Instance.EnumBySide(unit1.isOwn, unit1))
				{
					if (unit2 == null || unit1.unitPosYControl == null || unit2.unitPosYControl == null)
                    {
					    continue;
                    }
					float x, unitLen2, posyRatioDiff;
					x = unit1.transform.localPosition.x-unit2.transform.localPosition.x;
					posyRatioDiff = (unit1.unitPosYControl.posy_ratio-unit2.unitPosYControl.posy_ratio);
                    unitLen2 = x;
					// A neighbour counts if it lies at greater x for an own unit, or at equal or
					// lower x for another unit, or if it sits at lane edge 0 or 1 with a different
					// posy_ratio.
					if ((unitLen2<0) == unit1.isOwn
						|| (unit1.unitPosYControl.posy_ratio != unit2.unitPosYControl.posy_ratio
							&& (unit2.unitPosYControl.posy_ratio == 0 || unit2.unitPosYControl.posy_ratio == 1)))
					{
						if (unitLen2 < 0) unitLen2 = -unitLen2;
						if (posyRatioDiff < 0) posyRatioDiff = -posyRatioDiff;
						if (unitLen2<collisonLen)
						{
							if (posyRatioDiff<=collisonPosyRatioMax)
							{
								float r;
								if ((r=((collisonLen-unitLen2)/collisonLen))>collisionLevel)
								{
									collisionLevel = r;
								}
								
								// Neighbours more than 1.5 away on the other side (lower x for own
								// units, higher x for others) still raise the level but are never
								// chosen to push against.
								bool t = unit1.isOwn ? x>1.5f : x < -1.5f;
								if (!t)
								{
									// Buckets the distance in steps of 3 offset by 0.1: 2.0 gives
									// 2.0 - 1.9 = 0.1, 3.5 gives 3.5 - 0.4 = 3.1, and below 0.1
									// the result goes negative and is clamped to 0.
									float unitLen2Adj = unitLen2-((unitLen2+3-0.1f)%3);
									if (unitLen2Adj<0)
									{
										unitLen2Adj = 0;
									}

									// The chosen neighbour has the smallest bucketed half-distance
									// plus lane gap, and one is chosen only while unit1 plays its
									// Walk animation.
									float adjusteLen = (unitLen2Adj)/2+(float)(posyRatioDiff);

			                        if (unit1.animeNow == "Walk") 
									{
										if (adjusteLen < selUnitLen2)
										{
											selUnitLen2 = adjusteLen;
											selUnit = unit2;
										}
									}
								}
							}
						}
					}
				}
				if (selUnit != null)
				{
                    if (pass == 0)
                    {
				        collisonUnits.Add(unit1);
                    }
					float x, posyRatioDiff, posyRatioDiffAdj;
					x = unit1.transform.localPosition.x-selUnit.transform.localPosition.x;
					posyRatioDiff = (unit1.unitPosYControl.posy_ratio-selUnit.unitPosYControl.posy_ratio);
				    // Moves unit1 0.005 away from the neighbour: down from one at 1, up from one
				    // at 0, otherwise further in the direction it already lies, and up on a tie.
				    // Example: both at 0.5 gives 0.505.
				    posyRatioDiffAdj = 0.005f;
                        if (selUnit.unitPosYControl.posy_ratio == 1)
                        {
                        		posyRatioDiff -= posyRatioDiffAdj;
                        }
                        else if (selUnit.unitPosYControl.posy_ratio == 0)
                        {
                        		posyRatioDiff += posyRatioDiffAdj;
                        }
                        else if (posyRatioDiff < 0)
                        {
                        		posyRatioDiff -= posyRatioDiffAdj;
                        }
                        else
                        {
                        		posyRatioDiff += posyRatioDiffAdj;
                        }
					// The gap is clamped to ±1 and the result to 0..1, so posy_ratio stays in its
					// lane range.
					if (posyRatioDiff < -collisonPosyRatioMax) posyRatioDiff = -collisonPosyRatioMax;
					if (posyRatioDiff > collisonPosyRatioMax) posyRatioDiff = collisonPosyRatioMax;
					unit1.unitPosYControl.posy_ratio = selUnit.unitPosYControl.posy_ratio+posyRatioDiff;
					if (unit1.unitPosYControl.posy_ratio < 0)  unit1.unitPosYControl.posy_ratio = 0;
					if (unit1.unitPosYControl.posy_ratio > 1)  unit1.unitPosYControl.posy_ratio = 1;

    
				}
			    } // pass
			}
			return collisionLevel;
		}
	
	
		
		/// <summary>
		/// In play, applies the first bgConfigList entry containing bgName and returns; only if
		/// none matches does a non-zero _posY set the base Y directly. Outside play the argument is
		/// ignored and the first BG_ token of the popup's current value is loaded.
		/// </summary>
		public void setBG(string bgName, float _posY = 0f) {
			if (IngameScene.Instance != null)
			{
			string bgConfig = null;
			var config = bgConfigList.Split(' ');
			foreach (var c in config) 
			{
			    if (c.IndexOf(bgName) != -1)
			    {
			        bgConfig = c;
			        var token = ((string)bgConfig).Replace("\n", string.Empty).Replace("\r", string.Empty).Split('|');
			        setBgConfig(token);
			        return;
			    }
			}
			if (_posY != 0f)
			{
				bgPosY = bgPosY_org = bgPosY_bak = _posY;
			}
			}
			else
			{
				var selectBG = GameObject.Find("selectBG");
				if (selectBG != null)
				{
					var bg = selectBG.GetComponent<UIPopupList>();
					if (bg != null)
					{
						var bgConfig = bg.value;
						var token = ((string)bgConfig).Replace("\n", string.Empty).Replace("\r", string.Empty).Split('|');
						foreach (var name in token)
						{
							if (name.StartsWith("BG_"))
							{
								updateValue(name);
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets isUpdate so the next Update reapplies the transforms; each value also overwrites
		/// its _bak copy, and bgPosY the base, so the wide offset is added on top. wideRatioDisable
		/// is set here and never cleared, and unknown tokens such as the name are ignored.
		/// </summary>
		public void setBgConfig(string[] token) {
		    isUpdate = true;
		    foreach (string t in token)
		    {
				if (t.StartsWith("bgScale="))
				{
					bgScale = bgScale_bak = float.Parse(t.Substring("bgScale=".Length));
				}
				if (t.StartsWith("bgPosY="))
				{
					bgPosY = bgPosY_org = bgPosY_bak = float.Parse(t.Substring("bgPosY=".Length));
				}
			    if (t.StartsWith("scale3="))
			    {
				    scale3 =scale3_bak= float.Parse(t.Substring("scale3=".Length));
			    }
				if (t == "wideRatioDisable")
				{
					isWideRatioDisable = true;
				}
			}
		}
	

		/// <summary>
		/// With a name, stores it, applies every entry containing it (the last one wins) and forces
		/// a reapply; with null, it changes no values. Each matching entry is then rebuilt as its
		/// name plus bgScale=, bgPosY= and scale3= from the current values. Only outside play does
		/// the rebuilt list reach the popup's items.
		/// </summary>
		public void updateValue(string _bgName = null) {
		    UIPopupList selectBG = null;
			System.Collections.Generic.List<string> configList = null;
		    var configListOut = new System.Collections.Generic.List<string>();
		    
		    if(_bgName != null)
		    {
		        bgName = _bgName;
		        isUpdate = true;
		    }
		    
			if (IngameScene.Instance != null)
				{
					configList = new System.Collections.Generic.List<string>(bgConfigList.Split(' '));
				}
				else
				{
					var selGo = GameObject.Find("selectBG");
					if (selGo != null)
					{
						selectBG = selGo.GetComponent<UIPopupList>();
						if (selectBG != null)
						{
							configList = selectBG.items;
						}
					}
				}
			// With no popup found the list is empty and nothing happens.
			foreach (var c in configList ?? new System.Collections.Generic.List<string>()) 
		    {
		        var c2 = c;
			    if (c.IndexOf(bgName) != -1)
			    {
			        string[] token = ((string)c).Replace("\n", string.Empty).Replace("\r", string.Empty).Split('|');
			        if(_bgName != null)
			        {
    			        setBgConfig(token);
			        }
			        c2 = token[0]+"|bgScale="+bgScale+"|bgPosY="+bgPosY+"|scale3="+scale3+"\r";
			    }
			    configListOut.Add(c2);
		    }
                if (selectBG != null)
                {
				    selectBG.items = configListOut;
				}
	    }
	}
}
