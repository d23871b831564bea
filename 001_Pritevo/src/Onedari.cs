/*
 * Holds one general's request state: the constructor picks a master-data entry, the properties
 * expose its dialogue lines and items, and Start, End and Reset move the mode between states. data
 * can end up null, either when no free entry exists or when the chosen entry has a zero
 * use_item_num, and the members that read data need it set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pritevo.MasterDataManager;

public class Onedari {
	public enum OnedariMode { None, Already, Starting, Success, Failure, Done }
	public OnedariMode mode;
	public CorrespondenceManager.OnedariStatus status;
	public General general;
	public bool done_today;
	public bool withRalmerex; // 榛名パワー使用フラグ。
	public MdOnedari data;
	public IEnumerator<string> m_serifu_start_split;
	public IEnumerator<string> m_serifu_ok_split;
	
	public Onedari(CorrespondenceManager.OnedariStatus status, General general) {
		this.status = status;
		this.general = general;
		this.done_today = status.done_today == 1;
		// Requests already done today start in Already, which Start leaves unchanged.
		this.mode = done_today ? OnedariMode.Already : OnedariMode.None;
		// Looks up by the general's unit_id with 0 and the cleared_id first; on no match it picks
		// at random among the entries found with 1.
		this.data = MasterData.onedari.Find(general.unit_data.unit_id, 0, status.cleared_id);
		if (this.data == null) {
			// イベントおねだりが見つからない場合、フリーおねだりから適当に返しとく。
			var onedariList = MasterData.onedari.FindAll(general.unit_data.unit_id, 1);
			if (onedariList.Count == 0) {
				Debug.LogWarning("フリーミッションが見つかりません。: " + general);
				return;
			}
			
			// Random.Range with int bounds excludes the upper bound, so a list of 3 gives n of 0,
			// 1 or 2.
			int n = Random.Range(0, onedariList.Count);
			Debug.LogWarningFormat("フリーミッションを選択: {0}/{1}", n, onedariList.Count);
			
			this.data = onedariList[n];
		}
		
		if (this.data.use_item_num == 0) {
			// おねだりアイテムが未定義なので消す。
			Debug.LogError("おねだりアイテムが未定義です。: " + this.data);
			this.data = null;
		}
	}
	
	public MdOnedari NextOnedari() {
		return data;
	}
	
	public bool OnedariOk(MdOnedari onedari) {
		// Succeeds when friendly is at least like, so equal values pass.
		bool ok = general.unit_data.friendly >= onedari.like;
		return ok;
	}

	public IEnumerator<string> serifu_start_split {
		get {
			// The split lines are cached on first read and the setter lets a caller store null to
			// start over. A missing line set returns a new empty enumerator each time without
			// caching, so the error is logged on every read. Callers must call MoveNext before
			// reading Current.
			if (m_serifu_start_split == null) {
				if (data.serifu_start == null || string.IsNullOrEmpty(data.serifu_start.serifu)) {
					Debug.LogError("セリフが見つかりません。: " + data.serifu_start);
					return new List<string>().GetEnumerator();
				}
				m_serifu_start_split = data.serifu_start.serifu.Split('\n').ToList().GetEnumerator();
			}
			return m_serifu_start_split;
		}
		set { m_serifu_start_split = value; }
	}
	
	public IEnumerator<string> serifu_ok_split {
		get {
			if (m_serifu_ok_split == null) {
				if (data.serifu_ok == null || string.IsNullOrEmpty(data.serifu_ok.serifu)) {
					Debug.LogError("セリフが見つかりません。: " + data.serifu_ok);
					return new List<string>().GetEnumerator();
				}
				m_serifu_ok_split = data.serifu_ok.serifu.Split('\n').ToList().GetEnumerator();
			}
			return m_serifu_ok_split;
		}
		set { m_serifu_ok_split = value; }
	}
	

	public Item use_item {
		get {
			// With withRalmerex set, item 601 replaces the entry's own use item.
			return withRalmerex ? new Item(601) : new Item(data.use_item_id);
		}
	}
	
	public Item reward_item {
		get {
			// reward_type 1 gives fixed item 601 and 3 gives reward_param1; 2 gives item -1 and
			// any other value item 0.
			switch (data.reward_type) {
			case 1: return new Item(601); // 榛名のかけら
			case 2: return new Item(-1);
			case 3: return new Item(data.reward_param1);
			default: return new Item(0);
			}
		}
	}
	
	public void Reset() {
		this.mode = done_today ? OnedariMode.Already : OnedariMode.None;
	}
	
	public void Start() {
		if (this.mode == OnedariMode.None) {
			this.mode = OnedariMode.Starting;
		}
	}
	
	public void End() {
		this.mode = OnedariMode.Done;
	}
	
	
	/// <summary>
	/// True for every mode from Start until End, including Success and Failure.
	/// </summary>
	public bool IsStarting {
		get { return this.mode == OnedariMode.Starting || this.mode == OnedariMode.Success || this.mode == OnedariMode.Failure; }
	}
	
	public override string ToString() {
		// The format indices are out of order, so the output reads done_today, friendly, status,
		// general.
		return string.Format("Onedari[実行済み={3}, 親密度={2}, {0}, {1}]", status, general, general.unit_data.friendly, this.done_today);
	}
}
