/*
 * Runs a viewer scene that spawns one own unit and one enemy unit through the UnitManager
 * singleton and lets UI popups, sliders and toggles change characters, gear, animations and
 * effects. Start loads master data, waits for UnitManager and PrefabManager, sets frame rate and
 * backgrounds, then selects the first character entry. putUnit only asks UnitManager to spawn, so
 * Update finds the spawned units by character id on later frames and puts backed-up gear on the
 * enemy. Effect popups hold comma-separated lines of effect name, X offset, Y offset, delay and a
 * bracketed tag; effectOfs rewrites these lines from slider values and sends them to
 * UnitManager.setEffecPos. The isDisableUpdate counter blocks that rewrite while the code itself
 * sets popup or slider values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pritevo.Utility;
using Pritevo.MasterDataManager;
using DG.Tweening;

namespace Pritevo.Ingame
{
    public class SS5Viewer : Pritevo.Common.SceneRoot
    {
        /// <summary>
        /// Character id that Update searches for as the enemy; _sotaiSelect overwrites it with the
        /// previously selected own character, so the enemy is always the last character shown on
        /// the own side.
        /// </summary>
        int ene_character_id = 26;
        string ownSotaiName;
        /// <summary>
        /// Character id that Update searches for as the own unit; _sotaiSelect takes it from the
        /// first token of the selected line.
        /// </summary>
        int own_character_id = 0;

        UnitOne _ownUnit;
        UnitOne eneUnit;

        /// <summary>
        /// Assigning a new non-null unit calls effectOfs() with its defaults (v 0, mem -1), which
        /// selects that character's line in each effect popup and sends the effect positions again;
        /// assigning null or the same unit does nothing extra.
        /// </summary>
        private UnitOne ownUnit
        {
            get
            {
                return _ownUnit;
            }
            set
            {
                // The previous unit is kept only to tell whether the assignment actually changed
                // the unit.
                UnitOne old = _ownUnit;

                _ownUnit = value;

                if (_ownUnit != null
                    && _ownUnit != old)
                {
                    effectOfs();
                }
            }
        }

        UILabel uiLabel;

        /// <summary>
        /// Runs nothing until UnitManager reports initialisation finished; after that it shows
        /// event flags, finds units spawned by putUnit, applies backed-up enemy gear and advances
        /// UnitManager.
        /// </summary>
        void Update()
        {
            if (!SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            if (uiLabel == null)
            {
                // Searched by name on each frame until found, then cached.
                uiLabel = GameObject.Find("AnimveEventLabel").GetComponentInChildren<UILabel>();
            }

            if (ownUnit != null
                && uiLabel != null)
            {
                uiLabel.text = ownUnit.getAnimeEventFlags();
            }

            // Unity's bool conversion makes a destroyed component count as missing too, so a unit
            // destroyed in _sotaiSelect is searched for again.
            if (!_ownUnit)
            {
                // Assigning through the property triggers effectOfs once the unit is found; the
                // own search passes 0 and the enemy search passes 1.
                ownUnit = SingletonMonoBehaviour_OneScene<UnitManager>.Instance.searchByCharacterID(own_character_id, 0);

                if (ownUnit != null)
                {
                    // The weapon and armor menus are rebuilt for the newly found character.
                    updatePulldownMenu(ownUnit);
                }
            }

            // The enemy is looked up only while UnitManager's texChangeCou is zero; once found,
            // eneUnit stays set and this block is skipped.
            if (!eneUnit && SingletonMonoBehaviour_OneScene<UnitManager>.Instance.texChangeCou == 0)
            {
                eneUnit = SingletonMonoBehaviour_OneScene<UnitManager>.Instance.searchByCharacterID(ene_character_id, 1);

                if (eneUnit != null
                    && !eneUnit.isOwn)
                {
                    // Backed-up ids are applied once and then cleared, e.g. weapon 120 chosen on
                    // the own unit becomes lastBukiIDbak 120 in _sotaiSelect, is put on the enemy
                    // here, and lastBukiIDbak returns to 0 so later frames don't reapply it.
                    bool isChanged = false;
                    if (lastBukiIDbak != 0)
                    {
                        MdItem mi = MasterData.item.data[lastBukiIDbak];
                        lastBukiIDbak = 0;
                        eneUnit.buki = mi;
                        isChanged = true;
                    }

                    if (lastBouguIDbak != 0)
                    {
                        MdItem mi = MasterData.item.data[lastBouguIDbak];
                        lastBouguIDbak = 0;
                        eneUnit.bougu = mi;
                        isChanged = true;
                    }

                    // Textures are rebuilt only when some gear was actually swapped.
                    if (isChanged)
                        textureRefresh(eneUnit);
                }

            }

            // Advances all units by the frame time; it sits after the init check, so units never
            // tick before UnitManager is ready.
            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.refresh(Time.deltaTime);
        }

        /// <summary>
        /// Runs as a coroutine so each wait finishes in order before the scene is configured;
        /// _sotaiSelect at the end relies on isReady being set first.
        /// </summary>
        IEnumerator Start()
        {
            IngameUtil.correctScreenSize();

            // Master data must be loaded before the waits, since later steps index MasterData
            // tables.
            yield return StartCoroutine(SingletonMonoBehaviour<MasterDataManager.MasterData>.Instance.LoadData());

            while (!SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                yield return null;

            while (!SingletonMonoBehaviour_OneScene<PrefabManager>.Instance.isInitEnd)
                yield return null;

            Time.timeScale = 1.0f;

            // Viewer mode makes textureRefresh add the armor texture for a unit.
            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isViewerMode = true;

            // Vsync is turned off because Unity ignores targetFrameRate while vSyncCount is
            // non-zero.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 60;

            // The list is replaced, not appended to, so it holds exactly the bg0 and bg1 sprites.
            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.bgColorSprite = new List<SpriteRenderer>();
            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.bgColorSprite.Add(GameObject.Find("bg0").GetComponentInChildren<SpriteRenderer>());
            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.bgColorSprite.Add(GameObject.Find("bg1").GetComponentInChildren<SpriteRenderer>());

            // Sends the serialized effectPos text as the starting effect positions.
            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.setEffecPos(effectPos);

            // Must come before _sotaiSelect, which returns at once while isReady is false.
            isReady = true;

            UIPopupList temp = GameObject.Find("sotaiSelect").GetComponent<UIPopupList>();

            // The first character entry is selected by hand so the scene starts with units on
            // screen; the entry must begin with a numeric id followed by ':'.
            _sotaiSelect(temp.items[0]);

            yield return null;
        }

        /// <summary>
        /// Object names of the five effect popups; makePopupListDefault branches on these same
        /// strings.
        /// </summary>
        private List<string> popupList = new List<string>()
        {
            "effectAtkSelect",
            "effectAtjSelect",
            "effectAtsSelect",
            "effectAtaSelect",
            "effectHitSelect",
        };
        /// <summary>
        /// Effect popups keyed by name; _sotaiSelect, effectOfs and
        /// _reflectionSelectingPopupToSlider iterate it to select lines and sync sliders.
        /// </summary>
        private Dictionary<string, UIPopupList> popupListDic = new Dictionary<string, UIPopupList>();
        /// <summary>
        /// Replaces the popup's items with one default line per character with a non-empty
        /// effect_name, in the form name,0.2,0.14,0,[effect_name]; e.g. effect_name Abc with attack
        /// effect Xyz gives efs_Xyz_atk,0.2,0.14,0,[Abc]. Fields 1 to 3 feed the sliders and field
        /// 4 is the tag effectOfs matches.
        /// </summary>
        private void makePopupListDefault(UIPopupList uiPopup, string p)
        {
            uiPopup.items = new List<string>();

            if (p == "effectAtkSelect")
            {
                foreach (MdCharacter mc in MasterData.character.data)
                {
                    if (mc.effect_name == string.Empty)
                        continue;

                    int ch_id = mc.id;

                    // Characters whose weapon type yields no attack effect name are skipped, so
                    // the list can be shorter than the character table.
                    string efsName = SingletonMonoBehaviour_OneScene<UnitManager>.Instance.getAttackEffectNameFromAttackType(MasterData.character[ch_id].weapon_type);
                    if (efsName == string.Empty)
                        continue;

                    uiPopup.items.Add("efs_" + efsName + "_atk,0.2,0.14,0,[" + MasterData.character[ch_id].effect_name + "]");
                }
            }
            else if (p == "effectAtjSelect")
            {
                // Builds exactly the same lines as the attack branch above.
                foreach (MdCharacter mc in MasterData.character.data)
                {
                    if (mc.effect_name == string.Empty)
                        continue;

                    int ch_id = mc.id;

                    string efsName = SingletonMonoBehaviour_OneScene<UnitManager>.Instance.getAttackEffectNameFromAttackType(MasterData.character[ch_id].weapon_type);
                    if (efsName == string.Empty)
                        continue;

                    uiPopup.items.Add("efs_" + efsName + "_atk,0.2,0.14,0,[" + MasterData.character[ch_id].effect_name + "]");
                }
            }
            else if (p == "effectAtsSelect")
            {
                foreach (MdCharacter mc in MasterData.character.data)
                {
                    if (mc.effect_name == string.Empty)
                        continue;

                    int ch_id = mc.id;

                    // Special lines use efs_<effect_name>_s, while the branch below uses
                    // ef_<effect_name>_a.
                    string efs_name = "efs_" + MasterData.character[ch_id].effect_name + "_s";
                    uiPopup.items.Add(efs_name + ",0.2,0.14,0,[" + MasterData.character[ch_id].effect_name + "]");
                }
            }
            else if (p == "effectAtaSelect")
            {
                foreach (MdCharacter mc in MasterData.character.data)
                {
                    if (mc.effect_name == string.Empty)
                        continue;

                    int ch_id = mc.id;

                    string ef_name = "ef_" + MasterData.character[ch_id].effect_name + "_a";
                    uiPopup.items.Add(ef_name + ",0.2,0.14,0,[" + MasterData.character[ch_id].effect_name + "]");
                }
            }
            else if (p == "effectHitSelect")
            {
                // Hit effects are a fixed list of five that does not depend on the characters.
                string[] efss = new string[] { "efs_Blow_hit", "efs_Explosion_hit", "efs_Slash_hit", "efs_Thrust_hit", "efs_Twinkle_hit" };
                foreach (string efs in efss)
                {
                    uiPopup.items.Add(efs + ",0.2,0.14,0,[]");
                }
            }
        }

        /// <summary>
        /// UI callback; the selected line goes through _sotaiSelect.
        /// </summary>
        public void sotaiSelect()
        {
            _sotaiSelect(UIPopupList.current.value);
        }

        /// <summary>
        /// Name and id of the previous own selection, which become the enemy on the next selection.
        /// </summary>
        string lastSotaiName = string.Empty;
        int lastCharacterID = 0;
        /// <summary>
        /// Gear ids chosen for the own unit through kisekaeBuki and kisekaeBougu; 0 means none
        /// chosen.
        /// </summary>
        int lastBukiID = 0;
        int lastBouguID = 0;
        /// <summary>
        /// Copies of the chosen gear ids that Update puts on the next enemy and then clears.
        /// </summary>
        int lastBukiIDbak = 0;
        int lastBouguIDbak = 0;
        /// <summary>
        /// Gear ids passed to putUnit for the enemy.
        /// </summary>
        int ene_buki_id = 0;
        int ene_bougu_id = 0;
        /// <summary>
        /// Replaces both units: the new character goes on the own side and the previous own
        /// character, with gear chosen for it, goes on the enemy side.
        /// </summary>
        void _sotaiSelect(string lineStr)
        {
            if (!isReady)
            {
                return;
            }

            string[] lineToken = lineStr.Split(':');

            // Only the id before the first ':' is used; int.Parse throws if it is not a number.
            int ch_id = int.Parse(lineToken[0]);
            string sotaiName = MasterData.character.data[ch_id].sotaiName;

            // On the first selection the previous character is set to the current one, so own and
            // enemy start as the same character.
            if (lastSotaiName == string.Empty)
            {
                lastSotaiName = sotaiName;
                lastCharacterID = ch_id;
            }

            // Units are deleted in UnitManager, then the held components are marked dead,
            // destroyed and cleared so Update searches for the new ones; clearing through the
            // property does not trigger effectOfs.
            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.delUnitAll();
            if (ownUnit != null)
            {
                ownUnit.isDead = true;
                Destroy(ownUnit);
                ownUnit = null;
            }
            if (eneUnit != null)
            {
                eneUnit.isDead = true;
                Destroy(eneUnit);
                eneUnit = null;
            }

            ownSotaiName = sotaiName;
            own_character_id = ch_id;

            // E.g. selecting 5 then 8: the first call puts 5 on both sides; the second puts 8 on
            // the own side and 5, with its chosen gear, on the enemy side.
            ene_character_id = lastCharacterID;
            ene_buki_id = lastBukiID;
            ene_bougu_id = lastBouguID;

            // The default weapon's hit effect without its _Control suffix is one of the names used
            // below to pick each popup's line.
            string ef_name = MasterData.item[SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBukiId(own_character_id)].hit_effect.Replace("_Control", string.Empty);

            // Chosen gear moves to the backups and the own ids are zeroed, so the new own unit
            // starts with default gear.
            lastBukiIDbak = lastBukiID;
            lastBouguIDbak = lastBouguID;
            lastBukiID = 0;
            lastBouguID = 0;

            // Spawns are only requested here; Update picks up the units on later frames.
            putUnit(own_character_id, false);
            putUnit(ene_character_id, true);

            string ch_name = MasterData.character[own_character_id].effect_name;

            // For each effect popup, the first item containing the character's effect name is
            // selected, failing that the hit effect name, failing that the sotai name; the counter
            // around the assignment stops slider callbacks from rewriting lines.
            foreach (KeyValuePair<string, UIPopupList> pair in popupListDic)
            {
                List<string> targetName = new List<string>() { ch_name, ef_name, sotaiName };
                bool isFound = false;
                foreach (string tn in targetName)
                {
                    for (int i = 0; i < pair.Value.items.Count; ++i)
                    {
                        string item = pair.Value.items[i];
                        if (item.IndexOf(tn) != -1)
                        {
                            isDisableUpdate++;
                            pair.Value.value = item;
                            isDisableUpdate--;
                            isFound = true;
                            break;
                        }
                    }

                    if (isFound)
                        break;
                }

                // With no match the popup and its remembered effect are cleared, so _effectPlay
                // treats that popup as having nothing selected.
                if (!isFound)
                {
				    pair.Value.value = string.Empty;
				    lastEffectNameDic[pair.Key] = string.Empty;
                }
            }

            // Sliders are refreshed after 0.3 seconds from the newly selected popup lines.
            reflectionSelectingPopupToSlider(0.3f);


            // Recorded last, so the next call moves this character to the enemy side.
            lastSotaiName = ownSotaiName;
            lastCharacterID = ch_id;

        }

        /// <summary>
        /// Builds spawn arguments at level 1 with no correction values; the own unit gets its
        /// character's default gear and sits at x 0, the enemy gets ene_buki_id and ene_bougu_id
        /// and sits at x 5.
        /// </summary>
        void putUnit(int character_id, bool isEne)
        {
            float PosX = 0.0f;
            float PosZ = 0.0f;
            float yp = isEne ? 1.0f : 0.0f;
            // unitYPos2 fills PosX and PosZ by reference; yp is 1 for the enemy and 0 for the own
            // unit.
            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.unitYPos2(ref PosX, ref PosZ, yp, character_id, 1);

            UnitManager.PutUnitArg arg = new UnitManager.PutUnitArg();
            arg.character_id = character_id;
            arg.level = 1;
            arg.powerAttackLevel = 1;
            arg.hissatuAttackLevel = 1;
            arg.buki_id = isEne ? ene_buki_id : SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBukiId(character_id);
            arg.buki_hosei = 0;
            arg.bougu_id = isEne ? ene_bougu_id : SingletonMonoBehaviour_OneScene<UnitManager>.Instance.defaultBouguId(character_id);
            arg.bougu_hosei = 0;
            arg.posx = isEne ? 5.0f : 0;
            arg.posy = PosX;
            arg.posz = PosZ;
            arg.spawnYsRatio = yp;
            arg.stage = null;
            arg.isLeader = false;
            arg.isEne = isEne;

            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.putUnit(arg, 0);        
        }

        /// <summary>
        /// Each dressing callback passes the popup value and a part name to kisekaeTest; all three
        /// do nothing until the own unit exists and UnitManager is initialised.
        /// </summary>
        public void mantSelect()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            ownUnit.kisekaeTest(UIPopupList.current.value, "mant");
        }

        public void bodySelect()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            ownUnit.kisekaeTest(UIPopupList.current.value, "body");
        }

        public void bukiSelect()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            ownUnit.kisekaeTest(UIPopupList.current.value, "buki");
        }

        /// <summary>
        /// Respawns the same two characters; as in _sotaiSelect, gear chosen for the own unit moves
        /// to the backups, so Update puts it on the new enemy and the new own unit starts with
        /// default gear.
        /// </summary>
        void unitReset()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.delUnitAll();
            ownUnit = null;
            eneUnit = null;
            lastBukiIDbak = lastBukiID;
            lastBouguIDbak = lastBouguID;
            lastBukiID = 0;
            lastBouguID = 0;

            putUnit(own_character_id, false);
            putUnit(ene_character_id, true);
        }

        public void animeWalk()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            ownUnit.playAnime("Walk",false);
        }

        /// <summary>
        /// Plays through _effectPlay with the attack popup, which plays the Attack animation.
        /// </summary>
        public void animeAttack()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            _effectPlay("effectAtkSelect");

        }

        /// <summary>
        /// Special animations are requested by number, 1 here and 2 in animeExSpecial.
        /// </summary>
        public void animeSpecial()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            ownUnit.reqSpecialAnime(1);
        }

        public void animeKnockback()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            ownUnit.playAnime("Knockback",false);
        }

        public void animeExSpecial()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            ownUnit.reqSpecialAnime(2);
        }

        public void animeIdle()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            ownUnit.playAnime("Idle",false);
        }

        public void animeReset()
        {
            unitReset();
        }


        /// <summary>
        /// This effect is shown on the enemy unit and needs only the enemy to exist.
        /// </summary>
        public void dispEffectMoji()
        {
            if (eneUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            eneUnit.dispEffect(UIPopupList.current.value, false, false,null);
        }

        public void dispEffectAura()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            // The _Control suffix is appended to the popup value before the own unit shows it.
            ownUnit.dispEffect(UIPopupList.current.value + "_Control", false, false, null);
        }

        public void dispEffectTelop()
        {
            if (ownUnit == null || !SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.dispEffectTelop(UIPopupList.current.value);
        }

        /// <summary>
        /// Weather and background changes need no unit, only an initialised UnitManager.
        /// </summary>
        public void dispEffectWeather()
        {
            if (!SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.dispEffectWheather(UIPopupList.current.value);
        }

        public void selectBG()
        {
            if (!SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            // Only the part of the popup value before the first '|' names the background; it is
            // passed to both UnitManager and StageBG.
            string bgName = UIPopupList.current.value.Split('|')[0];

            SingletonMonoBehaviour_OneScene<UnitManager>.Instance.loadBg(bgName);
            GameObject.Find("StageBG").GetComponent<StageBG>().setBG(bgName, 0.0f);
        }

        /// <summary>
        /// Equips the weapon whose id starts the selected line and records it in lastBukiID, so the
        /// next selection or reset moves it to the enemy.
        /// </summary>
        public void kisekaeBuki()
        {
            if (!SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            if (ownUnit == null)
                return;

            string line = UIPopupList.current.value;
            string[] busyoToken = line.Split(':');
            lastBukiID = int.Parse(busyoToken[0]);

            MdItem mi = MasterData.item.data[lastBukiID];

            ownUnit.buki = mi;
            ownUnit.buki_id = mi.id;

            textureRefresh(ownUnit);
        }

        /// <summary>
        /// Same as kisekaeBuki for armor, recording the id in lastBouguID.
        /// </summary>
        public void kisekaeBougu()
        {
            if (!SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isInitEnd)
                return;

            if (ownUnit == null)
                return;

            string line = UIPopupList.current.value;
            string[] busyoToken = line.Split(':');
            lastBouguID = int.Parse(busyoToken[0]);

            MdItem mi =  MasterData.item.data[lastBouguID];

            ownUnit.bougu = mi;
            ownUnit.bougu_id = lastBouguID;

            textureRefresh(ownUnit);

        }

        /// <summary>
        /// Collects texture names for a unit's current gear and passes them, with the parts to
        /// delete, to textureChange.
        /// </summary>
        void textureRefresh(UnitOne u)
        {
            List<string> texOwn = new List<string>();

            // E.g. armor file abc12n and sotai_name xyz give armor_abc_sotai_xyz_n; Math.Min keeps
            // Substring valid for file names shorter than three characters.
            if (SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isViewerMode)
                texOwn.Add(string.Format("armor_{0}_sotai_{1}{2}", u.bougu.file_name.Substring(0, Math.Min(3, u.bougu.file_name.Length)), u.character.sotai_name, u.bougu.file_name.EndsWith("n") ? "_n" : string.Empty));

            // Reverse textures, separated by '|', are added only when the unit is not facing
            // right.
            if (!u.isRight && u.character.is_exist_reverse_texture != string.Empty)
            {
                string[] excettes_token = u.character.is_exist_reverse_texture.Split('|');

                foreach (string t in excettes_token)
                    texOwn.Add(t);

            }

            List<string> deleteOwn = new List<string>();
            // A weapon file named empty or 0 adds no weapon textures and no deletions.
            if (u.buki.file_name != string.Empty
                && u.buki.file_name != "0")
            {
                        texOwn.Add("weapon1_" + u.buki.file_name);
                        texOwn.Add("weapon2_" + u.buki.file_name);
                        texOwn.Add("weapon3_" + u.buki.file_name);

                        string[] delToken = u.buki.delete_pos;
                        // Starts at index 1, so the first delete_pos entry is never passed on.
                        for (int i = 1; i < delToken.Length; ++i)
                        {
                            deleteOwn.Add(delToken[i]);
                        }
            }
            
            u.textureChange(texOwn, deleteOwn);
        }

        /// <summary>
        /// Rebuilds the weapon and armor menus for a unit's character; each line starts with the
        /// item id and ':', which kisekaeBuki and kisekaeBougu parse back.
        /// </summary>
        void updatePulldownMenu(UnitOne u)
        {
            UIPopupList popupLIst;

            popupLIst = GameObject.Find("weaponSelect").GetComponent<UIPopupList>();
            if (popupLIst != null)
            {
                List<string> menu = new List<string>();
                foreach (MdItem m in MasterData.item.data)
                {
                    // Weapons are items of category 1 whose sub_category matches the character's
                    // weapon type and whose name is not empty; a fixed placeholder stands in for a
                    // missing file name.
                    if (m.item_category == 1
                        && m.sub_category == u.character.weapon_type
                        && m.name != string.Empty)
                    {
                        menu.Add(string.Format("{0}:{1}:{2}", m.id, m.file_name == string.Empty ? "(file_name未設定)" : m.file_name, m.name));
                    }
                }

                popupLIst.items = menu;
            }

            popupLIst = GameObject.Find("armorSelect").GetComponent<UIPopupList>();
            if (popupLIst != null)
            {
		List<string> menu = new List<string>();
		foreach (MdItem m in MasterData.item.data)
		{
		    // Armor is items of category 2 whose sub_category equals the character id; _n is added
		    // to the file name when no_head is non-zero.
		    if (m.item_category == 2
			&& m.sub_category == u.character.id)
		    {
			menu.Add(string.Format("{0}:{1}{2}:{3}", m.id, m.file_name == string.Empty ? "(file_name未設定)" : m.file_name, m.no_head != 0 ? "_n" : string.Empty, m.name));
		    }
		}

                popupLIst.items = menu;

            }

        }

        /// <summary>
        /// Copies tokens 1 to 3 to the effectOfsX, effectOfsY and delayTime sliders under the
        /// counter, so their callbacks don't call back into effectOfs; e.g. efs_a,0.2,0.14,0 sets
        /// 0.2, 0.14 and 0.
        /// </summary>
        void setSliderVal(string[] token)
        {
            isDisableUpdate++;

            string[] sliderNames = new string[] { "effectOfsX", "effectOfsY", "delayTime" };
            int i = 1;

            foreach (string n in sliderNames)
            {
                GameObject g = GameObject.Find(n);
                // A missing slider or short token list is skipped, but i still advances, so each
                // slider always reads the same token position; float.Parse throws on non-numeric
                // text.
                if (g != null && i < token.Length)
                {
                                isDisableUpdate++;
                    g.GetComponentInChildren<UISlider>().value = float.Parse(token[i]);
                                isDisableUpdate--;
                }

                i++;
            }

            isDisableUpdate--;
        }

        /// <summary>
        /// A counter rather than a flag, so nested raises such as _effectAtk calling setSliderVal
        /// unwind correctly; effectOfs acts only at zero.
        /// </summary>
        int isDisableUpdate = 0;
        /// <summary>
        /// Last effect chosen per popup name, with _Control added to efs_ names; _effectPlay treats
        /// a missing or empty entry as nothing selected.
        /// </summary>
        Dictionary<string, string> lastEffectNameDic = new Dictionary<string, string>();
        /// <summary>
        /// Most recent effect chosen in any popup; effectOfs does nothing while it is empty.
        /// </summary>
        string lastEffectName = string.Empty;
        /// <summary>
        /// Atk, Atj or Ats from the checkbox toggles, or empty when the current toggle is off.
        /// </summary>
        string checkSelectName = string.Empty;

        /// <summary>
        /// Read once in Start; effectOfs builds a local of the same name and does not update this
        /// field.
        /// </summary>
        public string effectPos = string.Empty;

        public void effectAtk()
        {
            _effectAtk("effectAtkSelect");
        }
        public void effectAtj()
        {
            _effectAtk("effectAtjSelect");
        }
        public void effectAts()
        {
            _effectAtk("effectAtsSelect");
        }
        public void effectAta()
        {
            _effectAtk("effectAtaSelect");
        }
        public void effectHit()
        {
            _effectAtk("effectHitSelect");
        }

        /// <summary>
        /// Syncs sliders from the selected line for the Atk, Atj and Ats popups, then remembers the
        /// effect name; e.g. efs_Slash_hit,0.2,0.14,0,[] is stored as efs_Slash_hit_Control.
        /// </summary>
        public void _effectAtk(string popupName)
        {
            // Line breaks are stripped so the last field carries none of them.
            string line = UIPopupList.current.value.Replace("\n", string.Empty).Replace("\r", string.Empty);
            string[] token = line.Split(',');

            if (token.Length > 1)
            {
                if (popupName == "effectAtkSelect" || popupName == "effectAtjSelect" || popupName == "effectAtsSelect")
                {
                    isDisableUpdate++;
                    setSliderVal(token);
                    isDisableUpdate--;
                }
            }

            string effName = token[0];
            if (effName.IndexOf("efs_") != -1)
            {
                effName += "_Control";
            }

            // An empty selection splits to one empty token and is not stored, keeping the previous
            // choice.
            if (effName != null && effName != string.Empty)
            {
                lastEffectNameDic[popupName] = lastEffectName = effName;
            }
        }

        public void effectAt2()
        {
            _effectPlay("effectAtkSelect");
        }
        public void effectAj2()
        {
            _effectPlay("effectAtjSelect",1);
        }
        public void effectAs2()
        {
            _effectPlay("effectAtsSelect");
        }
        public void effectAa2()
        {
            _effectPlay("effectAtaSelect");
        }
        public void effectHi2()
        {
            _effectPlay("effectHitSelect");
        }

        /// <summary>
        /// Plays the effect remembered for a popup once both units exist and the own unit is
        /// initialised; the Ats and Hit branches knock the enemy back even when nothing is
        /// selected.
        /// </summary>
        public void _effectPlay(string popupName, int atkNormalOrSpc = 0)
        {
            if (ownUnit != null
                && eneUnit != null
                && ownUnit.isInit)
            {
                bool isSelected = lastEffectNameDic.ContainsKey(popupName) && lastEffectNameDic[popupName] != string.Empty;

                string[] atkEffs = ownUnit.buki.atk_effect.Split('|');
                string atkEff = atkEffs.Length >= (atkNormalOrSpc+1) ? atkEffs[atkNormalOrSpc] : string.Empty;

                if (popupName == "effectAtkSelect")
                {
                    // Attack and Atj branches only play an animation on the own unit and show no
                    // effect here.
                    ownUnit.playAnime("Attack");
                }

                if (popupName == "effectAtjSelect")
                {
                    ownUnit.playAnime("Special");
                }


                if (popupName == "effectAtsSelect")
                {
                    if (isSelected)
                    {
                        string useEfsName = lastEffectNameDic[popupName];

						// 武将特殊カットインの対応
						if (SingletonMonoBehaviour_OneScene<UnitManager>.Instance.isBushouSpecialEffect_isAtk(ownUnit.character_id))
						{
							// The weapon's hit effect replaces the popup choice when UnitManager
							// reports this character as using an attack cut-in.
							useEfsName = ownUnit.buki.hit_effect;
						}

                        eneUnit.dispEffect(useEfsName, false, ownUnit.character.is_special_hit_on_ground != 0,null);
                    }
                    eneUnit.playAnime("Knockback");
                }

                if (popupName == "effectAtaSelect")
                {
                    if (isSelected)
                    {
                        // This effect goes to the screen through UnitManager rather than to a
                        // unit.
                        SingletonMonoBehaviour_OneScene<UnitManager>.Instance.dispScreenEffect(lastEffectNameDic[popupName],null);
                    }
                }

                if (popupName == "effectHitSelect")
                {
                    if (isSelected)
                    {
                        eneUnit.dispEffect(lastEffectNameDic[popupName], false, false, null);
                    }
                    eneUnit.playAnime("Knockback");
                }
            }
        }

        /// <summary>
        /// Slider callbacks pass the current value and the token index it edits, 1, 2 or 3,
        /// matching setSliderVal's order.
        /// </summary>
        public void effectOfsX() { effectOfs(UIProgressBar.current.value, 1); }
        public void effectOfsY() { effectOfs(UIProgressBar.current.value, 2); }
        public void delayTime() { effectOfs(UIProgressBar.current.value, 3); }

        /// <summary>
        /// Writes a slider value into the matching line of each effect popup and resends all lines;
        /// with the default mem of -1 it changes no value and only selects the line for the current
        /// character.
        /// </summary>
        public void effectOfs(float v = 0.0f, int mem = -1)
        {
            if (isDisableUpdate == 0
                && ownUnit != null
                && lastEffectName != string.Empty)
            {
                string cn = checkSelectName;
                // The Atk choice falls back to Atj when the attack popup is absent or has nothing
                // selected.
                if (cn == "Atk" && (!popupListDic.ContainsKey("effectAtkSelect") || popupListDic["effectAtkSelect"].value == string.Empty))
                {
                    cn = "Atj";
                }

                string effname = lastEffectName.Replace("_Control", string.Empty);

                string effectPos = string.Empty;

                foreach (KeyValuePair<string, UIPopupList> pair in popupListDic)
                {
                    UIPopupList pop = pair.Value;

                    // キャラに合ったエフェクトを検索する

                    if (mem == -1 || pair.Value.name.IndexOf(cn) != -1)
                    {
                        bool isHit = false;
                        // Pass 0 looks for the first line whose tag contains the own character's
                        // effect name; pass 1 runs only if that failed and looks for an exact
                        // effect-name match.
                        for (int j = 0; j < 2; j++)
                        {
                            if (isHit)
                                break;

                            List<string> lTemp = new List<string>();

                            foreach (string item in pop.items)
                            {
                                string[] tokenTemp = item.Split(',');

                                if (isHit)
                                {
                                    lTemp.Add(item);
                                    continue;
                                }

                                if ((j == 0 && tokenTemp[4].IndexOf(ownUnit.character.effect_name) != -1) ||
                                   (j == 1 && tokenTemp[0] == effname))
                                {
                                    if (mem != -1)
                                        tokenTemp[mem] = v.ToString("0.##");

                                    string s = string.Join(",", tokenTemp);

                                    // Selecting the line and syncing the sliders is done under the
                                    // counter so the resulting callbacks don't re-enter this
                                    // method.
                                    isDisableUpdate++;
                                    pop.value = s;
                                    setSliderVal(tokenTemp);
                                    isDisableUpdate--;
                                    lTemp.Add(s);
                                    isHit = true;
                                    continue;
                                }

                                lTemp.Add(item);
                            }

                            // The rebuilt list keeps every other line unchanged, in the same
                            // order.
                            pop.items = lTemp;
                        }

                        // 再セーブ
                        foreach (string item in pop.items)
                        {
                            // Only popups visited in this call are added, so the text sent to
                            // UnitManager holds just those lines.
                            effectPos += item + '\n';
                        }
                    }
                }

                SingletonMonoBehaviour_OneScene<UnitManager>.Instance.setEffecPos(effectPos);
            }
        }

        public void checkSelectAtk()
        {
            _checkSelect("Atk");
        }
        public void checkSelectAtj()
        {
            _checkSelect("Atj");
        }
        public void checkSelectAts()
        {
            _checkSelect("Ats");
        }

        GameObject posSlider;

        /// <summary>
        /// Makes the toggles exclusive by turning off every toggle but the one that fired, shows
        /// the position sliders only while one is on, and refreshes them from the chosen section's
        /// popup.
        /// </summary>
        void _checkSelect(string name)
        {
            GameObject gameObject = GameObject.Find("checkSelector");
            UIToggle[] toggles = gameObject.GetComponentsInChildren<UIToggle>();

            bool bAny = false;

            foreach (UIToggle u in toggles)
            {
                if (u != UIToggle.current)
                {
                    u.Set(false);
                }

                // bAny is read after each other toggle is turned off, so in effect it reflects the
                // toggle that fired.
                bAny |= u.value;
            }

            checkSelectName = UIToggle.current.value ? name : string.Empty;

            if (!posSlider)
            {
                // Cached because GameObject.Find returns only active objects, so it could not find
                // the slider again after it is hidden.
                posSlider = GameObject.Find("posSlider");
            }
            posSlider.SetActive(bAny);

            reflectionSelectingPopupToSlider(0.0f);
        }

        /// <summary>
        /// Runs the refresh as a coroutine so it can wait before and after copying values.
        /// </summary>
        void reflectionSelectingPopupToSlider(float delay = 0.0f)
        {
            StartCoroutine(_reflectionSelectingPopupToSlider(delay));
        }
        /// <summary>
        /// Holds the counter up from before the delay until 0.3 seconds after the copy, so slider
        /// callbacks fired in that window don't rewrite popup lines.
        /// </summary>
        IEnumerator _reflectionSelectingPopupToSlider(float delay = 0.0f)
        {
	    isDisableUpdate++;

	    yield return new WaitForSeconds(delay);

            string cn = checkSelectName;
            if (cn == "Atk" && (!popupListDic.ContainsKey("effectAtkSelect") || popupListDic["effectAtkSelect"].value == string.Empty))
            {
                cn = "Atj";
            }

            if (cn != string.Empty)
            {
                foreach (KeyValuePair<string, UIPopupList> pair in popupListDic)
                {
                    // Each popup whose key contains the chosen section gets its selected line
                    // copied to the sliders.
                    if (pair.Key.IndexOf(cn) != -1)
                    {
                        string[] token = pair.Value.value.Split(',');
                        setSliderVal(token);
                    }
                }
            }

	    yield return new WaitForSeconds(0.3f);
	    isDisableUpdate--;

            yield return null;
        }

        public void ToLeft()
        {
        }
    }
}
