using UnityEngine;
using System;

/// <summary>
/// Open mailer.
/// </summary>
public class OpenMailer {
	/// <summary>
	/// 送信先のメールアドレス
	/// </summary>
	private const string MAIL_ADRESS_TO = "support@mailer.example";

	private const string NEW_LINE_STRING = "\n";
	
	/// <summary>
	/// 注意文
	/// </summary>
	private const string CAUTION_STATEMENT = 
		"---------以下の内容は変更せずに送信してください---------\n";
	
	///<summary>
	///本文
	///</summary>
	private const string MAIN_STATEMENT =
		"---------お問い合わせ内容を入力してください---------\n";
	

	/// <summary>
	/// Initializes a new instance of the <see cref="OpenMailer"/> class.
	/// </summary>
	/// <param name="playerID">Player ID.</param>
	public OpenMailer(int playerID) {
		//件名
		string subject = "戦国乙女 お問い合わせ[ID:" + playerID + "]";
		
		//デバイス
		string deviceName = SystemInfo.deviceModel;
		
		//本文
		string body =
			MAIN_STATEMENT
				+ NEW_LINE_STRING + NEW_LINE_STRING
				+ NEW_LINE_STRING + NEW_LINE_STRING
				+ CAUTION_STATEMENT
				+ NEW_LINE_STRING;
		
		body +=  "Device   : " + deviceName + NEW_LINE_STRING
			+  "OS       : "  + SystemInfo.operatingSystem + NEW_LINE_STRING
			+  "Language : " + Application.systemLanguage.ToString() + NEW_LINE_STRING;
		
		//メーラ
		body = Uri.EscapeDataString (body);
		subject = Uri.EscapeDataString (subject);
		Application.OpenURL ("mailto:" + MAIL_ADRESS_TO 
		                     + "?subject=" + subject
		                     + "&body="    + body);
	}
}
