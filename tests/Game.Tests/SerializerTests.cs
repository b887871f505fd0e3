/*
 * Round-trips a dictionary through Serializer.make: bytes are written from a dictionary, then read
 * back through a BinaryReader over those bytes, and each entry is checked for both its value and
 * its runtime type.
 */
using System.Collections.Generic;
using System.IO;
using game.util;
using Xunit;

namespace Game.Tests
{
	// The wire and the saves carry dictionaries in Serializer's format.
	public class SerializerTests
	{
		[Fact]
		public void DictionaryRoundTrip()
		{
			var nested = new Dictionary<string, object> { { "name", "kaji" }, { "lv", 7 } };
			var rows = new[] {
				new Dictionary<string, object> { { "id", 1 } },
				new Dictionary<string, object> { { "id", 2 } },
			};
			// One entry for each kind tested: int, long, string, bool, int and string arrays, a
			// nested dictionary and an array of dictionaries.
			var source = new Dictionary<string, object> {
				{ "i", 42 }, { "l", 1234567890123L }, { "s", "hello" }, { "b", true },
				{ "ia", new[] { 1, 2, 3 } }, { "sa", new[] { "a", "b" } },
				{ "d", nested }, { "rows", rows },
			};
			var bytes = Serializer.make(source);
			Dictionary<string, object> back;
			using (var reader = new BinaryReader(new MemoryStream(bytes)))
				back = Serializer.make(reader);

			// These compare as objects, so a boxed long or a widened number would fail even when
			// the digits match.
			Assert.Equal(42, back["i"]);
			Assert.Equal(1234567890123L, back["l"]);
			Assert.Equal("hello", back["s"]);
			Assert.Equal(true, back["b"]);
			Assert.Equal(new[] { 1, 2, 3 }, back["ia"]);
			Assert.Equal(new[] { "a", "b" }, back["sa"]);
			var d = (Dictionary<string, object>)back["d"];
			Assert.Equal("kaji", d["name"]);
			Assert.Equal(7, d["lv"]);
			// The cast throws unless the rows come back as a typed dictionary array rather than an
			// object array.
			var r = (Dictionary<string, object>[])back["rows"];
			Assert.Equal(2, r.Length);
			Assert.Equal(2, r[1]["id"]);
		}
	}
}
