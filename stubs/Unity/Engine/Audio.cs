// Stand-in for Unity's audio and video objects (Unity engine; see README "Stand-ins"): AudioClip decodes WAV (own reader),
// MP3 (NLayer) and Ogg Vorbis (NVorbis) into samples; AudioSource and VideoPlayer keep their state and, while playing,
// advance their time with the virtual clock. Nothing is heard or shown.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
	public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
	public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public sealed class AudioClip : Object
	{
		float[] m_Samples = new float[0];
		AudioClip() { }

		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public int samples => channels == 0 ? 0 : m_Samples.Length / channels;
		public float length => frequency == 0 ? 0f : (float)samples / frequency;
		public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
		/// <summary>
		/// Fixed whatever the source; Unity reports the load type and preloading from the clip's
		/// import settings.
		/// </summary>
		public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
		public bool preloadAudioData => true;
		public bool LoadAudioData() => loadState == AudioDataLoadState.Loaded;
		public bool UnloadAudioData() => true;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, channels = channels, frequency = frequency, m_Samples = new float[lengthSamples * channels] };
		public bool GetData(float[] data, int offsetSamples)
		{
			Array.Copy(m_Samples, Math.Min(offsetSamples * channels, m_Samples.Length), data, 0, Math.Min(data.Length, Math.Max(0, m_Samples.Length - offsetSamples * channels)));
			return true;
		}
		public bool SetData(float[] data, int offsetSamples)
		{
			Array.Copy(data, 0, m_Samples, offsetSamples * channels, Math.Min(data.Length, m_Samples.Length - offsetSamples * channels));
			return true;
		}

		/// <summary>Decodes an audio file; the type is taken from the data when it is UNKNOWN. A clip that can't be decoded has loadState Failed.</summary>
		internal static AudioClip FromFile(string path) => FromBytes(File.ReadAllBytes(path), AudioType.UNKNOWN, Path.GetFileNameWithoutExtension(path));
		internal static AudioClip FromBytes(byte[] data, AudioType type, string name)
		{
			var clip = new AudioClip { name = name ?? "" };
			try
			{
				if (type == AudioType.UNKNOWN)
					type = data.Length > 12 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F' ? AudioType.WAV
						: data.Length > 4 && data[0] == 'O' && data[1] == 'g' && data[2] == 'g' && data[3] == 'S' ? AudioType.OGGVORBIS : AudioType.MPEG;
				switch (type)
				{
					case AudioType.WAV: clip.ReadWav(data); break;
					case AudioType.OGGVORBIS:
						using (var reader = new NVorbis.VorbisReader(new MemoryStream(data), true))
						{
							clip.channels = reader.Channels; clip.frequency = reader.SampleRate;
							var samples = new float[reader.TotalSamples * reader.Channels];
							clip.m_Samples = samples.Take(reader.ReadSamples(samples, 0, samples.Length)).ToArray();
						}
						break;
					default:
						var mpeg = new NLayer.MpegFile(new MemoryStream(data));
						clip.channels = mpeg.Channels; clip.frequency = mpeg.SampleRate;
						var buffer = new float[Math.Max(1, mpeg.Length / sizeof(float))];
						clip.m_Samples = buffer.Take(mpeg.ReadSamples(buffer, 0, buffer.Length)).ToArray();
						if (clip.m_Samples.Length == 0) throw new InvalidDataException("no MPEG audio frames");
						break;
				}
			}
			catch (Exception e)
			{
				Debug.LogError($"Error loading audio clip '{name}': {e.Message}");
				clip.loadState = AudioDataLoadState.Failed;
			}
			return clip;
		}

		void ReadWav(byte[] data)
		{
			using var r = new BinaryReader(new MemoryStream(data));
			if (new string(r.ReadChars(4)) != "RIFF") throw new InvalidDataException("not a RIFF file");
			r.ReadInt32();
			if (new string(r.ReadChars(4)) != "WAVE") throw new InvalidDataException("not a WAVE file");
			int format = 1, bits = 16;
			while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
			{
				string id = new string(r.ReadChars(4));
				int size = r.ReadInt32();
				long next = r.BaseStream.Position + size + (size & 1);
				if (id == "fmt ")
				{
					format = r.ReadInt16(); channels = r.ReadInt16(); frequency = r.ReadInt32(); r.ReadInt32(); r.ReadInt16(); bits = r.ReadInt16();
					if (format == -2 && size >= 26) { r.ReadInt16(); r.ReadInt16(); r.ReadInt32(); format = r.ReadInt16(); }
				}
				else if (id == "data")
				{
					int bytesPerSample = bits / 8, count = Math.Min(size, (int)(r.BaseStream.Length - r.BaseStream.Position)) / bytesPerSample;
					m_Samples = new float[count];
					for (int i = 0; i < count; i++)
						m_Samples[i] = format == 3 ? (bits == 64 ? (float)r.ReadDouble() : r.ReadSingle())
							: bits == 8 ? (r.ReadByte() - 128) / 128f
							: bits == 16 ? r.ReadInt16() / 32768f
							: bits == 24 ? ((r.ReadByte() | r.ReadByte() << 8 | (sbyte)r.ReadByte() << 16) / 8388608f)
							: r.ReadInt32() / 2147483648f;
				}
				r.BaseStream.Position = Math.Min(next, r.BaseStream.Length);
			}
		}
	}

	public class AudioSource : Behaviour
	{
		double m_StartedAt;
		float m_TimeAtStart;
		bool m_Playing, m_Paused;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float spread { get; set; }
		public int priority { get; set; } = 128;
		public AudioRolloffMode rolloffMode { get; set; }

		float Elapsed => m_Playing && !m_Paused ? (float)((Time.timeAsDouble - m_StartedAt) * pitch) : 0f;
		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused || clip == null) return false;
				if (!loop && m_TimeAtStart + Elapsed >= clip.length) { m_Playing = false; m_TimeAtStart = 0f; }
				return m_Playing;
			}
		}
		/// <summary>Playback position in seconds; it advances with the virtual clock while playing.</summary>
		public float time
		{
			get
			{
				if (clip == null || clip.length <= 0f) return 0f;
				float t = m_TimeAtStart + Elapsed;
				return isPlaying || m_Paused ? (loop ? t % clip.length : Mathf.Min(t, clip.length)) : 0f;
			}
			set { m_TimeAtStart = Mathf.Max(0f, value); m_StartedAt = Time.timeAsDouble; }
		}
		public int timeSamples { get => clip == null ? 0 : (int)(time * clip.frequency); set => time = clip == null ? 0f : (float)value / clip.frequency; }

		public void Play() { if (!m_Paused) m_TimeAtStart = 0f; m_Playing = clip != null; m_Paused = false; m_StartedAt = Time.timeAsDouble; }
		/// <summary>
		/// Both delays are ignored here and the clip starts at once. Unity starts it after the
		/// delay, given in samples for Play(ulong) and in seconds for PlayDelayed.
		/// </summary>
		public void Play(ulong delay) => Play();
		public void PlayDelayed(float delay) => Play();
		/// <summary>
		/// One-shot sounds are dropped here; Unity plays the clip once alongside whatever the
		/// source is playing.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Pause() { if (!isPlaying) return; m_TimeAtStart += Elapsed; m_Paused = true; }
		public void UnPause() { if (!m_Paused) return; m_Paused = false; m_StartedAt = Time.timeAsDouble; }
		public void Stop() { m_Playing = false; m_Paused = false; m_TimeAtStart = 0f; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
