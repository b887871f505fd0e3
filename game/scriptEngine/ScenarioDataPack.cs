/*
 * Asset bundling one scenario's script data with UseData lists for characters, backgrounds, BGM,
 * sound effects and voices.
 */
using UnityEngine;

namespace game.scriptEngine
{
	/// <summary>
	/// インスペクタで使用するため、ScriptableObject継承している
	/// </summary>
	public class ScenarioDataPack : ScriptableObject
	{
		public ScenarioData scenario_;
		public UseData useChara_;
		public UseData useBg_;
		public UseData useBgm_;
		public UseData useSe_;
		public UseData useVoice_;
	}
}
