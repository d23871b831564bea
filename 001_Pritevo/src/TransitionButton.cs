/*
 * Press calls the overridable SetPage, which by default makes MyPage current and closes subpages.
 */
using UnityEngine;
using MasterDataTable;

/// <summary>
/// 「画面遷移するボタン」の基底
/// デフォルトは MyPage 画面に遷移する。
/// </summary>
public class TransitionButton : MonoBehaviour {

	public void Press()
	{
		SetPage();
	}
	
	protected virtual void SetPage()
	{
		GameManager.cur_page = GameManager.PAGE.MYPAGE;
		GameManager.subpageIsOpen = false;
	}
}
