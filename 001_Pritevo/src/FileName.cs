/*
 * Static lookup tables that map logical sound names to audio asset names: se for sound effects,
 * bgm for music, and a private situation table that GetVoiceFileStr uses to build voice file names
 * from a unit id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Pritevo.Utility;

///<summary>
///*SEとかを再生するとき、文字列を扱うと何か嫌だとかなんとか…
///*mp3の文字列かな。
///*SetSEFlatとかってやってたけど再生するやつはひとつぐらいにして残りのものは予めシーンのなかに入らないようにしとく
///*音声ファイル名のアツマリ
///*現状は、SEとVoiceがあります。
///</summary>
public static class FileName
{
	/// <summary>
	/// Keys are the names callers pass; values are SE asset names, some sharing one number with a
	/// suffix, as SE_1022_1 and SE_1022_2 do.
	/// </summary>
	public static Dictionary<string,string> se = new Dictionary<string,string>()
	{
		{"accept","SE_5001"},
		{"cancel","SE_5002"},
		{"title","SE_1001"},
		{"startQuest","SE_1002"},
		{"acceptQuest","SE_1003"},
		{"selectQuest","SE_1004"},
		{"startWar","SE_1005"},
		{"startSearch","SE_1006"},
		{"resultSearch","SE_1007"},
		{"resultSearch_gingle1","SE_1008"},
		{"resultSearch_gingle2","SE_1009"},
		{"selectCountry","SE_1010"},
		{"acceptEquipment","SE_1011"},
		{"getCursed","SE_1012"},
		{"winWar","SE_1013"},
		{"loseWar","SE_1014"},
		{"acceptDeck","SE_1015"},
		{"useAdjust","SE_1016"},
		{"useMasterShip","SE_1017"},
		{"setRalmerex","SE_1018"},
		{"breakCurse","SE_1019"},
		{"estimate","SE_1020"},
		{"getHihou","SE_1021"},
		{"openDoor","SE_1022_1"},
		{"flashMirror","SE_1022_2"},
		{"appearChara","SE_1023_1"},
		{"resonance","SE_1023_2"},
		{"showRarity","SE_1024"},
		{"chooseMvp","SE_1027"},
		{"decideMvp","SE_1028"},
		{"showQuestReward","SE_1029"},
		{"rankUp","SE_1030"},
		{"beep","SE_1034"},
		{"sellItem","SE_1035"},
		{"convItem","SE_1036"},
		{"tokuseiUp","SE_1038"},
	};

	/// <summary>
	/// Both the empty situation and goToIngame map to voice index 1.
	/// </summary>
	static Dictionary<string,int> situationStrToVoiceIndex = new Dictionary<string,int>(){
		{"",1},
		{"goToIngame",1},
		{"gacha",10},
		{"mvp1",11},
		{"mvp2",12},
		{"cong",13},
		{"clap",14},
		{"abuse",15},
		{"home1",16},
		{"home2",17},
		{"homeLv1",18},
		{"homeLv2",19},
		{"homeLv3",20}
	};

	public static Dictionary<string,string> bgm = new Dictionary<string,string>()
	{
		{"default","BGM_0001"},
		{"result","BGM_0006"},
		{"tutorial","BGM_0007"},
		{"gacha10","BGM_0008"},
	};

	/// <summary>
	/// Gets the voice file string.
	/// </summary>
	/// <returns>The voice file string.</returns>
	/// <param name="situation">武将ボイスの状況.</param>
	/// <param name="unit_id">武将のunit id.</param>
	public static string GetVoiceFileStr(string situation , int unit_id)
	{
		string voiceStr = "voice";

		int i = 1;

		//武将ボイスの状況→ボイスのidを取得する
		i = situationStrToVoiceIndex[situation];

		//格納した整数のフォーマットを変える
		string str = voiceStr +  String.Format("{0:D3}", unit_id) + "_" + String.Format("{0:D3}", i);

		return str;
	}
}
