/*
 * Spawns and then tends one warrior shown outside battle. Start launches a coroutine that waits
 * for OutgameUnitView to finish initializing, then asks UnitManager to put the unit off-screen.
 * After that, the coroutine searches UnitRoot each frame for the unit by character id. Once it
 * finds the unit, it places it and keeps polling the manager's equipment requests, consuming each
 * one and re-texturing the unit when the ids differ.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Pritevo.Ingame;
using Pritevo.MasterDataManager;
using Pritevo.Utility;
using Pritevo.Outgame;


namespace Pritevo.Ingame {
	/// <summary>
	/// アウトゲームでの武将表示
	/// </summary>
	public class OutgameUnitViewOne : MonoBehaviour {
		/// <summary>
		/// Used as the y of hidden units and as the spawn y, so new units start out of view.
		/// </summary>
		private const float kScreenOutPosY = -100f;													// 武将が画面外へ移動した場合の位置

		public int character_id;																	// 武将id
		public float posx;																			// 初期x位置
		public float posy;																			// 初期y位置
		public bool isHideShadow;																	// 影消し
		public int bukiNo;																			// 武器id
		public int bouguNo;																			// 防具id
		/// <summary>
		/// A lower value means the display was shown longer ago; the manager evicts the lowest.
		/// </summary>
		public int unit_id;																			// 武将の表示順の連番
		public bool isHideUnit;																		// この武将を非表示にするし
		public UnitOne unitOne;																		// 武将自体です
		/// <summary>
		/// Shared by all displays and only ever increased, so every assignment gets a new, larger
		/// number.
		/// </summary>
		public static int unitId;																	// 武将表示順位用連番

		private static GameObject unitRoot;
		private int bukiNoBak;

		/// <summary>
		/// 起動後処理
		/// </summary>
		void Start() {
			if (!unitRoot) {
				unitRoot = GameObject.Find("UnitRoot");
			}
			StartCoroutine(_proc());
		}

		/// <summary>
		/// 武将を非表示
		/// </summary>
		public void hide() {
			// Keeps the current x and moves only y off-screen; going through display() also renews
			// unit_id.
			display(posx, OutgameUnitViewOne.kScreenOutPosY);
			isHideUnit = true;
		}

		/// <summary>
		/// 武将を移動
		/// </summary>
		/// <param name="posx"></param>
		/// <param name="posy"></param>
		public void display(float posx, float posy) {
			isHideUnit = false;
			this.posx = posx;
			this.posy = posy;
			// Before the unit is found only the fields are stored; the coroutine applies them once
			// it finds the unit.
			if (unitOne != null && unitOne.handleObj != null && unitOne.handleObj.transform != null) {
				unitOne.handleObj.transform.localPosition = new Vector3(posx, posy, 0f);
			}
			unit_id = ++unitId;
		}

		/// <summary>
		/// 基本武将追加処理。武将を配置し、以後は削除やきせかえの要求を監視します
		/// </summary>
		IEnumerator _proc() {
			// アウトゲームユニットビュー待ち
			OutgameUnitView outGameUnitView = OutgameUnitView.Instance;
			while (!outGameUnitView._isInitEnd) {
				yield return null;
			}

			GameObject _ob2 = new GameObject();
			_ob2.name = "UnitHandle_" + character_id;
			_ob2.transform.parent = transform;

			// 表示処理
			UnitManager.PutUnitArg _arg = new UnitManager.PutUnitArg();
			_arg.character_id = character_id;
			_arg.level = 1;				// レベルはとりあえず1
			_arg.powerAttackLevel = 1;
			_arg.hissatuAttackLevel = 1;
			_arg.buki_id = bukiNo;
			_arg.buki_hosei = 0;
			_arg.bougu_id = bouguNo;
			_arg.bougu_hosei = 0;
			_arg.posx = posx;
			// Spawned off-screen; the real position is applied by display or hide once the unit is
			// found.
			_arg.posy = kScreenOutPosY;
			_arg.posz = 0f;
			_arg.spawnYsRatio = 0f;
			_arg.stage = null;
			_arg.isLeader = false;
			_arg.isEne = false;
			_arg.isDontThink = true;	// 思考しない
			// Shadow is always passed as false, and the isHideShadow field is passed as
			// isNoAttack.
			_arg.isHideShadow = false;
			_arg.isNoAttack = isHideShadow;

			UnitManager.Instance.putUnit(_arg);

			while (true) {
				if (!unitOne) {
					// 武将のキー決定
					UnitOne[] unitOneArray = unitRoot.GetComponentsInChildren<UnitOne>();
					// putUnit gives no handle back, so the unit is matched by character_id among
					// all UnitOne components under UnitRoot, once per frame until one appears;
					// with several matches the last one is kept.
					foreach (UnitOne u in unitOneArray) {
						if (u.character_id == character_id) {
							NotEditor.Debug.Log("unitOne 決定。character_id = " + character_id + "(" + Pritevo.MasterDataManager.MasterData.character[character_id].name + ")");
							unitOne = u;
							u.isDontMove = true;
							// A posx of exactly 0 keeps the unit hidden instead of placing it.
							if (posx == 0f) {
								hide();
							} else {
								display(posx, posy);
							}
						}
					}
				} else {
					// 表示数オーバー時は削除されています
					if (!outGameUnitView.unitViewOne.ContainsKey(character_id)) {
						UnitOne u = outGameUnitView.characterIdToUnitOne(character_id, true);
						if (u != null) {
							GameObject ob = GameObject.Find("UnitHandle_" + character_id);
							if (ob != null) {
								Destroy(u.handleObj);
								Destroy(ob);
								Destroy(this.gameObject);
							}
						}
					} else if (outGameUnitView.unitKisekae.ContainsKey(character_id)) {
						// 武将のきせかえ要求あり
						int _bukiNo = outGameUnitView.unitKisekae[character_id][0];
						int _bouguNo = outGameUnitView.unitKisekae[character_id][1];
						// The request is removed as soon as it is read, even when it is skipped
						// below, so isProcess stops waiting on it.
						outGameUnitView.unitKisekae.Remove(character_id);

						if (_bukiNo != bukiNo || _bouguNo != bouguNo) {
							NotEditor.Debug.Log("OutgameUnitView::setBuki() : きせかえ開始。characer_id = " + character_id);
							// Without isIgnoreHide this returns null while the isHideUnit flag is
							// set, and then nothing changes, bukiNo and bouguNo included.
							UnitOne u = outGameUnitView.characterIdToUnitOne(character_id);
							if (u != null) {
								bukiNo = _bukiNo;
								bouguNo = _bouguNo;
								List<string> texChange = new List<string>();
								List<string> deletePos = new List<string>();
								{
									MdItem buki = MasterData.item[bukiNo];
									if (buki.file_name != string.Empty && buki.file_name != "0") {
										texChange.Add("weapon1_" + buki.file_name);
										texChange.Add("weapon2_" + buki.file_name);
										texChange.Add("weapon3_" + buki.file_name);
										u.buki_id = _bukiNo;
										string[] delPosArray = buki.delete_pos;
										// Starts at index 1, so the first delete_pos element is
										// never passed on.
										for (int i = 1; i < delPosArray.Length; i++) {
											deletePos.Add(delPosArray[i]);
										}
									}
								}
								{
									MdItem bougu = MasterData.item[bouguNo];
									if (bougu.file_name != string.Empty && bougu.file_name != "0") {
										// Example: file_name "abc12n" and sotai_name "s1" give
										// "armor_abc_sotai_s1_n"; the "_n" suffix is added only
										// when file_name ends with n.
										texChange.Add(string.Format("armor_{0}_sotai_{1}{2}", bougu.file_name.Substring(0, 3), u.character.sotai_name, bougu.file_name.EndsWith("n") ? "_n" : string.Empty));
										u.bougu_id = _bouguNo;
									}
								}
								if (texChange.Count > 0) {
									// Items whose file_name is empty or "0" add no textures; if
									// neither item adds one, no texture change is made, though
									// bukiNo and bouguNo are already updated.
									u.textureChange(texChange, deletePos);
								}
							}
						}
					}
				}
				yield return null;
			}
		}
	}
}
