using System.Globalization;
using System.Runtime.InteropServices;
using daltalor;
using game.common.ngui;
using game.common.scene;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The game's code on the engine, NGUI and sound library stand-ins, driven frame by frame.
	public class PluginTests
	{
		[Fact]
		public void FaderCoversTheScreenThenUncoversIt()
		{
			World.fresh();
			var go = new GameObject("Fader");
			go.AddComponent<Camera>();
			var widget = go.AddComponent<UIWidget>();
			var fader = go.AddComponent<Fader>();
			World.field(fader, "widget_", widget);
			Engine.frame(0f);
			Assert.Same(fader, Fader.instance());
			Assert.False(go.activeSelf);

			// fadeTime_ is 0.5 s: after 0.4 s the screen is nearly covered, and not yet done.
			bool covered = false;
			Fader.instance().beginFadeOut(() => covered = true);
			for (int i = 0; i < 8; ++i) {
				Engine.frame(0.05f);
			}
			Assert.False(covered);
			Assert.InRange(widget.alpha, 0.5f, 0.95f);
			for (int i = 0; i < 3 && !covered; ++i) {
				Engine.frame(0.05f);
			}
			Assert.True(covered);
			Assert.True(widget.alpha > 0.95f);
			Assert.True(go.activeSelf);

			bool uncovered = false;
			Fader.instance().beginFadeIn(() => uncovered = true);
			for (int i = 0; i < 13; ++i) {
				Engine.frame(0.05f);
			}
			Assert.True(uncovered);
			Assert.True(widget.alpha < 0.05f);
			Assert.False(go.activeSelf);
		}

		[Fact]
		public void SystemFontNumberCountsItsLabelUpToTheValue()
		{
			World.fresh();
			var go = new GameObject("coin_num");
			var label = go.AddComponent<UILabel>();
			var number = go.AddComponent<SystemFontNumber>();
			World.field(number, "speed_", 300f);
			Engine.frame(0f);

			// As UnitCheck counts the dropped money up.
			number.setValue(0, 100);
			number.start();
			Assert.Equal("0", label.text);
			Engine.frame(0.1f);
			Assert.Equal("30", label.text);
			Engine.frame(0.5f);
			Assert.Equal("100", label.text);
			Assert.Equal(100, number.value);

			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			number.isComma = true;
			number.setValueImmidiate(1234567);
			Assert.Equal("1,234,567", label.text);
		}

		// A clip added at run time keeps its bytes, also beside the clips of the asset.
		[Fact]
		public void AudioClipListKeepsTheBytesOfAnAddedClip()
		{
			World.fresh();
			var list = ScriptableObject.CreateInstance<AudioClipList>();
			World.field(list, "clips_", new System.Collections.Generic.List<TextAsset>());
			var clip = (TextAsset)Resources.Load("sound/se_0011.akb");
			list.add(clip);
			Assert.Same(clip, list.find("se_0011.akb"));
			Assert.Same(clip.bytes, list.findBytes("se_0011.akb"));
		}

		// A scrolled panel stays where it is when its origin is taken again.
		[Fact]
		public void ScrolledPanelStaysInPlaceWhenRefreshed()
		{
			World.fresh();
			var go = new GameObject("list");
			var scroll = go.AddComponent<lib.ui.Scrollable>();
			scroll.setAreaSize(100, 100);
			scroll.setContentSize(100, 500);
			Engine.frame(0f);
			scroll.setOffset(0, 200);
			var scrolled = go.transform.localPosition;
			scroll.reflesh();
			scroll.setOffset(0, 200);
			Assert.Equal(scrolled, go.transform.localPosition);
		}

		[DllImport("sdlib_android")]
		private static extern void SdSoundSystem_Release();

		[DllImport("sdlib_android")]
		private static extern float SdSoundSystem_SoundCtrl_GetVolume(int soundID);

		[Fact]
		public void SoundManagerSetsTheBgmVolumeInTheSoundLibrary()
		{
			World.fresh();
			SdSoundSystem_Release();
			var sound = SDSoundManager.create();

			// The library numbers its sounds from 1.
			sound.playBGM(new byte[] { 1, 2, 3 }, 0, new SDSoundManager.PlayingParameter().setVolume(0.25f));
			Assert.Equal(0.25f, SdSoundSystem_SoundCtrl_GetVolume(1));
			sound.setBGMVolume(0, 0.5f);
			Assert.Equal(0.5f, SdSoundSystem_SoundCtrl_GetVolume(1));
		}
	}
}
