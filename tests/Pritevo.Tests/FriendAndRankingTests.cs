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
			GameObject menu = new GameObject("CountryMenu");
			Child(menu, "Root");
			menu.AddComponent<CountryMenu>();
			EngineLoop.Step();
			RunUntil(() => !CountryMenu.loadingCountryData);

			Assert.Contains("/rank/get_kokudaka_ranking", Server.RequestPaths);
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, CountryMenu.countries.Select(c => c.id).ToArray());
			Country mine = CountryMenu.countries[4];
			Assert.Equal(1, mine.cropRanking);
			Assert.True(mine.cropPoint >= 500000000);
			Assert.True(mine.population >= 1);
		}

		// CountryView gives competition ranks to the server's list (equal points share a rank, the next one skips),
		// stamps the asked country, and puts the player's own row last with the server's my_rank.
		[Fact]
		public void Job22_Rankings_AchievementRankingSharesRanksAndAppendsOwnRow()
		{
			foreach (int points in new[] { 90000000, 90000000, 80000000 })
			{
				Player other = Server.GetPlayer(NewServerPlayer("上位" + points));
				other.shozoku_koku = 7;
				other.kouseki_point = points;
			}
			Login(p => { p.shozoku_koku = 7; p.kouseki_point = 1; });
			GameObject go = new GameObject("CountryView");
			go.SetActive(false);
			CountryView view = go.AddComponent<CountryView>();
			CorrespondenceManager.KousekiRanking req = new CorrespondenceManager.KousekiRanking();
			req.id = id;
			req.kuni_id = 7;
			bool done = false;
			// the reply fills the ranking, then the view hangs its (unbuilt) ranking list under the centre node
			cm.StartCoroutine(cm.GetKousekiRanking(req, res => { try { view.ReceiveResult_GetAchievementRanking(res); } finally { done = true; } }));
			RunUntil(() => done);

			Assert.Equal(new[] { 1, 1, 3 }, CountryMenu.ranking.Take(3).Select(r => r.rank).ToArray());
			Assert.All(CountryMenu.ranking, r => Assert.Equal(7, r.playerData.shozoku_koku));
			CountryMenu.RankingInfo own = CountryMenu.ranking.Last();
			Assert.Equal(id, own.playerData.id);
			Assert.Equal(CountryMenu.my_rank, own.rank);
			Assert.True(own.rank > 3);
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
