using System;
using System.IO;
using System.Linq;
using System.Text;
using game;
using game.common;
using game.save;
using game.util;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Saves, the cipher, levels and gauges.
	public class CoreTests
	{
		[Fact]
		public void SaveDataIsWrittenAndReadBack()
		{
			string dir = World.fresh();
			var data = new SaveData();
			data.name = "kaji";
			data.crystal = 12;
			data.notice = true;
			data.save();
			// Ciphered, and with its backup beside it.
			Assert.DoesNotContain("kaji", Encoding.UTF8.GetString(File.ReadAllBytes(dir + "0")));
			Assert.True(File.Exists(dir + "0b"));

			var back = new SaveData();
			back.load();
			Assert.Equal("kaji", back.name);
			Assert.Equal(12, back.crystal);
			Assert.True(back.notice);
		}

		[Fact]
		public void SaveIsRestoredFromItsBackup()
		{
			string dir = World.fresh();
			var data = new SaveData();
			data.name = "kaji";
			data.save();
			// A save stopped between deleting the main file and copying the backup over it.
			File.Delete(dir + "0");

			var back = new SaveData();
			back.load();
			Assert.Equal("kaji", back.name);
			Assert.True(File.Exists(dir + "0"));
		}

		[Fact]
		public void MasterRowsSurviveTheDefineCache()
		{
			World.fresh();
			// A table as Define.get sends it: many rows of some 55 columns, each row a dictionary
			// that Serializer writes in shuffled order (its shuffle once threw now and then).
			var rows = Enumerable.Range(1, 1000).Select(i => World.unit("id", i)).ToArray();
			var cache = ISingleton<DefineCache>.instance();
			cache.defines.units = rows;
			var back = cache.defines.units;
			Assert.Equal(1000, back.Length);
			Assert.Equal(1000, back[999]["id"]);
			Assert.Equal(-1, back[999]["evolutionunitid"]);
		}

		[Fact]
		public void CipherRoundTripsWithAndWithoutAKey()
		{
			var packet = Encoding.UTF8.GetBytes("Define#get: a packet longer than one block of the keystream");
			string saved = Constant.kWebCryptoKey;
			try {
				foreach (var key in new[] { "shared-secret", null }) {
					Constant.kWebCryptoKey = key;
					var sent = Serializer.getEncryptHashedData(packet);
					Assert.NotEqual(packet, sent[^packet.Length..]);
					// The rotate key has moved on since; the receiver reads it from the packet.
					Assert.Equal(packet, Serializer.getDecryptHashedData(sent));
				}
			} finally {
				Constant.kWebCryptoKey = saved;
			}

			// As SaveSystem calls it: no rotate key, a check value added, the same key needed back.
			var save = new BinaryConverter();
			save.setEnvironment(Encoding.UTF8.GetBytes("key0"), null);
			var stored = save.convert(packet);
			Assert.Equal(packet.Length + 4, stored.Length);
			Assert.Equal(packet, save.revert(stored));
			var other = new BinaryConverter();
			other.setEnvironment(Encoding.UTF8.GetBytes("key1"), null);
			Assert.ThrowsAny<Exception>(() => other.revert(stored));
		}

		[Fact]
		public void LevelFollowsExperienceOnItsTable()
		{
			var level = new Level(Array.AsReadOnly(new long[] { 0, 100, 250, 450 }));
			level.setExperience(180);
			var before = new Level(level);
			Assert.Equal(2, level.level);
			// The span ClearResult shows: 80 of the 150 to level 3.
			Assert.Equal(100, level.calculateLevelToExperience(level.level));
			Assert.Equal(250, level.calculateLevelToExperience(level.level + 1));

			level.add(300);
			Assert.Equal(4, level.level);
			Assert.Equal(480, level.totalExperience);
			Assert.Equal(450, level.calculateLevelToExperience(level.level + 1));
			Assert.Equal(2, before.level);

			level.setLevel(3);
			Assert.Equal(3, level.level);
			Assert.Equal(250, level.totalExperience);
		}

		[Fact]
		public void GaugeMovesTowardItsRateOverTheFrames()
		{
			World.fresh();
			var sprite = new GameObject("bar").AddComponent<UI2DSprite>();
			var gauge = new Gauge(sprite, 200, 1f, 2f, false);
			gauge.setRateInstantly(1f);
			Assert.Equal(200, sprite.width);

			// Falling at 2 a second, in 0.1 s frames, without passing the target.
			Engine.frame(0.1f);
			gauge.setRate(0.5f);
			gauge.update();
			Assert.Equal(160, sprite.width);
			Assert.True(gauge.isAnimating());
			gauge.update();
			gauge.update();
			Assert.Equal(100, sprite.width);
			Assert.False(gauge.isAnimating());

			// Rising at 1 a second.
			gauge.setRate(1f);
			Assert.True(gauge.isUp());
			gauge.update();
			Assert.Equal(0.6f, gauge.rate, 4);
		}
	}
}
