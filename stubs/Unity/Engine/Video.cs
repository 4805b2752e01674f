// Stand-in for UnityEngine.Video (Unity engine; see README "Stand-ins"): a VideoPlayer prepares on the next frame, keeps
// its settings and, while playing, advances its time with the virtual clock. No frames are decoded (its texture stays blank).
using System;
using System.IO;

namespace UnityEngine.Video
{
	public enum VideoSource { VideoClip, Url }
	public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
	public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
	public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

	public sealed class VideoClip : Object
	{
		VideoClip() { }
		public string originalPath { get; private set; }
		/// <summary>
		/// length, frameCount, frameRate, width and height are fixed at zero in this stub, unlike
		/// Unity, which reads them from the imported clip. So the player's frameRate is zero, frame
		/// reads as zero, and setting frame sets time to zero.
		/// </summary>
		public double length => 0;
		public ulong frameCount => 0;
		public double frameRate => 0;
		public uint width => 0;
		public uint height => 0;
		internal static VideoClip FromFile(string path) => new VideoClip { originalPath = path, name = Path.GetFileNameWithoutExtension(path) };
	}

	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);
		public event EventHandler prepareCompleted;
		public event EventHandler started;
		public event EventHandler loopPointReached;
		public event ErrorEventHandler errorReceived;

		double m_StartedAt;
		double m_TimeAtStart;
		bool m_Playing;
		AsyncOperation m_Preparing;

		public VideoSource source { get; set; }
		public VideoClip clip { get => m_Clip; set { m_Clip = value; isPrepared = false; } }
		VideoClip m_Clip;
		public string url { get => m_Url; set { m_Url = value; isPrepared = false; } }
		string m_Url;
		public bool playOnAwake { get; set; } = true;
		public bool isLooping { get; set; }
		public bool waitForFirstFrame { get; set; } = true;
		public bool skipOnDrop { get; set; } = true;
		public float playbackSpeed { get; set; } = 1f;
		public VideoRenderMode renderMode { get; set; }
		public VideoAspectRatio aspectRatio { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; }
		public RenderTexture targetTexture { get; set; }
		public Renderer targetMaterialRenderer { get; set; }
		public string targetMaterialProperty { get; set; } = "_MainTex";
		public Camera targetCamera { get; set; }
		public bool isPrepared { get; private set; }
		public bool isPaused => !m_Playing;
		public bool canSetTime => true;
		public Texture texture => isPrepared ? targetTexture : null;
		public double length => clip != null ? clip.length : 0;
		public ulong frameCount => clip != null ? clip.frameCount : 0;
		public float frameRate => clip != null ? (float)clip.frameRate : 0f;
		public uint width => clip != null ? clip.width : 0;
		public uint height => clip != null ? clip.height : 0;
		public bool isPlaying => m_Playing;
		public double time
		{
			get => m_TimeAtStart + (m_Playing ? (Time.timeAsDouble - m_StartedAt) * playbackSpeed : 0);
			set { m_TimeAtStart = value; m_StartedAt = Time.timeAsDouble; }
		}
		public long frame { get => (long)(time * frameRate); set => time = frameRate > 0 ? value / frameRate : 0; }

		/// <summary>
		/// The three audio methods have empty bodies in this stub and ignore their arguments,
		/// whereas Unity routes a track to the given AudioSource, enables or disables it, or sets
		/// its direct volume.
		/// </summary>
		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
		public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
		public void SetDirectAudioVolume(ushort trackIndex, float volume) { }

		/// <summary>Prepares the source (clip or url) on the next frame; a missing local file is reported through errorReceived.</summary>
		public void Prepare()
		{
			if (isPrepared || m_Preparing != null) return;
			m_Preparing = new AsyncOperation();
			m_Preparing.Begin(() => true, () =>
			{
				m_Preparing = null;
				string path = source == VideoSource.Url ? url : clip?.originalPath;
				if (string.IsNullOrEmpty(path) || (!path.Contains("://") && !File.Exists(path)) || (path.StartsWith("file://") && !File.Exists(new Uri(path).LocalPath)))
				{
					m_Playing = false;
					errorReceived?.Invoke(this, "VideoPlayer cannot play url or clip: " + path);
					return;
				}
				isPrepared = true;
				prepareCompleted?.Invoke(this);
				if (m_Playing) { m_StartedAt = Time.timeAsDouble; started?.Invoke(this); }
			});
		}

		public void Play()
		{
			if (m_Playing) return;
			m_Playing = true;
			m_StartedAt = Time.timeAsDouble;
			if (isPrepared) started?.Invoke(this); else Prepare();
		}
		public void Pause() { if (!m_Playing) return; m_TimeAtStart = time; m_Playing = false; }
		public void Stop() { m_Playing = false; m_TimeAtStart = 0; isPrepared = false; }
		public void StepForward() { frame++; }
	}
}
