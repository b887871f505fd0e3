/*
 * Plays audio clips through a pool of AudioSource components that Awake adds to this GameObject,
 * with source 0 used for background music and a parallel string array tagging each source. Clips
 * are found by name through a dictionary built from the inspector list merged with a ClipList, or
 * by index into that list. Calls made before Awake has run are deferred by coroutines. Many
 * operations also forward to, or fall back on, the static persistent_ manager when it is set and
 * differs from this one. Update performs manual looping between sample points for the sources
 * registered in looper_.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace lib.sound {
public class SoundManager : MonoBehaviour {

	/// <summary>
	/// Options for one playback, read by setParameter: delay is in milliseconds, start and the loop
	/// points are sample positions at 44100 Hz rescaled to the clip's rate, and a loopEndPoint of 0
	/// or less registers no Looper.
	/// </summary>
	public class PlayingParameter {
		string tag_ 			= "sound";
		int    priority_ 		= 128;
		bool   isLoop_ 			= false;
		int    delay_ 			= 0;
		float  volume_			= 1.0f;
		int    loopStartPoint_	= -1;
		int    loopEndPoint_	= -1;
		int    start_			= 0;

		internal string tag {
			get { return tag_; }
		}
		internal int priority {
			get { return priority_; }
		}
		internal bool isLoop {
			get { return isLoop_; }
		}
		internal int delay {
			get { return delay_; }
		}
		internal float volume {
			get { return volume_; }
		}
		internal int loopStartPoint {
			get { return loopStartPoint_; }
		}
		internal int loopEndPoint {
			get { return loopEndPoint_; }
		}
		internal int start {
			get { return start_; }
		}
	}

	/// <summary>
	/// Number of AudioSources Awake creates; 0 is raised to 1, and values outside 0..16 only log an
	/// error.
	/// </summary>
	[Range(0, 64)]
	public int		sourceCount_ = 1;

	/// <summary>
	/// Other manager that public calls are also sent to, or fall back on when this one lacks the
	/// clip or a usable source; skipped when it is this instance.
	/// </summary>
	protected static SoundManager persistent_ 		= null;
	private AudioSource[] sources_;
	/// <summary>
	/// Tag per source, parallel to sources_, "" when untagged; it stays null until Awake, which
	/// lets public methods detect early calls.
	/// </summary>
	private string[] tags_;
	private AudioSource bgmSource_;
	public List<AudioClip> clips_;
	public ClipList clipList_;

	private static PlayingParameter defaultParameter_ 	= new PlayingParameter();

	private Dictionary<string, AudioClip> clipIndexer_;

	private List<Looper> looper_;
	/// <summary>
	/// Manual loop for one source, in clip samples.
	/// </summary>
	private class Looper {
		internal int loopStartPoint { get; set; }
		internal int loopEndPoint { get; set; }
		internal AudioSource source { get; set; }
		internal int prevSample { get; set; }
	}

	public virtual void Awake() {
		if (sourceCount_ < 0 || sourceCount_ > 16) {
			Debug.LogError("SoundManager#souceCountが多すぎます");
		}
		if (sourceCount_ == 0) {
			sourceCount_ = 1;
		}
		sources_ = new AudioSource[sourceCount_];
		tags_ = new string[sourceCount_];
		for (int i = 0; i < sourceCount_; ++i) {
			sources_[i] = this.gameObject.AddComponent<AudioSource>();
			tags_[i] = "";
		}

		// Drops entries already in clips_ before appending the ClipList, so a clip listed in both
		// appears once and clipIndexer_ does not get the same key twice.
		if (clipList_ != null && clipList_.clips_ != null) {
			for (int i = 0; i < clipList_.clips_.Count; ++i) {
				if (clips_.Contains(clipList_[i])) {
					clips_.Remove(clipList_[i]);
				}
			}
			clips_.AddRange(clipList_.clips_);
		}

		clipIndexer_ = new Dictionary<string, AudioClip>();
		for (int i = 0; i < clips_.Count; ++i) {
			// Dictionary.Add throws ArgumentException if two clips share a name.
			clipIndexer_.Add(clips_[i].name, clips_[i]);
		}

		bgmSource_ = sources_[0];

		looper_ = new List<Looper>();
	}

	public virtual void Start() {}

	void Update() {
		foreach (Looper looper in looper_) {
			if (looper.source.timeSamples >= looper.loopEndPoint  ||
				(!looper.source.isPlaying && looper.source.timeSamples == 0)) {
				// Keeps the overshoot past the end so the jump back keeps timing; clamped to 0
				// when the source had stopped at position 0.
				int surplus = Mathf.Max(0, looper.source.timeSamples - looper.loopEndPoint);
				if (!looper.source.isPlaying) looper.source.Play();
				// Example: end 1000, start 200, now 1030: 200 + 30 = 230.
				looper.source.timeSamples = looper.loopStartPoint + surplus;
			}
			looper.prevSample = looper.source.timeSamples;
		}
	} 

	/// <summary>
	/// defaultParameter_ is static, so this changes the default for every SoundManager.
	/// </summary>
	public  void setDefaultParameter(PlayingParameter newDefaultParameter) {
		defaultParameter_ = newDefaultParameter;
	}

	private void setParameter(AudioSource source, PlayingParameter p) {
		source.priority 		= p.priority;
		source.loop 			= p.isLoop;
		source.volume 			= p.volume;
		source.PlayDelayed(p.delay / 1000f);
		// The long cast keeps start × frequency from overflowing int; start 44100 on a 22050 Hz
		// clip gives 22050. source.clip must already be set.
		source.timeSamples      = (int)((long)p.start * source.clip.frequency / 44100L);

		if (p.loopEndPoint > 0) {
			Looper l 				= new Looper();
			l.loopStartPoint    	= (int)((long)p.loopStartPoint * source.clip.frequency / 44100L);
			l.loopEndPoint      	= (int)((long)p.loopEndPoint * source.clip.frequency / 44100L);
			l.source 				= source;
			looper_.Add(l);
		}
	}

	/// <summary>
	/// Replaces any current BGM on source 0; with a null parameter it loops under tag "BGM",
	/// otherwise setParameter overrides loop and the parameter's tag applies.
	/// </summary>
	public  void playBgm(string name, PlayingParameter parameter) {
		if (tags_ == null) {
			this.StartCoroutine("reservePlayBgm", name);
			return;
		}
		stopBgm();

		if (clipIndexer_.ContainsKey(name)) {
			bgmSource_.Stop();
			endLoop(bgmSource_);
			bgmSource_.clip = clipIndexer_[name];
			bgmSource_.loop = true;

			if (parameter != null) {
				this.setParameter(bgmSource_, parameter);
				tags_[0] = parameter.tag;
			} else {
				bgmSource_.Play();
				tags_[0] = "BGM";
			}
		} else if (persistent_ != null && persistent_ != this) {
			persistent_.playBgm(name, parameter);
		}
	}

	public void playBgm(string name) {
		this.playBgm(name, null);
	}

	/// <summary>
	/// Retries each frame until level loading is over and Awake has created tags_.
	/// </summary>
	IEnumerator reservePlayBgm(string name) {
		while (Application.isLoadingLevel || tags_ == null) {
			yield return new WaitForEndOfFrame();
		}
		playBgm(name);
	}

	public void stopBgm() {
		if (tags_ == null) return;
		tags_[0] = "";
		bgmSource_.Stop();
		endLoop(bgmSource_);

		if (persistent_ != null && persistent_ != this) {
			persistent_.stopBgm();
		}
	}

	public void play(int no, PlayingParameter parameter) {
		if (clipIndexer_ == null) {
			// A coroutine started by name takes one argument, so both values travel in one array.
			this.StartCoroutine("reservePlayAtNo", new object[]{no, parameter});
			return;
		}
		if (no < 0 || no >= clips_.Count) {
			Debug.LogWarning("SoundManager#play:Invalid No. : " + no);
			return;
		}
		play(clips_[no], parameter);
	}

	IEnumerator reservePlayAtNo(object[] data) {
		while (Application.isLoadingLevel || tags_ == null) {
			yield return new WaitForEndOfFrame();
		}
		play((int)data[0], data[1] as PlayingParameter);
	}

	public void play(string name, PlayingParameter parameter) {
		if (clipIndexer_ == null) {
			this.StartCoroutine("reservePlayAtName", new object[]{name, parameter});
			return;
		}
		if (clipIndexer_.ContainsKey(name)) {
			play(clipIndexer_[name], parameter);
		} else if (persistent_ != null && persistent_ != this) {
			persistent_.play(name, parameter);
		}
	}

	IEnumerator reservePlayAtName(object[] data) {
		while (Application.isLoadingLevel || tags_ == null) {
			yield return new WaitForEndOfFrame();
		}
		play((string)data[0], data[1] as PlayingParameter);
	}

	/// <summary>
	/// A null parameter means the shared default; findSource may return a source of the persistent
	/// manager, already tagged; when none qualifies nothing plays.
	/// </summary>
	private void play(AudioClip data, PlayingParameter parameter) {
		PlayingParameter p = parameter == null ? defaultParameter_ : parameter;
		AudioSource a = findSource(p.priority, p.tag);
		if (a != null) {
			a.Stop();
			endLoop(a);
			a.clip = data;
			setParameter(a, p);
		}
	}

	public void stop(string tag) {
		if (sources_ == null) return;
		for (int i = 0; i < tags_.Length; ++i) {
			if (tags_[i] == tag) {
				sources_[i].Stop();
				// Unlike stopAtName, this also clears the clip, so stopAtName will no longer match
				// the source.
				sources_[i].clip = null;
				endLoop(sources_[i]);
				tags_[i] = "";
			}
		}

		if (persistent_ != null && persistent_ != this) {
			persistent_.stop(tag);
		}
	}

	public void stopAtName(string clipName) {
		if (sources_ == null) return;
		for (int i = 0; i < sources_.Length; ++i) {
			if (sources_[i].clip != null &&  sources_[i].clip.name == clipName) {
				sources_[i].Stop();
				endLoop(sources_[i]);
				tags_[i] = "";
			}
		}

		if (persistent_ != null && persistent_ != this) {
			persistent_.stopAtName(clipName);
		}
	}

	public void setVolume(string tag, float volume) {
		if (sources_ == null) return;
		volume = Mathf.Clamp(volume, 0.0f, 1.0f);

		for (int i = 0; i < tags_.Length; ++i) {
			if (tags_[i] == tag) {
				sources_[i].volume = volume;
			}
		}

		if (persistent_ != null && persistent_ != this) {
			persistent_.setVolume(tag, volume);
		}
	}

	public bool isPlaying(string tag) {
		if (sources_ == null) return false;

		for (int i = 0; i < tags_.Length; ++i) {
			if (tags_[i] == tag && sources_[i].isPlaying) {
				return true;
			}
		}

		if (persistent_ != null && persistent_ != this) {
			return persistent_.isPlaying(tag);
		}

		return false;
	}

	/// <summary>
	/// When a persistent manager exists, its count is added to the local one.
	/// </summary>
	public bool isPlaying(string tag, out int count) {
		count = 0;
		if (sources_ == null) return false;

		for (int i = 0; i < tags_.Length; ++i) {
			if (tags_[i] == tag && sources_[i].isPlaying) {
				++count;
			}
		}

		if (persistent_ != null && persistent_ != this) {
			int persistentCount;
			persistent_.isPlaying(tag, out persistentCount);
			count += persistentCount;
		}

		return count > 0;
	}

	/// <summary>
	/// Prefers the first idle source after index 0; otherwise keeps the source whose priority value
	/// is lowest and below the requested one. Example: request 128 with sources all playing at 128,
	/// 64, 100 picks index 1.
	/// </summary>
	private AudioSource findSource(int priority, string newTag) {

		int target = priority;
		int usingSource = -1;
		for (int i = 0; i < sources_.Length; ++i) {
			if (!sources_[i].isPlaying && i > 0) {
				usingSource = i;
				break;
			} else if (sources_[i].priority < target) {
				target = sources_[i].priority;
				usingSource = i;
			}
		}

		// No candidate: try the persistent manager, else null.
		if (usingSource < 0) {
			if (persistent_ != null && persistent_ != this) {
				return persistent_.findSource(priority, newTag);
			}
			return null;
		}
		tags_[usingSource] = newTag;
		return sources_[usingSource];
	}

	/// <summary>
	/// Removes the first Looper for source; every play path calls this before setParameter, so each
	/// source has at most one.
	/// </summary>
	private void endLoop(AudioSource source) {
		int target = -1;
		for (int i = 0; i < looper_.Count; ++i) {
			if (looper_[i].source == source) {
				target = i;
				break;
			}
		}
		if (target < 0) return;

		looper_.RemoveAt(target);
	}
}
}
