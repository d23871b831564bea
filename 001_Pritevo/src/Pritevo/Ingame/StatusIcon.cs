/*
 * Builds and drives each unit's on-screen status display: a status icon sprite and, on the field,
 * an HP bar with name, total power and a special-attack gauge. StatusIcon is a per-scene singleton
 * whose coroutine loads the StatusIcon and hpBar prefabs and builds a root, scale and ofs object
 * chain under the unit or its button. It then hands the pieces to a StatusSprite, which refreshes
 * bar widths, gauge and icon from the unit every frame. StatusIconColor tints sprites under it,
 * and ThisIsAttackOrHitEffect lets effects be removed in bulk through shared static counters.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pritevo.Utility;

public class ThisIsAttackOrHitEffect : MonoBehaviour
{
    /// <summary>
    /// Each instance takes the next objId from nowObjId; raising delObjId to nowObjId makes every
    /// effect created so far destroy itself on its next Update, while later ones survive.
    /// </summary>
    public static int nowObjId = 1;
    public static int delObjId = 1;
    private ThisIsAttackOrHitEffect() 
    {
        this.objId = nowObjId++;
    }
    void Update()
    {
        if (this.objId < delObjId) Destroy(this.gameObject);
    }
    public int unitId;
    public int objId;
}


namespace Pritevo.Ingame
{
	public class StatusIcon : SingletonMonoBehaviour_OneScene<StatusIcon>
	{
        public GameObject hpBarObj;

        private bool isDispPowerAttackGage;

        public DG.Tweening.Ease ease = DG.Tweening.Ease.OutBack;

        void OnDestroy()
        {
            _onDestroy();
        }

		public override void Awake()
		{
			base.Awake();
		}

		public void makeStatusIcon(UnitOne u, bool isButtonIcon=false)
		{
			// Skipped in the outgame; the build runs as a coroutine because the prefabs are
			// fetched through coroutines.
			if (UnitManager.Instance.isOutgame) return;
			StartCoroutine(_makeStatusIcon(u,isButtonIcon));
		}

		IEnumerator _makeStatusIcon(UnitOne u, bool isButtonIcon=false)
		{
			GameObject addToThis = u.statusIconObj;
			var chaseTgtObj = u.handleObj;
			var depth = u.statusIconDepth-10;
			u.statusIcon = this;
			
			float xo=0,yo=80;
	
            float xo7 = 0;
			
			if (isButtonIcon)
			{
				// Button icons hang on the object named UnitButton_ plus the id in three digits
				// (id 7 gives UnitButton_007); with no such button nothing is built.
				addToThis = GameObject.Find("UnitButton_" + u.character.id.ToString("000"));
	            if (addToThis == null)
	            {
			        yield break;
	            }
				chaseTgtObj = null;
				xo = 405;
				yo = -337;
				depth = 10;
			}
			
			// xo7 only feeds the chase offset, so it affects field icons that follow their unit.
			if (u.character.chara_type == CharacterConst.Chara_Type.Gun) xo7 = 52;

			if (u.character_id == 179)
			{
				yo += 65;
			}
			
			
			    // The loaded prefab is read from Current after the inner coroutine has finished.
			    var coroutine = PrefabManager.Instance.searchByName("StatusIcon", false, "ingame");
			yield return StartCoroutine(coroutine);
			var statusIconPrefab = (GameObject)coroutine.Current;

			    var coroutin2 = PrefabManager.Instance.searchByName("hpBar", false, "ingame");
			yield return StartCoroutine(coroutin2);
			var hpBarPrefab = (GameObject)coroutin2.Current;

                // Applied in both cases: a field icon ends at y 219 (284 for character 179) and a
                // button icon at -198.
                yo += 139;

			var rootObj = new GameObject();
			rootObj.name = "StatusIcon_"+u.character.id;
			rootObj.transform.parent = addToThis.transform;
			rootObj.transform.localScale = new Vector3(1,1,1);
			rootObj.transform.localPosition = new Vector3(xo, yo, 0);

			var scaleObj = new GameObject();
			scaleObj.name = "scale";
			scaleObj.transform.parent = rootObj.transform;
			scaleObj.transform.localScale = new Vector3(1,1,1);
			scaleObj.transform.localPosition = new Vector3(0, 0, 0);


			var offsetObj = new GameObject();
			offsetObj.name = "ofs";
			offsetObj.transform.parent = scaleObj.transform;
			offsetObj.transform.localScale = new Vector3(1,1,1);
			offsetObj.transform.localPosition = new Vector3(0, 0, 0);

				        // Field icons follow the unit's handleObj; calling Update at once
				        // positions the icon now rather than on the next frame.
				        if (chaseTgtObj != null)
				        {
				            var c = scaleObj.AddComponent<ChaseToObject>();
				            c.own = rootObj;
				            c.tgt = chaseTgtObj;
                            c.xo = xo7;
				            c.yo = yo;
				            c.Update();
				        }

			UISprite[] uiSpriteArray = new UISprite[1];
			StatusIconColor statusIconColor = null;
			
			var statusObjRoot = new GameObject();
			statusObjRoot.name = "statusObjRoot";
			statusObjRoot.transform.parent = offsetObj.transform;
			
            float xo2, yo2;
            
                    xo2 = (u.isOwn ? -1 : 1) *58;
					yo2 = (!isButtonIcon ? 33 : 0);
			
			statusObjRoot.transform.localPosition = new Vector3(xo2, yo2, 0);
			statusObjRoot.transform.localScale = new Vector3(1,1,1);
			
			// One status sprite is made; its slot in uiSpriteArray is the one StatusSprite later
			// renames.
			for (int i = 0; i < 1; i++)
			{
			    var statusObj = (GameObject)Instantiate(statusIconPrefab);
			    var xo3 = u.isOwn ? -43 : 43;
			    var yo3 = (!isButtonIcon ? -92 : 0);
			    
			    if (isButtonIcon)
			    {
			        xo3 += -15;
			        yo3 += -99;
			    }
			    statusObj.transform.parent = statusObjRoot.transform;
                statusObj.transform.localPosition = new Vector3(xo3, yo3, 0);
                statusObj.transform.localScale = new Vector3(1,1,1);

			    var uiSprite = statusObj.GetComponent<UISprite>();
			    uiSprite.depth = depth;
			    uiSpriteArray[i] = uiSprite;
            }
            
            // Kept hidden until StatusSprite sees a non-empty status list.
            statusObjRoot.SetActive(false);
            
            var statusSprite = rootObj.AddComponent<StatusSprite>();
			statusSprite.init(uiSpriteArray, u, statusObjRoot, statusIconColor);
            
            // Outgame is rechecked after the yields above; the hpBarObj field keeps only the most
            // recently built bar, while each unit keeps its own in u.hpBarObj.
            if (!isButtonIcon && !UnitManager.Instance.isOutgame)
            {
                hpBarObj = (GameObject)Instantiate(hpBarPrefab);
                hpBarObj.transform.parent = offsetObj.transform;
                hpBarObj.transform.localPosition = new Vector3(0, 0, 0);
                hpBarObj.transform.localScale = new Vector3(1,1,1);
                u.hpBarObj = hpBarObj;

                int h;
                // Total power is both attack values, both defence values and max HP, summed and
                // truncated to an int.
                h = (int)(u.atk+u.buki.atk+u.def+u.bougu.def+u.hpMax);
                u.isDispSougouryoku = true;
                var  uiLabelArray2 = hpBarObj.GetComponentsInChildren<UILabel>();
                foreach (var uiLabel in uiLabelArray2)
                {
                    // Labels are matched by name in this order, so Name and powerAttack labels are
                    // filled even in viewer mode, where only the power number is blanked.
                    if (uiLabel.gameObject.name.IndexOf("Name")!=-1)
                    {
                        uiLabel.text = u.character.name+"Lv"+u.level;
                    }
                    else if (uiLabel.gameObject.name.IndexOf("powerAttack") != -1)
                    {
                        uiLabel.text = "0";
	                    statusSprite.powerAttackUILabel.Add(uiLabel);
                    }
                    else if (UnitManager.Instance.isViewerMode)
                    {
                        uiLabel.text = string.Empty;
                    }
                    else
                    {
                        uiLabel.text = h.ToString();
                    }
                    uiLabel.depth = depth;
                }

                var uiSprite = hpBarObj.GetComponentsInChildren<UISprite>();
                foreach (var s in uiSprite)
                {
                    s.depth = depth;
                    if (s.name == ("zokuseiBall"))
                    {
						if (u.character.element == CharacterConst.Element.None) 
						{
                            s.enabled = false;
						}
						else 
						{
							// The sprite name is zokusei0 followed by the element value plus one;
							// an element with value 2 gives zokusei03.
							s.spriteName="zokusei0"+(u.character.element+1);
                            s.MakePixelPerfect();
						}
                    }
                    if (s.name == "suketto") 
					{
						s.enabled = u.isHelper;
					}
                }
                    
                // Both gauges start empty and StatusSprite fills them from the unit each frame.
                var uiSprite_oyaArray = hpBarObj.GetComponentsInChildren<UISprite_oya>();
                foreach (var s in uiSprite_oyaArray)
                {
                    s.depth = depth;
                    if (s.name == "hpBarNow")
                    {
                        statusSprite.hpBarNow = s;
                        statusSprite.hpBarNow.widthRatio = 0;
                    }
                    else if (s.name == "powerAttackNow")
                    {
                        statusSprite.powerAttackNow = s;
                        statusSprite.powerAttackNow.widthRatio = 0;
                    }
                }
                    // The special-attack panel stays hidden until StatusSprite sees a charge level
                    // above 0.
                    statusSprite.powerAttackObj =  IngameUtil.findNodeInObject(hpBarObj, "powerAttack").gameObject;
                    statusSprite.powerAttackObj.SetActive(false);
            }
		}
		
		/// <summary>
		/// Removes the sentouryoku child of the unit's HP bar if both exist; a second call does
		/// nothing.
		/// </summary>
		public void hideSougouryoku(UnitOne u)
		{
			if (u!=null && u.hpBarObj != null)
			{
			    var tr = u.hpBarObj.transform.FindChild("sentouryoku");
			    if (tr != null)
			    {
			        Destroy(tr.gameObject);
			    }
			}
		}
	}

	/// <summary>
	/// init must run before the first Update, since statusObjRoot is used without a null check.
	/// </summary>
	public class StatusSprite : MonoBehaviour
	{

		const float moveY = 50;

		public UnitOne u;
		public UISprite[] uiSpriteArray;
		public UISprite_oya hpBarNow;
        public UISprite_oya powerAttackNow;
        public GameObject powerAttackObj;
		public GameObject statusObjRoot;
		public StatusIconColor statusIconColor;
		
		bool isDispPowerAttack;
		

        public List<UILabel> powerAttackUILabel = new List<UILabel>();

		int statusId;
		
        private int powerAttackTimesBak;

        public void init(UISprite[] _uiSpriteArray, UnitOne _u, GameObject _statusObjRoot,
		StatusIconColor _statusIconColor)
		{
			uiSpriteArray = _uiSpriteArray;
			u = _u;
			statusObjRoot = _statusObjRoot;
			statusIconColor = _statusIconColor;
			// -1 matches no status id, so the first non-zero status always sets the sprite.
			statusId = - 1;
			
			// Places the status root at (0, moveY, 0), replacing the position the builder gave it.
			statusObjRoot.transform.localPosition = new Vector3(0, moveY, 0);
		}

		void Update()
		{
			if (u != null)
			{
			    {
				    if (hpBarNow != null)
				    {
					    // Example: hp 30 of hpMax 120 gives width 0.25; values outside 0..1 are
					    // clamped.
					    var hpRatio = u.hp/u.hpMax;
					    if (hpRatio < 0) hpRatio = 0;
					    if (hpRatio > 1) hpRatio = 1;
					    hpBarNow.widthRatio = hpRatio;
				    }
                    // Only non-own units show the gauge, and once shown it stays; the count labels
                    // are rewritten only when the sum of spcAttackTimes changes.
                    if (u.isOwn == false && powerAttackNow != null)
                    {
                        if (isDispPowerAttack == false && u.spcChargeLvl > 0)
                        {
                            isDispPowerAttack = true;
                            powerAttackObj.SetActive(true);
                        }
                        if (isDispPowerAttack)
                        {
                        powerAttackNow.widthRatio = u.spcChargeLvl;
                        var powerAttackTimes = 0;
                        foreach (var t in u.spcAttackTimes)
                        {
                            powerAttackTimes += t;
                        }
                        if (powerAttackTimes != powerAttackTimesBak)
                        {
                            powerAttackTimesBak = powerAttackTimes;
                            foreach (var l in powerAttackUILabel)
                            {
                                l.text = powerAttackTimes.ToString();
                            }
                        }
                        }
                    }
			    }
				
				// The icon is visible only while the unit has at least one status.
				bool isActive = 
				uiSpriteArray!=null 
				&& u.statusList != null 
				&& u.statusList.Count > 0;
				
				
				if (statusObjRoot.activeSelf != isActive)
				{
					statusObjRoot.SetActive(isActive);
				}

				if (uiSpriteArray != null && u.statusList != null)
				{
					// Status id 0 leaves the sprite as it is; a new id sets status plus two
					// digits, so 5 gives status05.
					if (u.getStatusNow().id != 0)
					{
						if (statusId != u.getStatusNow().id)
						{
							statusId = u.getStatusNow().id;
							
							for (int i = 0; i < 1; i++)
							{
							    var uiSprite = uiSpriteArray[i];
							    uiSprite.spriteName = "status"+(i==0 ? statusId.ToString("00") : "_w");
							    uiSprite.MakePixelPerfect();
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// On its first Update, collects the UISprites under it and then sets color on them every
	/// frame; sprites added later are not included.
	/// </summary>
	public class StatusIconColor : MonoBehaviour
	{
		public Color color;

		private bool isInit;
		private UISprite[] uiSpriteArray;
		
		void Update() 
		{
			if (!isInit)
			{
				isInit=true;
				uiSpriteArray = GetComponentsInChildren<UISprite>();
			}
			foreach (var uiSprite in uiSpriteArray)
			{
				uiSprite.color = color;
			}
		}
	}
}
