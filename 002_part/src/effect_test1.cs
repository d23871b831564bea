/*
 * Draws a column-based grid of IMGUI buttons, and each click clones one assigned effect prefab at
 * this object's own position and rotation, so the effects can be fired one at a time and watched
 * in the scene. OnGUI does all the work. Each button reads one public Transform field and passes
 * it to Instantiate, and there is no other state. The spawned clones are not kept, parented or
 * destroyed here, so how long each one lasts depends on the prefab itself.
 */
using UnityEngine;

[System.Serializable]
public class effect_test1 : MonoBehaviour {

	/// <summary>
	/// Each public Transform is a prefab slot filled in the Inspector, and exactly one button in
	/// OnGUI clones it. When adding or removing an effect, change the field and its button together
	/// and leave the other slots as they are.
	/// </summary>
	public Transform ef_player_attack;
	public Transform ef_enemy_attack;
	public Transform ef_player_skill;
	public Transform ef_deathbrow;
	public Transform ef_cutin;
	public Transform ef_ef_urawaza;
	public Transform ef_warning;
	public Transform ef_enemy_sin_01;
	public Transform ef_enemy_sin_02;
	public Transform ef_enemy_gi_01;
	public Transform ef_enemy_gi_02;
	public Transform ef_enemy_tai_01;
	public Transform ef_enemy_tai_02;
	public Transform ef_player_sin_01;
	public Transform ef_player_sin_02;
	public Transform ef_player_gi_01;
	public Transform ef_player_gi_02;
	public Transform ef_player_tai_01;
	public Transform ef_player_tai_02;
	public Transform txt_miss;
	public Transform ef_heal_s;
	public Transform ef_heal_l;
	public Transform ef_status_up;
	public Transform ef_status_down;
	public Transform ef_paralys;
	public Transform ef_poison;
	public Transform ef_blood;
	public Transform ef_cloud;
	public Transform ef_flash;
	public Transform ef_negative;
	public Transform ef_clear;
	public Transform ef_shield;
	public Transform ef_retry;
	public Transform ef_slash_s;
	public Transform ef_slash_l;
	public Transform ef_water_s;
	public Transform ef_water_l;
	public Transform ef_explosion_s;
	public Transform ef_explosion_l;
	public Transform ef_thunder_s;
	public Transform ef_thunder_l;
	public Transform ef_fire_s;
	public Transform ef_fire_l;
	public Transform ef_tornado_s;
	public Transform ef_tornado_l;
	public Transform ef_light_s;
	public Transform ef_light_l;
	public Transform ef_dark_s;
	public Transform ef_dark_l;
	public Transform ef_ef_rock_s;
	public Transform ef_ef_rock_l;
	public Transform ef_hit_01;
	public Transform ef_hit_02;

	// Use this for initialization
	public void Start () {
	
	}
	
	// Update is called once per frame
	public void Update () {
	
	}
	
	/// <summary>
	/// Unity can call OnGUI several times per frame, for layout, repaint and input events.
	/// GUI.Button returns true only while handling the mouse event for that button, so one click
	/// creates one clone, not one per call. The buttons are independent ifs, not else-ifs, and
	/// every button is drawn on every pass. The Rect positions are fixed screen pixels and ignore
	/// the screen size.
	/// </summary>
	public void OnGUI(){
		// The first column sits at x = 0, and every button is 150 by 40 pixels. Each following
		// button adds 40 to y, so the buttons touch without gaps. The 22nd button in this column
		// is at y = 840 and ends at y = 880, so on a window shorter than 880 pixels the lower
		// buttons in the first two columns fall off screen.
		if (GUI.Button (new Rect (0, 0, 150, 40), "味方攻撃開始"))
			Instantiate (ef_player_attack,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 40, 150, 40), "敵攻撃開始"))
			Instantiate (ef_enemy_attack,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 80, 150, 40), "特技発動"))
			Instantiate (ef_player_skill,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 120, 150, 40), "必殺技発動"))
			Instantiate (ef_deathbrow,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 160, 150, 40), "カットイン"))
			Instantiate (ef_cutin,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 200, 150, 40), "裏技発動"))
			Instantiate (ef_ef_urawaza,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 240, 150, 40), "ボス出現"))
			Instantiate (ef_warning,transform.position,transform.rotation);
		// From here the paired fields follow one pattern. The _01 field is spawned by the label
		// marked (小) and the _02 field by the label marked (大). Keep that order when adding a
		// pair.
		if (GUI.Button (new Rect (0, 280, 150, 40), "敵心攻撃（小）"))
			Instantiate (ef_enemy_sin_01,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 320, 150, 40), "敵心攻撃（大）"))
			Instantiate (ef_enemy_sin_02,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 360, 150, 40), "敵技攻撃（小）"))
			Instantiate (ef_enemy_gi_01,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 400, 150, 40), "敵技攻撃（大）"))
			Instantiate (ef_enemy_gi_02,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 440, 150, 40), "敵体攻撃（小）"))
			Instantiate (ef_enemy_tai_01,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 480, 150, 40), "敵体攻撃（大）"))
			Instantiate (ef_enemy_tai_02,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 520, 150, 40), "味方心攻撃（小）"))
			Instantiate (ef_player_sin_01,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 560, 150, 40), "味方心攻撃（大）"))
			Instantiate (ef_player_sin_02,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 600, 150, 40), "味方技攻撃（小）"))
			Instantiate (ef_player_gi_01,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 640, 150, 40), "味方技攻撃（大）"))
			Instantiate (ef_player_gi_02,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 680, 150, 40), "味方体攻撃（小）"))
			Instantiate (ef_player_tai_01,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 720, 150, 40), "味方体攻撃（大）"))
			Instantiate (ef_player_tai_02,transform.position,transform.rotation);
		// txt_miss is the only slot without the ef_ prefix, but it is spawned the same way as the
		// effect slots.
		if (GUI.Button (new Rect (0, 760, 150, 40), "回避"))
			Instantiate (txt_miss,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 800, 150, 40), "HP回復（小）"))
			Instantiate (ef_heal_s,transform.position,transform.rotation);
		if (GUI.Button (new Rect (0, 840, 150, 40), "HP回復（大）"))
			Instantiate (ef_heal_l,transform.position,transform.rotation);
		// The second column starts at x = 150, which equals the button width, so it sits flush
		// against the first column. It starts again at y = 0 and, like the first column, runs down
		// to y = 840.
		if (GUI.Button (new Rect (150, 0, 150, 40), "ステータスアップ"))
			Instantiate (ef_status_up,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 40, 150, 40), "ステータスダウン"))
			Instantiate (ef_status_down,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 80, 150, 40), "麻痺"))
			Instantiate (ef_paralys,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 120, 150, 40), "毒"))
			Instantiate (ef_poison,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 160, 150, 40), "出血"))
			Instantiate (ef_blood,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 200, 150, 40), "暗雲"))
			Instantiate (ef_cloud,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 240, 150, 40), "閃光"))
			Instantiate (ef_flash,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 280, 150, 40), "消極"))
			Instantiate (ef_negative,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 320, 150, 40), "状態異常"))
			Instantiate (ef_clear,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 360, 150, 40), "ガード"))
			Instantiate (ef_shield,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 400, 150, 40), "詰めなおし"))
			Instantiate (ef_retry,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 440, 150, 40), "斬撃系エフェクト（小）"))
			Instantiate (ef_slash_s,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 480, 150, 40), "斬撃系エフェクト（大）"))
			Instantiate (ef_slash_l,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 520, 150, 40), "水系エフェクト（小）"))
			Instantiate (ef_water_s,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 560, 150, 40), "水系エフェクト（大）"))
			Instantiate (ef_water_l,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 600, 150, 40), "爆発系スキル（小）"))
			Instantiate (ef_explosion_s,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 640, 150, 40), "爆発系スキル（大）"))
			Instantiate (ef_explosion_l,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 680, 150, 40), "電撃系スキル（小）"))
			Instantiate (ef_thunder_s,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 720, 150, 40), "電撃系スキル（大）"))
			Instantiate (ef_thunder_l,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 760, 150, 40), "火炎系スキル（小）"))
			Instantiate (ef_fire_s,transform.position,transform.rotation);
		if (GUI.Button (new Rect (150, 800, 150, 40), "火炎系スキル（大）"))
			Instantiate (ef_fire_l,transform.position,transform.rotation);
		// This is the last row of the second column (y = 840). Its large counterpart therefore
		// wraps to the top of the third column, so the small and large tornado buttons end up side
		// by side in different columns.
		if (GUI.Button (new Rect (150, 840, 150, 40), "風系スキル（小）"))
			Instantiate (ef_tornado_s,transform.position,transform.rotation);
		// The third column starts at x = 300, which is two button widths across. Only the first
		// nine rows are used, ending at y = 320.
		if (GUI.Button (new Rect (300, 0, 150, 40), "風系スキル（大）"))
			Instantiate (ef_tornado_l,transform.position,transform.rotation);
		if (GUI.Button (new Rect (300, 40, 150, 40), "光系エフェクト（小）"))
			Instantiate (ef_light_s,transform.position,transform.rotation);
		if (GUI.Button (new Rect (300, 80, 150, 40), "光系スキル（大）"))
			Instantiate (ef_light_l,transform.position,transform.rotation);
		if (GUI.Button (new Rect (300, 120, 150, 40), "闇系スキル（小）"))
			Instantiate (ef_dark_s,transform.position,transform.rotation);
		if (GUI.Button (new Rect (300, 160, 150, 40), "闇系スキル（大）"))
			Instantiate (ef_dark_l,transform.position,transform.rotation);
		// ef_ef_rock_s and ef_ef_rock_l keep their doubled prefix. Any rename here must also be
		// matched by the field names above, and the Inspector assignments must be checked again
		// afterwards.
		if (GUI.Button (new Rect (300, 200, 150, 40), "地震系スキル（小）"))
			Instantiate (ef_ef_rock_s,transform.position,transform.rotation);
		if (GUI.Button (new Rect (300, 240, 150, 40), "地震系スキル（大）"))
			Instantiate (ef_ef_rock_l,transform.position,transform.rotation);
		if (GUI.Button (new Rect (300, 280, 150, 40), "味方ヒットエフェクト"))
			Instantiate (ef_hit_01,transform.position,transform.rotation);
		// This is the final button, ending at y = 360 in the third column. A new button can go
		// below it at y = 360 in the same column without overlapping anything.
		if (GUI.Button (new Rect (300, 320, 150, 40), "敵ヒットエフェクト"))
			Instantiate (ef_hit_02,transform.position,transform.rotation);
	}
}
