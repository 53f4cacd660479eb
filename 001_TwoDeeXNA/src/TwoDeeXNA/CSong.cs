/*
 * Streams an ADPCM file from the title container into a DynamicSoundEffectInstance one block at a
 * time. The constructor sizes the instance from the stream's sample rate and channel count, then
 * primes it with two buffers. Callers attach to BufferNeeded and call QueueBuffers to supply more
 * data. Close stops and releases both objects.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace TwoDeeXNA
{
	public class CSong
	{
		public DynamicSoundEffectInstance Instance
		{
			get { return m_Instance; }
		}

		public EventHandler<EventArgs> BufferNeeded
		{
			set { m_Instance.BufferNeeded += value; }
		}

		public void Close()
		{
			if (m_Instance != null)
			{
				m_Instance.Stop();
				m_Instance.Dispose();
			}

			if (m_ADPCMStream != null)
			{
				m_ADPCMStream.Dispose();
				m_ADPCMStream = null;
			}
		}

		public CSong(string filename)
		{
			m_strFilename = filename;

			System.IO.Stream stream = TitleContainer.OpenStream(m_strFilename);
			m_ADPCMStream = new Decoder.CADPCMStream(stream);

			m_Instance = new DynamicSoundEffectInstance(m_ADPCMStream.GetSamplesPerSecond(),
				m_ADPCMStream.GetChannels() == 2 ? AudioChannels.Stereo : AudioChannels.Mono);

			m_bLooping = true;

			QueueBuffers();
			QueueBuffers();
		}

		public void QueueBuffers()
		{
			byte[] bytes = m_ADPCMStream.DecodeNextBlock();
			// At end of stream with looping on, the stream is rewound and decoding restarts from
			// the beginning. With looping off, nothing is submitted.
			if ((bytes == null) && m_bLooping)
			{
				m_ADPCMStream.Rewind();
				bytes = m_ADPCMStream.DecodeNextBlock();
			}

			if (bytes != null)
			{
				m_Instance.SubmitBuffer(bytes);
			}
		}

		private DynamicSoundEffectInstance m_Instance;
		private Decoder.CADPCMStream m_ADPCMStream;
		public bool m_bLooping;
		private string m_strFilename;
	}
}
