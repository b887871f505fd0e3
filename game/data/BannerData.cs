/*
 * Holds one banner record: the ids of its scene and next scene, a texture name, a time, and start
 * and end values.
 */
using System.Collections.Generic;

namespace game.data {
public class BannerData {
	public int id_ { get; private set; }
	public int sceneId_ { get; private set; }
	public int nextSceneId_ { get; private set; }
	public string textureName_ { get; private set; }
	public int time_ { get; private set; }
	public long startDate_ { get; private set; }	//noneは-1
	public int endData_ { get; private set; }	//noneは-1
	/// <summary>
	/// All seven keys are required, and unboxing throws if a value's boxed type differs from its
	/// property type.
	/// </summary>
	public BannerData(Dictionary<string, object> data) {
		id_ = (int)data["id"];
		sceneId_ = (int)data["sceneid"];
		nextSceneId_ = (int)data["nextsceneid"];
		textureName_ = (string)data["texturename"];
		time_ = (int)data["time"];
		startDate_ = (long)data["startdate"];
		endData_ = (int)data["enddate"];
	}
}
}
