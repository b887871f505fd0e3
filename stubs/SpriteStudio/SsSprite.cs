// Stand-in for SpriteStudio's sprite component: plays an SsAnimation frame by frame
// (Time.deltaTime * frame rate * Speed), loops PlayCount times (0: for ever), fires the parts'
// user data keys it passes, and stops (or destroys its object) at the end. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class SsSprite : MonoBehaviour
{
	/// <summary>The animation played; set it through Animation.</summary>
	public SsAnimation _animation;

	public float Speed = 1.0f;
	/// <summary>Times to play the animation; 0 loops for ever.</summary>
	public int PlayCount = 0;
	public bool DestroyAtEnd = false;
	public bool hFlip = false;

	// Set by callers after changing colours or materials; nothing is drawn, so updating clears them.
	public bool _colorChanged = false;
	public bool _matChanged = false;

	SsAnimation builtFor_;
	SsPart[] parts_ = new SsPart[0];
	Color[] colors_ = new Color[0];
	Material[] materials_ = new Material[0];
	SsAnimePlayDirection playDirection_ = SsAnimePlayDirection.Forward;
	float frame_;
	int loops_;
	bool isPlaying_;
	bool isPausing_;
	bool isFinished_;
	bool startKeysPending_;

	public static GameObject CreateGameObject(string name)
	{
		var obj = new GameObject(name);
		obj.AddComponent<SsSprite>();
		return obj;
	}

	/// <summary>Setting it builds the parts and plays from the first frame.</summary>
	public SsAnimation Animation
	{
		get { return _animation; }
		set
		{
			_animation = value;
			build();
			restart();
		}
	}

	public SsAnimation _animedata
	{
		get { return Animation; }
	}

	/// <summary>Sets the animation by its resource name.</summary>
	public void _Set(string name)
	{
		Animation = Resources.Load<SsAnimation>(name);
	}

	public SsAnimePlayDirection PlayDirection
	{
		get { return playDirection_; }
		set
		{
			playDirection_ = value;
			ensure();
			restart();
		}
	}

	/// <summary>Frame as a float, running between 0 and EndFrame + 1.</summary>
	public float _animeFrame
	{
		get { return frame_; }
		set { moveTo(value); }
	}

	public int AnimFrame
	{
		get { return Mathf.FloorToInt(frame_); }
		set { moveTo(value); }
	}

	public int EndFrame
	{
		get { return _animation != null ? _animation.EndFrame : 0; }
	}

	public SsPart _rootPart
	{
		get
		{
			ensure();
			return parts_.Length > 0 ? parts_[0] : null;
		}
	}

	/// <summary>Vertex colours, four a part.</summary>
	public Color[] _colors
	{
		get
		{
			ensure();
			return colors_;
		}
	}

	/// <summary>The materials of the animation's images.</summary>
	public Material[] _materials
	{
		get
		{
			ensure();
			return materials_;
		}
	}

	public SsPart[] GetParts()
	{
		ensure();
		return parts_;
	}

	public SsPart GetPart(int index)
	{
		ensure();
		return parts_[index];
	}

	public SsPart GetPart(string name)
	{
		return FindPart(name);
	}

	/// <summary>The part of that name, or null. A blank animation has no named parts: it answers
	/// with a new part of that name, as placeholders stand in for content.</summary>
	public SsPart FindPart(string name)
	{
		ensure();
		foreach (var part in parts_) {
			if (part._res.Name == name) {
				return part;
			}
		}
		if (_animation == null || !_animation.isBlank) {
			return null;
		}
		var added = new SsPart(new SsPartRes(name));
		var parts = new List<SsPart>(parts_);
		parts.Add(added);
		parts_ = parts.ToArray();
		return added;
	}

	public void Play()
	{
		ensure();
		if (isFinished_) {
			restart();
		}
		isPlaying_ = true;
		isPausing_ = false;
	}

	public void Pause()
	{
		isPlaying_ = false;
		isPausing_ = true;
	}

	public bool IsPlaying()
	{
		return isPlaying_ && _animation != null;
	}

	public bool IsPausing()
	{
		return isPausing_;
	}

	public bool IsLastFrame()
	{
		int last = playDirection_ == SsAnimePlayDirection.Reverse ? 0 : EndFrame;
		return AnimFrame == last;
	}

	public void UpdateAlways()
	{
		_colorChanged = false;
	}

	public void UpdateMaterials()
	{
		_matChanged = false;
	}

	void Update()
	{
		ensure();
		if (!IsPlaying()) {
			return;
		}
		SsAnimation anime = _animation;
		if (startKeysPending_) {
			startKeysPending_ = false;
			if (!fireKeys(anime, AnimFrame)) {
				return;
			}
		}
		float step = Time.deltaTime * anime.settings.frameRate * Speed;
		if (step <= 0.0f) {
			return;
		}
		if (playDirection_ == SsAnimePlayDirection.Reverse) {
			stepBackward(anime, step);
		} else {
			stepForward(anime, step);
		}
	}

	void stepForward(SsAnimation anime, float step)
	{
		int end = anime.EndFrame;
		float to = frame_ + step;
		int frame = AnimFrame;
		while (true) {
			int next = frame + 1;
			if (next > end) {
				if (to < end + 1) {
					break;
				}
				// passed the last frame: one play done
				if (endOfPlay(end)) {
					return;
				}
				to -= end + 1;
				next = 0;
			}
			if (Mathf.FloorToInt(to) < next) {
				break;
			}
			frame = next;
			frame_ = frame;
			if (!fireKeys(anime, frame)) {
				return;
			}
		}
		frame_ = to;
	}

	void stepBackward(SsAnimation anime, float step)
	{
		int end = anime.EndFrame;
		float to = frame_ - step;
		int frame = AnimFrame;
		while (true) {
			int next = frame - 1;
			if (next < 0) {
				if (to >= 0.0f) {
					break;
				}
				if (endOfPlay(0)) {
					return;
				}
				to += end + 1;
				next = end;
			}
			if (Mathf.FloorToInt(to) > next) {
				break;
			}
			frame = next;
			frame_ = frame;
			if (!fireKeys(anime, frame)) {
				return;
			}
		}
		frame_ = to;
	}

	// A frame set from outside fires no keys.
	void moveTo(float frame)
	{
		frame_ = frame;
		startKeysPending_ = false;
	}

	// Counts a play; at the last one stops on lastFrame and returns true.
	bool endOfPlay(int lastFrame)
	{
		++loops_;
		if (PlayCount <= 0 || loops_ < PlayCount) {
			return false;
		}
		frame_ = lastFrame;
		isPlaying_ = false;
		isFinished_ = true;
		if (DestroyAtEnd) {
			Destroy(gameObject);
		}
		return true;
	}

	// Fires the keys at this frame; false once a callback stopped or changed the animation.
	bool fireKeys(SsAnimation anime, int frame)
	{
		foreach (var part in parts_) {
			foreach (var key in part._res.UserKeys.ToArray()) {
				if (key.Time != frame) {
					continue;
				}
				part.fireUserDataKey(key.Value);
				if (_animation != anime || builtFor_ != anime || !isPlaying_) {
					return false;
				}
			}
		}
		return true;
	}

	// Rebuilds the parts, colours and materials when the animation was replaced.
	void ensure()
	{
		if (builtFor_ != _animation) {
			build();
			restart();
		}
	}

	// The part objects stay from one animation to the next (callbacks stay attached to them);
	// they take the new animation's part data.
	void build()
	{
		builtFor_ = _animation;
		var parts = new List<SsPart>();
		var materials = new List<Material>();
		if (_animation != null) {
			if (_animation.PartList != null) {
				foreach (var res in _animation.PartList) {
					if (parts.Count < parts_.Length) {
						var part = parts_[parts.Count];
						part._res = res;
						parts.Add(part);
					} else {
						parts.Add(new SsPart(res));
					}
				}
			}
			if (_animation.ImageList != null) {
				foreach (var image in _animation.ImageList) {
					if (image != null && image.materials != null) {
						materials.AddRange(image.materials);
					}
				}
			}
		}
		parts_ = parts.ToArray();
		materials_ = materials.ToArray();
		colors_ = new Color[parts_.Length * 4];
		for (int i = 0; i < colors_.Length; ++i) {
			colors_[i] = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
	}

	// Plays from the first frame of the play direction.
	void restart()
	{
		frame_ = playDirection_ == SsAnimePlayDirection.Reverse ? EndFrame : 0;
		loops_ = 0;
		isFinished_ = false;
		isPausing_ = false;
		isPlaying_ = _animation != null;
		startKeysPending_ = true;
	}
}
