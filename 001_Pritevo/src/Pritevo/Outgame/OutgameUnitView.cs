/*
 * Keeps a cache of at most five warrior displays keyed by character id, each an OutgameUnitViewOne
 * that spawns and then tends its own unit. Callers use addCharacter, delCharacter and
 * setBukiBougu, which only change the two dictionaries; each display's coroutine reads those
 * dictionaries every frame to move itself or swap equipment. Update first waits for the unit,
 * prefab and master data managers. After that, once isProcess reports every cached unit spawned,
 * initialized and re-dressed, it re-sorts draw depth once per request and slides the container
 * on-screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Pritevo.Ingame;
using Pritevo.MasterDataManager;
using Pritevo.Utility;
using DG.Tweening;

namespace Pritevo.Outgame {
	/// <summary>
	/// アウトゲームでの武将表示プログラム
	/// </summary>
	public class OutgameUnitView : SingletonMonoBehaviour_OneScene<OutgameUnitView> {

		/// <summary>
		/// When addCharacter would create a sixth entry, _delOldest first removes the one with the
		/// lowest unit_id.
		/// </summary>
		private const int kUnitViewOneMax = 5;														// 武将表示数の最大数
		/// <summary>
		/// Entries stay here after delCharacter; only _delOldest removes them, so a re-added
		/// character reuses its already spawned unit.
		/// </summary>
		public Dictionary<int, OutgameUnitViewOne> unitViewOne;										// 武将毎の管理を行う配列 character_id, OutgameUnitViewOne
		/// <summary>
		/// Pending equipment requests, each a two-element array {buki, bougu}; a display's
		/// coroutine removes its entry as soon as it reads it, and isProcess reports busy while a
		/// cached character still has one.
		/// </summary>
		public Dictionary<int, int[]> unitKisekae;													// 武将のきせかえ。character_id, buki_id, bougu_id 

		public GameObject outgameUnitView;															// Outgame_UnitContainerオブジェクト
		public TweenPosition twPosition;															// TweenPositionへの参照。表示を画面外へ移動、戻すのに使用
		public float dispMoveDuration = 0.58f;														// 表示を戻す移動時に掛ける時間
		/// <summary>
		/// Only the x coordinate is used: the container is placed at (dispScreenOutPos, 0, 0) when
		/// out of view and tweened to the origin when shown.
		/// </summary>
		public float dispScreenOutPos = -280f;														// 画面外になる位置

		/// <summary>
		/// Set once in Update after all three managers report ready; each display's coroutine polls
		/// it before spawning its unit.
		/// </summary>
		public bool _isInitEnd = false;
		private GameObject unitRoot;																// アウトゲームシーン上にあるUnitRoot
		/// <summary>
		/// Lets setDispPosition act only on a change, and lets Update slide the container in once
		/// while it is false.
		/// </summary>
		private bool isViewBak = false;																// 前回のdispが武将画面有りかどうか
		/// <summary>
		/// Set by addCharacter and cleared by Update after one refreshPriority, so several adds in
		/// a row cause a single sort once all of them are ready.
		/// </summary>
		private bool isReqSort = false;																// ソートのリクエストです


		/// <summary>
		/// デストラクタ
		/// </summary>
		void OnDestroy() {
			_onDestroy();
		}

		/// <summary>
		/// 起動時
		/// </summary>
		public override void Awake() {
			base.Awake();
		}
	
		/// <summary>
		///  初期化
		/// </summary>
		void Start() {
			// Reuses a container object already in the scene or makes an empty one, so new
			// displays always have a parent.
			outgameUnitView = GameObject.Find("OutgameUnitView");
			if (outgameUnitView == null) {
				outgameUnitView = new GameObject();
				outgameUnitView.name = "OutgameUnitView";
			}

			unitRoot = GameObject.Find("UnitRoot");				
			unitViewOne = new Dictionary<int, OutgameUnitViewOne>();
			unitKisekae = new Dictionary<int, int[]>();		
			
			// isViewBak is set to false before the call, so setDispPosition sees no change and
			// does not move the container; the line only resets the flag.
			setDispPosition(isViewBak = false);
			
		}

		/// <summary>
		///  毎フレーム処理
		/// </summary>
		void Update() {
			// 初期化完了チェック
			if (!_isInitEnd) {
				// ソース管理の初期化完了待ち
				if (!UnitManager.Instance.isInitEnd) {
					return;
				}
				// アウトゲーム用Prefabの初期化完了待ち
				if (!PrefabManager.Instance.isInitEnd) {
					return;
				}
				// マスターデータの初期化完了待ち
				if (!Pritevo.MasterDataManager.MasterData.Instance.isLoadComplete()) {
					return;
				}
				_isInitEnd = true;
			}

			// ソート。武将の画面への表示が終わったら1回だけ表示優先度のソートを入れます
			{
				// The sort must wait for isProcess, because refreshPriority reads every entry's
				// unitOne.handleObj, which exists only after each display has found its unit.
				bool flag = isProcess();
				if (!flag && isReqSort) {
					isReqSort = false;
					refreshPriority();
				}
			}

			// 移動処理
			if (!isViewBak && !isProcess()) {
				// Runs once, because isViewBak becomes true here; it runs again only after
				// something calls setDispPosition(false).
				setDispPosition(true);
			}
		}

		/// <summary>
		/// 初期化が終わっているか？
		/// </summary>
		/// <returns></returns>
		public bool isInitEnd() {
			return _isInitEnd;
		}

		/// <summary>
		/// 表示場所を決定。画面内にあるのか、画面外にあるのかを決定します
		/// </summary>
		/// <param name="isView"></param>
		public void setDispPosition(bool isView) {
			// Repeated calls with the same value do nothing, so a running tween is not restarted.
			if (isViewBak != isView) {
				isViewBak = isView;
				if (isView) {
					// 移動開始
					NotEditor.Debug.Log("画面内へ移動");
					Vector3 beginPos = new Vector3(dispScreenOutPos, 0f, 0f);
					Vector3 endPos = new Vector3(dispScreenOutPos, 0f, 0f);
					Vector3 pos = new Vector3(0f,0f,0f);
					// Slides the container from wherever it is to the origin over
					// dispMoveDuration; the other branch jumps off-screen with no tween.
					TweenPosition.Begin(twPosition.gameObject, dispMoveDuration, pos);
				} else {
					NotEditor.Debug.Log("画面外へ移動");
					// 即画面外へ移動                                        	
					twPosition.gameObject.transform.localPosition = new Vector3(dispScreenOutPos,0f,0f);
				}
			}
		}

		/// <summary>
		/// キャッシュが一杯なので最古の武将を削除します
		/// </summary>
		private void _delOldest() {
			// Starts above any expected unit_id, so the smallest one wins; with an empty cache
			// charactor_Id stays -1 and nothing is removed.
			int minValue = 100000000;
			int charactor_Id = -1;
			// 一番古いものを指定
			if (unitViewOne != null) {
				foreach (KeyValuePair<int, OutgameUnitViewOne> _char2 in unitViewOne) {
					// unit_id is renewed by display(), so the smallest value belongs to the
					// character shown least recently, not the one created first. Example: ids 3, 7
					// and 5 mean the character with 3 is removed.
					int unit_id = _char2.Value.unit_id;
					if (unit_id < minValue) {
						minValue = unit_id;
						charactor_Id = _char2.Value.character_id;
					}
				}
				// 削除します
				if (charactor_Id != -1 && unitViewOne.ContainsKey(charactor_Id)) {
					NotEditor.Debug.Log("消します. character_id = " + charactor_Id + "(" + MasterData.character.data[charactor_Id].name + ")");
					// deathProc is called on the unit, if found, before the entry and its
					// OutgameUnitViewOne_ object are dropped.
					if (unitViewOne[charactor_Id].unitOne != null) {
						unitViewOne[charactor_Id].unitOne.deathProc();
					}
					unitViewOne.Remove(charactor_Id);

					GameObject _ob2 = GameObject.Find("OutgameUnitViewOne_" + charactor_Id);
					if (_ob2) {
						Destroy(_ob2);
					}
				}

				// 更にゴミ掃除
				System.GC.Collect();
				// The collection and the asset unload run after every eviction attempt, even when
				// nothing was removed.
				Resources.UnloadUnusedAssets();
			}
		}

		/// <summary>
		/// 武将を表示さす
		/// </summary>
		/// <param name="character_id"></param>
		/// <param name="posx"></param>
		/// <param name="posy"></param>
		/// <param name="isHideShadow"></param>
		/// <param name="bukiNo"></param>
		/// <param name="bouguNo"></param>
		public void addCharacter(int character_id, float posx = 0f, float posy = 0f, bool isHideShadow = true, int bukiNo = -1, int bouguNo = -1) {
			UnitManager.Instance.isOutgame = true;
			isReqSort = true;
			
			// The -1 defaults become item id 0, which is what the display and the equipment
			// request then use.
			if (bukiNo == -1) {
				bukiNo = 0;
			}

			if (bouguNo == -1) {
				bouguNo = 0;
			}

			// すでに読込み済みであれば表示するだけ
			if (unitViewOne.ContainsKey(character_id)) {
				// A cached character is only moved and given a new equipment request; its display
				// compares the ids and re-textures only if they differ.
				NotEditor.Debug.Log("□□□ addCharacter：キャッシュにありました。posx = " + posx + ", posy = " + posy);
				OutgameUnitViewOne unitViewOne_ = unitViewOne[character_id];
				unitViewOne_.display(posx, posy);

				// 武器防具はセットし直す。外部から変更可能性があるので
				setBukiBougu(character_id, bukiNo, bouguNo);
			} else {
				NotEditor.Debug.Log("■■■ addCharacter(). character_id = " + character_id + "(" + MasterData.character.data[character_id].name + "), posx = " + posx + ", posy = " + posy + ", bukiNo = " + bukiNo + ", bouguNo = " + bouguNo);

				// キャッシュが一杯なら最古をけす
				if (unitViewOne.Count >= kUnitViewOneMax) {
					// Eviction happens before the new entry is added, which keeps the count at or
					// below kUnitViewOneMax.
					_delOldest();
				}

				// Only the holder object is made here; OutgameUnitViewOne.Start spawns the actual
				// unit in later frames, so characterIdToUnitOne returns a null unitOne until then.
				GameObject _go = new GameObject();
				_go.name = "OutgameUnitViewOne_" + character_id;
				_go.transform.parent = this.outgameUnitView.transform;

				OutgameUnitViewOne _unitViewOne = _go.AddComponent<OutgameUnitViewOne>();
				_unitViewOne.character_id = character_id;
				_unitViewOne.posx = posx;
				_unitViewOne.posy = posy;
				_unitViewOne.isHideShadow = isHideShadow;
				_unitViewOne.bukiNo = bukiNo;
				_unitViewOne.bouguNo = bouguNo;
				// Shares the static counter with display(), so this entry counts as the most
				// recent one for eviction.
				_unitViewOne.unit_id = ++OutgameUnitViewOne.unitId;

				unitViewOne[character_id] = _unitViewOne;
			}
		}

		/// <summary>
		/// 武将を削除します。武将自体は削除します
		/// </summary>
		/// <param name="character_id"></param>
		public void delCharacter(int character_id) {
			// Drops any pending equipment request, then moves the display off-screen through
			// hide(); the entry and its unit stay cached.
			if (unitKisekae.ContainsKey(character_id)) {
				unitKisekae.Remove(character_id);
			}
			if (unitViewOne.ContainsKey(character_id)) {
				unitViewOne[character_id].hide();
			}
		}

		/// <summary>
		/// 描画優先順位のソートをします
		/// </summary>
		public void refreshPriority() {
			// Orders the displays by screen position and rewrites only their z. The key weighs y a
			// hundred times x, so y decides the order and x breaks ties within a row. addPos keeps
			// the keys distinct, since SortedDictionary.Add throws on a duplicate key. Example:
			// the first entry, at y -100 and x 50, gives (-10000 + 50) * 10 + 0.1 = -99499.9.
			// Every entry must already have its unitOne set.
			SortedDictionary<float, OutgameUnitViewOne> sortDic = new SortedDictionary<float, OutgameUnitViewOne>();
			float addPos = 0.1f;
			foreach (KeyValuePair<int, OutgameUnitViewOne> _char2 in unitViewOne) {
				OutgameUnitViewOne _unitViewOne = _char2.Value;
				Vector3 localPosition = _unitViewOne.unitOne.handleObj.transform.localPosition;
				float keyValue = ((localPosition.y * 100f) + localPosition.x) * 10f + addPos;
				
				addPos += 0.1f;
				sortDic.Add(keyValue, _unitViewOne);
			}

			// 表示優先順位
			float zpos = 0.1f;
			foreach (KeyValuePair<float, OutgameUnitViewOne> sortOne in sortDic) {
				OutgameUnitViewOne _unitViewOne = sortOne.Value;

				Transform _trans = _unitViewOne.unitOne.handleObj.transform;
				// The lowest key, meaning the lowest y, gets z 0.1, and each later entry gets 0.1
				// more.
				_trans.localPosition = new Vector3(_trans.localPosition.x, _trans.localPosition.y, zpos);
				zpos += 0.1f;
			}
		}

		/// <summary>
		/// 武将の位置を変更します
		/// </summary>
		/// <param name="character_id"></param>
		/// <param name="position"></param>
		/// <param name="localPosition"></param>
		public void setPosition(int character_id, Vector3 position, Vector3 localPosition) {
			// isIgnoreHide is true, so the isHideUnit flag is not checked and off-screen units can
			// be moved too.
			UnitOne _unitOne = characterIdToUnitOne(character_id, true);
			if (_unitOne) {
				Transform _unitObj = _unitOne.handleObj.transform;
				if (_unitObj) {
					// Sets the world position first, then adds localPosition as an offset in the
					// parent's space.
					_unitObj.position = position;
					_unitObj.localPosition += localPosition;
				}
			}
		}

		/// <summary>
		/// 武将のモーションを変えます
		/// </summary>
		/// <param name="character_id"></param>
		/// <param name="animeName"></param>
		public bool playAnime(int character_id, string animeName) {
			// Returns false when the character is not cached, its isHideUnit flag is set, its unit
			// is not yet found, or the unit's own playAnime fails.
			UnitOne _unitOne = characterIdToUnitOne(character_id);
			if (_unitOne) {
				if (_unitOne.playAnime(animeName)) {
					return true;
				} else {
					return false;
				}
			} else {
				return false;
			}
		}

		/// <summary>
		/// きせかえを試みます
		/// </summary>
		/// <param name="character_id"></param>
		/// <param name="bukiId"></param>
		/// <param name="bouguId"></param>
		public void setBukiBougu(int character_id, int bukiId, int bouguId) {
			// Only records the request, replacing any earlier one; the cached display's coroutine
			// applies it on a later frame.
			unitKisekae[character_id] = new int[] { bukiId, bouguId };
		}

		/// <summary>
		/// 指定武将が存在するかを確認しています
		/// </summary>
		/// <param name="character_id"></param>
		/// <returns></returns>
		public bool isExistUnit(int character_id) {
			// Because the flag is checked here, this is also false while isHideUnit is set or
			// before the unit has been found.
			UnitOne _UnitOne = characterIdToUnitOne(character_id);
			return _UnitOne != null ? true : false;
		}

		/// <summary>
		/// 描画した武将がゲーム内で表示しきっているのか
		/// </summary>
		/// <returns></returns>
		public bool isProcess() {
			// 初期化完了待ち
			if (!_isInitEnd) {
				return true;
			}

			{
				// Busy while any cached entry has no unit yet or its unit has not finished
				// initializing; isIgnoreHide is true, so off-screen entries count as well.
				foreach (KeyValuePair<int, OutgameUnitViewOne> charid in unitViewOne) {
					// 武将初期化完了待ち
					UnitOne unitOne = characterIdToUnitOne(charid.Key, true);
					if (unitOne == null || (unitOne != null && !unitOne.isInit)) {
						return true;
					}
				}
			}

			// キャッシュ内の武将でまだきせかえ中の武将あり
			foreach (KeyValuePair<int, OutgameUnitViewOne> charid in unitViewOne) {
				// A request for a character that is not cached does not block.
				if (unitKisekae.ContainsKey(charid.Key)) {
					// きせかえ中
					NotEditor.Debug.Log("isProcess(): きせかえ中");
					return true;
				}
			}

			// テクスチャの置き換え後の表示タイミング変更待ち
			if (UnitManager.Instance.texChangeCou > 0) {
				// Any texChangeCou above zero keeps both the sort and the slide-in waiting.
				NotEditor.Debug.Log("isProcess(): テクスチャの切替中");
				return true;
			}
			return false;
		}

		/// <summary>
		/// 武将のキーを指定し、対象武将のメソッド実行権を返します
		/// </summary>
		/// <param name="character_id"></param>
		/// <param name="isIgnoreHide"></param>
		/// <returns></returns>
		public UnitOne characterIdToUnitOne(int character_id, bool isIgnoreHide = false) {
			// Returns null for an unknown id and, unless isIgnoreHide is true, while the entry's
			// isHideUnit flag is set. Otherwise it returns unitOne, which stays null until the
			// display has found its unit.
			if (unitViewOne.ContainsKey(character_id)) {
				// 非表示中ならnullを返します
				if (!isIgnoreHide && unitViewOne[character_id].isHideUnit) {
					return null;
				} else {
					return unitViewOne[character_id].unitOne;
				}
			}
			return null;
		}
	}

}
