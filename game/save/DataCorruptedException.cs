using System;

namespace game.save
{
	/// <summary>
	/// Thrown when a save file exists but cannot be read.
	/// </summary>
	public class DataCorruptedException : Exception
	{
		public DataCorruptedException(string message) : base(message)
		{
		}
	}
}
