/*
 * Queues requests for the server's User service and reads their replies. Each request method
 * passes api_.add the service name kName, a wire method name and a dictionary of parameters.
 * result(method) then looks up the reply for that method through api_.resultOf. Only createUser
 * returns a value: the nonce it put in the request. getErrorData exposes a fixed table from status
 * code to message text.
 */
using System;
using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// The player's account: creation, login, energy, money, experience, name and settings.
	/// </summary>
	public class User
	{
		/// <summary>
		/// Every request and every result lookup in this class passes this service name to WebAPI,
		/// so the two sides always agree.
		/// </summary>
		private const string kName = "User";

		/// <summary>
		/// One static dictionary shared by all callers. getErrorData returns this same instance, so
		/// a caller that edits it changes it for every other caller.
		/// </summary>
		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "入力内容が正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 402, "神晶石が不足しています。" },
			{ 404, "ユーザー情報が見つかりません。" },
			{ 409, "既に設定済みです。" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		/// <summary>
		/// What createUser registers.
		/// </summary>
		public class CreateUserParameter
		{
			/// <summary>
			/// Set only by the constructor and copied into the createUser request as given; a null
			/// name or platform is sent as a null value.
			/// </summary>
			public readonly string name;
			public readonly string platform;

			public CreateUserParameter(string name, string platform)
			{
				this.name     = name;
				this.platform = platform;
			}
		}

		private readonly WebAPI api_;

		public User(WebAPI api)
		{
			api_ = api;
		}

		/// <summary>
		/// Pass the wire method name, not the C# name. For example, after setBirthDay the reply is
		/// read with "setAge".
		/// </summary>
		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		/// <summary>
		/// Returns the nonce sent; the reply carries it back.
		/// </summary>
		public string createUser(CreateUserParameter parameter)
		{
			// The "N" format gives 32 hex digits without hyphens. Each call makes a new value, so
			// two createUser calls send different nonces.
			var nonce = Guid.NewGuid().ToString("N");
			api_.add(kName, "createUser", new Dictionary<string, object> {
				{ "name", parameter.name },
				{ "platform", parameter.platform },
				{ "nonce", nonce },
			});

			return nonce;
		}

		public void login(string token)
		{
			api_.add(kName, "login", new Dictionary<string, object> { { "token", token } });
		}

		public void initializeUser(int mikoId)
		{
			api_.add(kName, "initializeUser", new Dictionary<string, object> { { "mikoId", mikoId } });
		}

		public void changeName(string name)
		{
			api_.add(kName, "changeName", new Dictionary<string, object> { { "name", name } });
		}

		public void setNotificationId(string notificationId)
		{
			api_.add(kName, "setNotificationId", new Dictionary<string, object> { { "notificationId", notificationId } });
		}

		public void getAgeLimit()
		{
			api_.add(kName, "getAgeLimit", new Dictionary<string, object>());
		}

		/// <summary>
		/// Sent as "setAge".
		/// </summary>
		public void setBirthDay(int year, int month)
		{
			api_.add(kName, "setAge", new Dictionary<string, object> {
				{ "year", year },
				{ "month", month },
			});
		}

		public void getEnergy()
		{
			api_.add(kName, "getEnergy", new Dictionary<string, object>());
		}

		/// <summary>
		/// The amount is sent unchecked, so zero or a negative value goes to the server as is;
		/// addMoney, useMoney, addExperience and recoverBattlePoint do the same.
		/// </summary>
		public void useEnergy(int amount)
		{
			api_.add(kName, "useEnergy", new Dictionary<string, object> { { "amount", amount } });
		}

		public void recoverEnergy()
		{
			api_.add(kName, "recoverEnergy", new Dictionary<string, object>());
		}

		public void getBattlePoint()
		{
			api_.add(kName, "getBattlePoint", new Dictionary<string, object>());
		}

		public void recoverBattlePoint(int amount)
		{
			api_.add(kName, "recoverBattlePoint", new Dictionary<string, object> { { "amount", amount } });
		}

		public void getExperience()
		{
			api_.add(kName, "getExperience", new Dictionary<string, object>());
		}

		public void addExperience(int amount)
		{
			api_.add(kName, "addExperience", new Dictionary<string, object> { { "amount", amount } });
		}

		public void getMoney()
		{
			api_.add(kName, "getMoney", new Dictionary<string, object>());
		}

		public void addMoney(int amount)
		{
			api_.add(kName, "addMoney", new Dictionary<string, object> { { "amount", amount } });
		}

		public void useMoney(int amount)
		{
			api_.add(kName, "useMoney", new Dictionary<string, object> { { "amount", amount } });
		}

		public void getFriendPoint()
		{
			api_.add(kName, "getFriendPoint", new Dictionary<string, object>());
		}

		public void getSelectedDeckId()
		{
			api_.add(kName, "getSelectedDeckId", new Dictionary<string, object>());
		}

		public void setSelectedDeckId(int deckId)
		{
			api_.add(kName, "setSelectedDeckId", new Dictionary<string, object> { { "deckId", deckId } });
		}
	}
}
