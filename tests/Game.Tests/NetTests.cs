using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using game;
using game.common;
using game.data;
using game.net;
using game.net.api;
using game.save;
using game.util.gzip;
using game.util.json;
using lib.net;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// [net]: the API client (WebAPI, the api classes, Connector) against the server stand-in,
	// driven on the engine's frames the way Title joins them.
	public class NetTests
	{
		/// <summary>
		/// What one connect answered: the success or failure callback's values.
		/// </summary>
		class Reply
		{
			/// <summary>
			/// Stays false when the failure callback answered, so a test can tell the two apart.
			/// </summary>
			public bool ok;
			public int code;
			public string error;
			public Dictionary<string, object> result;
		}

		/// <summary>
		/// A fresh engine and save, the Connector made as Splash makes it and started on a frame,
		/// and an empty save as Title's onStart gives a first launch.
		/// </summary>
		static void start()
		{
			GC.KeepAlive(GameRun.server);
			World.fresh();
			Connector.create();
			Engine.frame();
			ISingleton<SaveData>.instance().initialize();
			// No session key until handshake stores one, so the first calls go out unkeyed.
			Constant.kWebCryptoKey = null;
			Constant.k = string.Empty;
		}

		static Reply send(WebAPI api)
		{
			Reply reply = null;
			// Exactly one of the two callbacks fills reply; the raw body of a success is dropped.
			api.connect(Constant.Net.kAPIURL, null,
				(code, result, raw) => reply = new Reply { ok = true, code = code, result = result },
				(code, error, result) => reply = new Reply { code = code, error = error, result = result });
			// Pumps engine frames until a callback has answered, within a limit of 10.
			Assert.True(GameRun.until(() => reply != null, 10), "no reply");
			return reply;
		}

		/// <summary>
		/// Title.connectCreateUserImpl: unkeyed, the ids kept in the save.
		/// </summary>
		static global::server.UserData createUser()
		{
			Constant.kWebCryptoKey = null;
			var api = new WebAPI();
			var user = new User(api);
			var nonce = user.createUser(new User.CreateUserParameter("名も無き冒険者", "Android"));
			var reply = send(api);
			Assert.True(reply.ok, reply.error);
			// The reply is read by method name from the api object, and the nonce must come back
			// unchanged.
			var ret = user.result("createUser");
			Assert.Equal(nonce, ret["nonce"] as string);
			// handshake later sends fullUnique as the UUID, so both ids must be saved first.
			ISingleton<SaveData>.instance().unique = ret["userid"] as string;
			ISingleton<SaveData>.instance().fullUnique = ret["unique"] as string;
			// The server's own record of the new user, which tests compare with what the client
			// parsed.
			return GameRun.server.state.users[ret["userid"] as string];
		}

		/// <summary>
		/// Title.handshake and handshake2 through the Connector: the token, then the session reply
		/// (gzipped JSON) whose key keys the later calls. Gives the reply's session id and key.
		/// </summary>
		static string[] handshake()
		{
			var nonce = new byte[24];
			new System.Random().NextBytes(nonce);
			for (int i = 0; i < nonce.Length; ++i) {
				// Keeps each byte below 128, so a drawn 200 becomes 72.
				nonce[i] = (byte)(nonce[i] % 128);
			}
			string token = null;
			// The handshake reply's body is taken whole as the token.
			require(Constant.Net.kHandshakeURL, nonce, www => token = Encoding.UTF8.GetString(www.bytes));
			Assert.True(GameRun.until(() => token != null, 10), "no handshake reply");

			var json = new JsonObject();
			json.put("UUID", new StringObject(ISingleton<SaveData>.instance().fullUnique));
			json.put("nativeToken", new StringObject(token));
			json.put("deviceType", new NumberObject(2));
			string[] session = null;
			require(Constant.Net.kSessionURL, Encoding.UTF8.GetBytes(json.ToString()), www => {
				// Header names and values are trimmed and lower-cased before comparing, and 0x1f
				// is the first byte of a gzip stream, so both the header and the body must show
				// gzip.
				var gzip = www.responseHeaders.Any(o => o.Key.Trim().ToLower() == "content-encoding" && o.Value.Trim().ToLower() == "gzip");
				Assert.True(gzip && www.bytes[0] == 0x1f, "session reply not gzipped");
				var data = Json.parse(Encoding.UTF8.GetString(GZip.decompress(www.bytes)));
				// Index 0 is the session id and index 1 the key, and callers rely on that order.
				session = new[] {
					data.findAtRoot("nativeSessionId").toStringType().value().Trim(),
					data.findAtRoot("sharedSecurityKey").toStringType().value().Trim(),
				};
			});
			Assert.True(GameRun.until(() => session != null, 10), "no session reply");
			// From here on every WebAPI call is keyed with the server's session key.
			Constant.kWebCryptoKey = session[1];
			return session;
		}

		static void require(string url, byte[] body, Action<WWW> onComplete)
		{
			var data = new Connector.ConnectionRequireData();
			data.url = url;
			data.body = body;
			data.onComplete = www => onComplete(www);
			// Any transport error fails the test at once and names the URL.
			data.onError = www => Assert.Fail(url + ": " + www.error);
			Connector.instance().require(data);
		}

		[Fact]
		public void SessionReplyGivesTheServersSessionOfTheUser()
		{
			start();
			var u = createUser();
			var session = handshake();
			// The newest session on the server must be the one this handshake opened.
			var s = u.sessions.Last();
			Assert.Equal(s.sessionId, session[0]);
			Assert.Equal(s.key, session[1]);
			Assert.Equal(u.fullUnique, s.fullUnique);
		}

		[Fact]
		public void TitleBootBatchFillsMasterAndPlayerFromTheServer()
		{
			start();
			var u = createUser();
			var session = handshake();
			// The tutorial's end gives the user its dolls and party.
			var init = new WebAPI();
			// Gives the user the dolls and party that the later checks count; without it the unit
			// list could be empty.
			new User(init).initializeUser(1);
			Assert.True(send(init).ok);

			// The calls of Title.connectGetDefine, in its order, on one WebAPI.
			var api = new WebAPI();
			var user = new User(api);
			var define = new Define(api);
			var unit = new game.net.api.Unit(api);
			var weapon = new game.net.api.Weapon(api);
			var material = new game.net.api.Material(api);
			var item = new Item(api);
			var deck = new Deck(api);
			var quest = new Quest(api);
			var summon = new SummonBeast(api);
			var gacha = new Gacha(api);
			// Sends the client's cached versions, so the server answers each table against them.
			var v = ISingleton<DefineCache>.instance().versions;
			user.login(session[0]);
			user.getEnergy();
			user.getExperience();
			user.getMoney();
			user.getFriendPoint();
			user.getBattlePoint();
			quest.getProgresses();
			define.get(new Dictionary<string, int> {
				{ "Weapons", v.weapons }, { "Units", v.units }, { "Enemies", v.enemies }, { "ActiveSkills", v.activeSkills },
				{ "PassiveSkills", v.passiveSkills }, { "SpecialBlows", v.specialBlows }, { "EnemyAIs", v.enemyAIs },
				{ "EnemysParts", v.enemysParts }, { "Items", v.items }, { "Materials", v.materials }, { "Summons", v.summons },
				{ "EnemyAnger", v.angers }, { "Backgrounds", v.background }, { "Gachas", v.gachas },
			});
			define.getExperienceTable(0);
			define.getQuestDataFragment(ISingleton<DefineQuestFragmentCache>.instance().version, new[] { "questworlds", "questareas", "quests" });
			define.getSubQuestDataFragment(ISingleton<DefineSubQuestFragmentCache>.instance().version, new[] { "questworlds", "questareas", "quests" });
			define.getShrineData(v.shrines);
			define.getMissionData(v.missions);
			define.getBannerData(v.banners);
			define.getShopData(v.shops);
			weapon.getList();
			unit.getList();
			deck.getDecks();
			summon.getList();
			material.getList();
			gacha.getList();
			item.getList();
			// Every call queued above goes out in one request and comes back in one reply.
			var reply = send(api);
			Assert.True(reply.ok, reply.error);
			Assert.Equal(200, reply.code);

			// Title's parse, in its order.
			float progress = 0;
			// MasterParam is filled before PlayerParam, since the player's rows refer to master
			// rows.
			MasterParam.instance().masterConnect(reply.result, ref progress);
			ExperienceTables.build(define.result("getExperienceTable"));
			MasterParam.instance().setQuestDataFragment(define.result("getQuestDataFragment"));
			MasterParam.instance().setSubQuestDataFragment(define.result("getSubQuestDataFragment"));
			MasterParam.instance().setShrineData(define.result("getShrineData"));
			MasterParam.instance().setMissionData(define.result("getMissionData"));
			MasterParam.instance().setBannerData(define.result("getBannerData"));
			var player = PlayerParam.instance();
			player.setup();
			player.setupLoginData(user.result("login"));
			player.setupWeapons(weapon.result("getList"));
			player.setupUnits(unit.result("getList"));
			player.setupParties(deck.result("getDecks"));
			player.setExperience(user.result("getExperience"));
			player.setMoney(user.result("getMoney"));
			player.setFriendPoint(user.result("getFriendPoint"));
			player.setupSummonBeast(summon.result("getList"));
			player.setupMaterials(material.result("getList"));
			player.setupItems(item.result("getList"));
			player.setupGachaItemData(gacha.result("getList"));
			ISingleton<QuestProgress>.instance().setup(quest.result("getProgresses"));
			player.setAP(user.result("getEnergy"));

			// Guards the doll comparison below, which would pass trivially on two empty lists.
			Assert.NotEmpty(u.units);
			Assert.Equal(u.name, user.result("login")["name"] as string);
			Assert.Equal(u.money, player.GetMoney());
			Assert.Equal(u.units.Select(o => o.id).OrderBy(o => o), player.GetDolls().Select(o => o.id).OrderBy(o => o));
			Assert.Equal(u.decks.Count, player.GetParties().Count);
			Assert.Equal(u.materials[11], player.GetMaterialAmount(11));
		}

		[Fact]
		public void GachaDrawWithTooFewCrystalsReachesOnErrorWithItsCode()
		{
			start();
			var u = createUser();
			handshake();
			var begin = new WebAPI();
			var gacha = new Gacha(begin);
			// begin returns the nonce "n" that the draw must echo.
			gacha.begin();
			Assert.True(send(begin).ok);
			var nonce = gacha.result("begin")["n"] as string;

			// A new user's crystals wait in the mailbox, so a crystal draw is refused.
			var draw = new WebAPI();
			new Gacha(draw).doGacha(nonce, 1);
			var reply = send(draw);
			Assert.False(reply.ok);
			// Besides the code, the error text must match the client's own table entry for 402.
			Assert.Equal(402, reply.code);
			Assert.Equal(Gacha.getErrorData[402], reply.error);
			// The refused draw gave the user no units.
			Assert.Empty(u.units);
		}

		[Fact]
		public void SecondInviteCodeReachesOnErrorWithTheFirstInResult()
		{
			start();
			createUser();
			handshake();
			var npc = GameRun.server.state.users.Values.First(o => o.isNpc).id;
			var first = new WebAPI();
			new Friend(first).inputCode(npc);
			// The first code is accepted, so the second one is a repeat.
			Assert.True(send(first).ok);

			var again = new WebAPI();
			new Friend(again).inputCode(npc);
			var reply = send(again);
			Assert.False(reply.ok);
			Assert.Equal(409, reply.code);
			// The failure callback still carries a result, and its Friend section holds the first
			// code.
			Assert.Equal(npc, WebAPI.apiOf(reply.result, "Friend", "inputInviteCode")["u"] as string);
		}

		[Fact]
		public void KeyedCallWithoutTheSessionKeyFailsWithTheHttpStatus()
		{
			start();
			createUser();
			// No handshake: the user's id goes with a key the server never gave.
			Constant.kWebCryptoKey = "not-a-session-key";
			var api = new WebAPI();
			new User(api).getMoney();
			var reply = send(api);
			Assert.False(reply.ok);
			Assert.Equal(401, reply.code);
			// No body is parsed, so only the status reaches the failure callback.
			Assert.Null(reply.result);
		}
	}
}
