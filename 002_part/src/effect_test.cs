/*
 * Draws a grid of immediate-mode buttons over the screen, and each click clones one assigned
 * prefab at this object's current position and rotation. The prefabs come from the public
 * Transform fields, set in the Inspector, and OnGUI ties each fixed screen rectangle to one field.
 * No state is shared and no call order is needed: every click makes one new, independent instance
 * that this script never tracks or removes.
 */
using System;
using UnityEngine;

[Serializable]
public class effect_test : MonoBehaviour
{
	/// <summary>
	/// Each field defaults to null, and Instantiate throws when given a null original. A field must
	/// be filled before its button is pressed, or that click raises an error and the rest of that
	/// OnGUI pass is skipped.
	/// </summary>
	public Transform ef_player_attack = null;
	public Transform ef_enemy_attack = null;
	public Transform ef_player_skill = null;
	public Transform ef_deathbrow = null;
	public Transform ef_cutin = null;
	public Transform ef_ef_urawaza = null;
	public Transform ef_warning = null;
	public Transform ef_enemy_sin_01 = null;
	public Transform ef_enemy_sin_02 = null;
	public Transform ef_enemy_gi_01 = null;
	public Transform ef_enemy_gi_02 = null;
	public Transform ef_enemy_tai_01 = null;
	public Transform ef_enemy_tai_02 = null;
	public Transform ef_player_sin_01 = null;
	public Transform ef_player_sin_02 = null;
	public Transform ef_player_gi_01 = null;
	public Transform ef_player_gi_02 = null;
	public Transform ef_player_tai_01 = null;
	public Transform ef_player_tai_02 = null;
	public Transform txt_miss = null;
	public Transform ef_heal_s = null;
	public Transform ef_heal_l = null;
	public Transform ef_status_up = null;
	public Transform ef_status_down = null;
	public Transform ef_paralys = null;
	public Transform ef_poison = null;
	public Transform ef_blood = null;
	public Transform ef_cloud = null;
	public Transform ef_flash = null;
	public Transform ef_negative = null;
	public Transform ef_clear = null;
	public Transform ef_shield = null;
	public Transform ef_retry = null;
	public Transform ef_slash_s = null;
	public Transform ef_slash_l = null;
	public Transform ef_water_s = null;
	public Transform ef_water_l = null;
	public Transform ef_explosion_s = null;
	public Transform ef_explosion_l = null;
	public Transform ef_thunder_s = null;
	public Transform ef_thunder_l = null;
	public Transform ef_fire_s = null;
	public Transform ef_fire_l = null;
	public Transform ef_tornado_s = null;
	public Transform ef_tornado_l = null;
	public Transform ef_light_s = null;
	public Transform ef_light_l = null;
	public Transform ef_dark_s = null;
	public Transform ef_dark_l = null;
	public Transform ef_ef_rock_s = null;
	public Transform ef_ef_rock_l = null;
	public Transform ef_hit_01 = null;
	public Transform ef_hit_02 = null;
	public virtual void Start()
	{
	}
	public virtual void Update()
	{
	}
	/// <summary>
	/// Unity can call this several times per frame, once per GUI event such as layout, repaint and
	/// mouse input. GUI.Button returns true only while handling a mouse release on its own
	/// rectangle, so one click spawns one instance however often the method runs.
	/// </summary>
	public virtual void OnGUI()
	{
		// First column at x 0. Each button is 150 by 40 pixels in screen space measured from the
		// top-left, and y steps by 40, so button n sits at y = 40n: the thirteenth, at y 480,
		// reaches down to y 520. No two rectangles overlap, so the order of these checks does not
		// change which prefab a click spawns.
		if(GUI.Button(new Rect(0,0,150,40),"味方攻撃開始")) Instantiate(ef_player_attack,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,40,150,40),"敵攻撃開始")) Instantiate(ef_enemy_attack,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,80,150,40),"特技発動")) Instantiate(ef_player_skill,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,120,150,40),"必殺技発動")) Instantiate(ef_deathbrow,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,160,150,40),"カットイン")) Instantiate(ef_cutin,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,200,150,40),"裏技発動")) Instantiate(ef_ef_urawaza,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,240,150,40),"ボス出現")) Instantiate(ef_warning,transform.position,transform.rotation);
		// Buttons come in pairs from here: the 01 prefab is wired to the small label and the 02
		// prefab to the large one.
		if(GUI.Button(new Rect(0,280,150,40),"敵心攻撃（小）")) Instantiate(ef_enemy_sin_01,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,320,150,40),"敵心攻撃（大）")) Instantiate(ef_enemy_sin_02,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,360,150,40),"敵技攻撃（小）")) Instantiate(ef_enemy_gi_01,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,400,150,40),"敵技攻撃（大）")) Instantiate(ef_enemy_gi_02,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,440,150,40),"敵体攻撃（小）")) Instantiate(ef_enemy_tai_01,transform.position,transform.rotation);
		if(GUI.Button(new Rect(0,480,150,40),"敵体攻撃（大）")) Instantiate(ef_enemy_tai_02,transform.position,transform.rotation);
		// The second column at x 150 sits flush against the first, which ends at x 150.
		if(GUI.Button(new Rect(150,0,150,40),"味方心攻撃（小）")) Instantiate(ef_player_sin_01,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,40,150,40),"味方心攻撃（大）")) Instantiate(ef_player_sin_02,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,80,150,40),"味方技攻撃（小）")) Instantiate(ef_player_gi_01,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,120,150,40),"味方技攻撃（大）")) Instantiate(ef_player_gi_02,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,160,150,40),"味方体攻撃（小）")) Instantiate(ef_player_tai_01,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,200,150,40),"味方体攻撃（大）")) Instantiate(ef_player_tai_02,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,240,150,40),"回避")) Instantiate(txt_miss,transform.position,transform.rotation);
		// Heal, status and ailment effects follow, with the small and large labels on the _s and
		// _l fields.
		if(GUI.Button(new Rect(150,280,150,40),"HP回復（小）")) Instantiate(ef_heal_s,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,320,150,40),"HP回復（大）")) Instantiate(ef_heal_l,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,360,150,40),"ステータスアップ")) Instantiate(ef_status_up,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,400,150,40),"ステータスダウン")) Instantiate(ef_status_down,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,440,150,40),"麻痺")) Instantiate(ef_paralys,transform.position,transform.rotation);
		if(GUI.Button(new Rect(150,480,150,40),"毒")) Instantiate(ef_poison,transform.position,transform.rotation);
		// The third column starts at x 650, leaving x 300 to 650 empty. The full grid needs a
		// screen at least 950 pixels wide and 520 tall, or the right-hand columns or the bottom
		// row fall off screen and cannot be clicked.
		if(GUI.Button(new Rect(650,0,150,40),"出血")) Instantiate(ef_blood,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,40,150,40),"暗雲")) Instantiate(ef_cloud,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,80,150,40),"閃光")) Instantiate(ef_flash,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,120,150,40),"消極")) Instantiate(ef_negative,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,160,150,40),"状態異常")) Instantiate(ef_clear,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,200,150,40),"ガード")) Instantiate(ef_shield,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,240,150,40),"詰めなおし")) Instantiate(ef_retry,transform.position,transform.rotation);
		// The _s and _l suffixes of the element prefab fields line up with the small and large
		// labels.
		if(GUI.Button(new Rect(650,280,150,40),"斬撃系エフェクト（小）")) Instantiate(ef_slash_s,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,320,150,40),"斬撃系エフェクト（大）")) Instantiate(ef_slash_l,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,360,150,40),"水系エフェクト（小）")) Instantiate(ef_water_s,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,400,150,40),"水系エフェクト（大）")) Instantiate(ef_water_l,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,440,150,40),"爆発系スキル（小）")) Instantiate(ef_explosion_s,transform.position,transform.rotation);
		if(GUI.Button(new Rect(650,480,150,40),"爆発系スキル（大）")) Instantiate(ef_explosion_l,transform.position,transform.rotation);
		// The fourth column at x 800 sits directly right of the third, which ends at x 800.
		if(GUI.Button(new Rect(800,0,150,40),"電撃系スキル（小）")) Instantiate(ef_thunder_s,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,40,150,40),"電撃系スキル（大）")) Instantiate(ef_thunder_l,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,80,150,40),"火炎系スキル（小）")) Instantiate(ef_fire_s,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,120,150,40),"火炎系スキル（大）")) Instantiate(ef_fire_l,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,160,150,40),"風系スキル（小）")) Instantiate(ef_tornado_s,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,200,150,40),"風系スキル（大）")) Instantiate(ef_tornado_l,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,240,150,40),"光系エフェクト（小）")) Instantiate(ef_light_s,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,280,150,40),"光系スキル（大）")) Instantiate(ef_light_l,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,320,150,40),"闇系スキル（小）")) Instantiate(ef_dark_s,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,360,150,40),"闇系スキル（大）")) Instantiate(ef_dark_l,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,400,150,40),"地震系スキル（小）")) Instantiate(ef_ef_rock_s,transform.position,transform.rotation);
		if(GUI.Button(new Rect(800,440,150,40),"地震系スキル（大）")) Instantiate(ef_ef_rock_l,transform.position,transform.rotation);
		// This last button sits at y 480, the same bottom row as the other three columns, so every
		// column holds 13 buttons.
		if(GUI.Button(new Rect(800,480,150,40),"味方ヒットエフェクト")) Instantiate(ef_hit_01,transform.position,transform.rotation);
	}
}
