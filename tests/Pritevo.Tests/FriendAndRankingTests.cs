using System.Linq;
using GameServerStub;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Pritevo.Tests
{
	/// <summary>Jobs 22 (rankings) and 23 (friends), and the ranking rule they rest on.</summary>
	public class FriendAndRankingTests : HomeJobTest
	{
		[Fact]
		public void Job22_Rankings_CountryMenuStartLoadsCropRankingInCountryOrder()
		{
			Login(p => { p.shozoku_koku = 5; p.kouseki_point = 500000000; });
			OpenCountryMenu();

			Assert.Contains("/rank/get_kokudaka_ranking", Server.RequestPaths);
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, CountryMenu.countries.Select(c => c.id).ToArray());
			Country mine = CountryMenu.countries[4];
			Assert.Equal(1, mine.cropRanking);
			Assert.True(mine.cropPoint >= 500000000);
			Assert.True(mine.population >= 1);
		}

		// The achievement carousel asks the ranking of its centre country as it builds its nodes; CountryView gives competition
		// ranks to the server's list (equal points share a rank, the next one skips), stamps the asked country, puts the
		// player's own row last with the server's my_rank, and hangs the list, one row a player, under the centre node.
		[Fact]
		public void Job22_Rankings_AchievementRankingSharesRanksAndAppendsOwnRow()
		{
			CountryPlayers(7, 90000000, 90000000, 80000000);
			Login(p => { p.shozoku_koku = 7; p.kouseki_point = 1; });
			int asked = ServerCalls("/rank/get_kouseki_ranking");

			CountryView view = OpenAchievementRanking();
			Transform rows = view.nodes[1].rankingView.transform;

			Assert.Equal(asked + 1, ServerCalls("/rank/get_kouseki_ranking"));
			Assert.Equal(7, view.nodes[1].country.id);
			Assert.Equal(new[] { 1, 1, 3 }, CountryMenu.ranking.Take(3).Select(r => r.rank).ToArray());
			Assert.All(CountryMenu.ranking, r => Assert.Equal(7, r.playerData.shozoku_koku));
			CountryMenu.RankingInfo own = CountryMenu.ranking.Last();
			Assert.Equal(id, own.playerData.id);
			Assert.Equal(CountryMenu.my_rank, own.rank);
			Assert.True(own.rank > 3);
			Assert.Equal(CountryMenu.ranking.Select(r => r.playerData.name), Enumerable.Range(0, rows.childCount).Select(i => rows.GetChild(i).Find("PlayerName").GetComponent<UILabel>().text));
			Assert.True(rows.GetChild(rows.childCount - 1).Find("Line").GetComponent<UISprite>().enabled);
		}

		// The player shares the rank of the players on the same points: the server's my_rank is the competition rank the list shows.
		[Fact]
		public void Job22_Rankings_AchievementRankingTheOwnRowSharesTheRankOfEqualPoints()
		{
			CountryPlayers(2, 7000, 3000, 3000);
			Login(p => { p.shozoku_koku = 2; p.kouseki_point = 3000; });

			Transform rows = OpenAchievementRanking().nodes[1].rankingView.transform;

			Assert.Equal(2, CountryMenu.my_rank);
			Transform own = rows.GetChild(rows.childCount - 1).Find("Rank/Digit3");
			Assert.True(own.GetComponent<UISprite>().enabled);
			Assert.Equal("020_442ranking_rank2nd", own.GetComponent<UISprite>().spriteName);
		}

		[Fact]
		public void Job23_Friends_SearchRequestAcceptAndRemove()
		{
			int found = NewServerPlayer("検索相手");
			int asker = NewServerPlayer("申請者");
			Login();
			Ask("home/set_friend_request", "{\"id\":" + asker + ",\"player_id\":" + id + "}");
			FriendMenu menu = FriendMenuObject();

			// search: the found player is shown in the result window, and its node sends the request
			Run(menu, menu.StartFriendSearch(found));
			FriendNode node = OpenWindow().GetComponentInChildren<FriendNode>();
			Assert.NotNull(node);
			Assert.Equal("検索相手", node.transform.GetChild(4).GetComponent<UILabel>().text);
			node.SendRequest();
			RunUntil(() => WindowText() == "仲間の登録を行いました。");
			Assert.Contains(FriendIds(found, "friend_from"), x => x == id);

			// accept the request that came in
			Run(gm, cm.GetFriendInfo("default"));
			CorrespondenceManager.StFriend request = GameManager.m_player.friendRequest_box.Single();
			Assert.Equal(asker, request.player_id);
			gm.ManageFriendRequest(request, true);
			RunUntil(() => WindowText() == "仲間申請を承認しました。");
			Assert.True(menu.needUpdateFriendInfo);
			Assert.Contains(FriendIds(asker, "friend_now"), x => x == id);

			// remove the new friend from its node in the list
			Run(gm, cm.GetFriendInfo("default"));
			CorrespondenceManager.StFriend friend = GameManager.m_player.friendCurrent_box.Single();
			GameObject list = new GameObject("List");
			FriendNode listed = Object.Instantiate(friendNodePrefab, list.transform);
			listed.Init(friend, 0, FriendView.Mode.CurrentFriend);
			listed.RemoveRequest();
			RunUntil(() => GameManager.m_player.friendCurrent_box.Count == 0);
			Assert.Empty(FriendIds(asker, "friend_now"));
		}

		// A refusal sends agree=0: the request is gone on the server and no friendship is made.
		[Fact]
		public void Job23_Friends_DenyDropsTheRequestWithoutFriendship()
		{
			int asker = NewServerPlayer("断られる人");
			Login();
			Ask("home/set_friend_request", "{\"id\":" + asker + ",\"player_id\":" + id + "}");
			FriendMenuObject();
			Run(gm, cm.GetFriendInfo("default"));
			gm.ManageFriendRequest(GameManager.m_player.friendRequest_box.Single(), false);
			RunUntil(() => WindowText() == "仲間申請をお断りしました。");
			Assert.Empty(FriendIds(asker, "friend_now"));
			Assert.Empty(FriendIds(asker, "friend_to"));
		}

		FriendNode friendNodePrefab;

		static int[] FriendIds(int player, string list)
		{
			JObject info = Ask("home/get_friend_info", "{\"id\":" + player + "}");
			return info[list].Select(f => (int)f["player_id"]).ToArray();
		}

		/// <summary>Other players of a country, one a number of achievement points.</summary>
		static void CountryPlayers(int kuni, params int[] points)
		{
			foreach (int point in points)
			{
				Player other = Server.GetPlayer(NewServerPlayer("上位" + point));
				other.shozoku_koku = kuni;
				other.kouseki_point = point;
			}
		}

		/// <summary>The achievement carousel of the player's country, once its centre node shows the ranking rows.</summary>
		CountryView OpenAchievementRanking()
		{
			OpenCountryMenu();
			GameObject prefab = TestsA.CountryViewPrefab();
			Set(prefab.GetComponent<CountryView>(), "viewContainerPrefab", Prefab("test/ViewContainer").AddComponent<ViewContainer>().gameObject);
			Set(prefab.GetComponent<CountryView>(), "rankingViewPrefab", RankingViewPrefab());
			CountryView view = Object.Instantiate(prefab).GetComponent<CountryView>();
			view.Init("Achievement");
			RunUntil(() => view.nodes.Count == 3 && view.nodes[1].rankingView != null);
			RunUntil(() => view.nodes[1].rankingView.transform.childCount == CountryMenu.ranking.Count);
			return view;
		}

		/// <summary>
		/// The ranking list CountryView hangs under its centre node: its scroll view and grid, the arrow panel it puts beside
		/// itself and the row it copies (background, rank digits, card, name, war point, record, points, border, parts, country, round).
		/// </summary>
		GameObject RankingViewPrefab()
		{
			GameObject indicator = Prefab("test/RankingIndicator");
			Child(indicator, "ArrowButtonTop").AddComponent<UIButton>();
			Child(indicator, "ArrowButtonBottom").AddComponent<UIButton>();
			GameObject row = Prefab("test/RankingNode");
			Child(row, "BG").AddComponent<UISprite>();
			GameObject rank = Child(row, "Rank");
			for (int i = 0; i < 4; i++) Child(rank, "Digit" + i).AddComponent<UISprite>();
			Child(rank, "Number").AddComponent<UILabel>();
			CardImagePart(Child(row, "CardImage"));
			foreach (string label in new[] { "PlayerName", "WarPoint", "Record", "AchievementPoint" })
				Child(row, label).AddComponent<UILabel>();
			foreach (string sprite in new[] { "Line", "Score_parts", "Time_parts", "Country", "Round" })
				Child(row, sprite).AddComponent<UISprite>();
			row.AddComponent<RankingNode>();
			GameObject go = Prefab("test/RankingView");
			go.AddComponent<UIScrollView>();
			go.AddComponent<UIGrid>();
			RankingView view = go.AddComponent<RankingView>();
			Set(view, "rankingIndicator", indicator);
			Set(view, "m_node", row.transform);
			return go;
		}

		/// <summary>"FriendMenu" with its root, the confirm window and the friend node (icon, country, level, name, yes, no, friend mark, release).</summary>
		FriendMenu FriendMenuObject()
		{
			GameObject nodeGo = Prefab("test/FriendNode");
			Child(nodeGo, "Bg").AddComponent<UISprite>();
			CardImagePart(Child(nodeGo, "Icon"));
			Child(nodeGo, "Country").AddComponent<UISprite>();
			Child(nodeGo, "Level").AddComponent<UILabel>();
			Child(nodeGo, "Name").AddComponent<UILabel>();
			Child(nodeGo, "Yes");
			Child(nodeGo, "No");
			Child(nodeGo, "FriendIcon");
			Child(nodeGo, "Release");
			friendNodePrefab = nodeGo.AddComponent<FriendNode>();

			GameObject go = new GameObject("FriendMenu");
			Child(go, "Root");
			FriendMenu menu = go.AddComponent<FriendMenu>();
			Set(menu, "windowPrefab", windowPrefab.GetComponent<ConfirmWindow>());
			Set(menu, "friendNodePrefab", friendNodePrefab);
			Set(menu, "darkScreenPrefab", darkScreenPrefab);
			Set(gm, "friendMenu", menu);
			return menu;
		}
	}
}
