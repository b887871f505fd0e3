// Stand-in for the game server: the console program. It serves at the game's own setting,
// game.Constant.Net.kServerURL (the environment variable GAME_SERVER_URL, default
// http://127.0.0.1:8080), until it is stopped (Ctrl+C, SIGTERM).
//   dotnet run --project stubs/Server [-- --no-login-bonus]
using System;
using System.Threading;

namespace server
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			GameServer server;
			try {
				server = new GameServer(game.Constant.Net.kServerURL);
			} catch (ArgumentException e) {
				Console.Error.WriteLine(e.Message);
				return 2;
			}
			foreach (var arg in args) {
				if (arg == "--no-login-bonus") {
					server.isLoginBonus = false;
				} else {
					Console.Error.WriteLine("usage: Server [--no-login-bonus]");
					return 2;
				}
			}

			var done = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => {
				e.Cancel = true;
				done.Set();
			};
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => done.Set();

			server.start();
			Console.WriteLine("game server on " + server.url);
			done.Wait();
			server.stop();
			return 0;
		}
	}
}
