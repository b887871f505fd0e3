// Stand-in for the Unity player: the console program. Plays the scene named on the command line
// (default "splash", the game's first scene) and reads commands from standard input, one a line,
// between frames; the end of the input quits, so a piped file of commands is a repeatable run.
// Debug.Log lines and the commands' answers go to standard output.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace host
{
	public static class Program
	{
		public static int Main( string[] args )
		{
			var host = new Host();
			var lines = new BlockingCollection<string>();
			var reader = new Thread( () => {
				string line;
				while( ( line = Console.In.ReadLine() ) != null ) {
					lines.Add( line );
				}
				lines.CompleteAdding();
			} );
			reader.IsBackground = true;
			reader.Start();

			host.load( args.Length > 0 ? args[0] : "splash" );
			while( !host.quit ) {
				string line;
				while( !host.quit && lines.TryTake( out line ) ) {
					string answer = host.command( line );
					if( answer.Length > 0 ) {
						Console.Out.WriteLine( answer );
						Console.Out.Flush();
					}
				}
				if( host.quit || lines.IsCompleted ) {
					break;
				}
				host.frame();
			}
			return 0;
		}
	}
}
