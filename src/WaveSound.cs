using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace FXMS
{
	/// <summary>
	/// The board's sound: effects and tones computed as 16-bit mono PCM, scaled by Volume and played
	/// through the waveOut calls of Win32. With no device every call is silent.
	/// </summary>
	public class WaveSound
	{
		public enum Type { CLICK, TICK, ENDS, ERRS }

		/// <summary>
		/// Volume runs from 0, silent, to MAX_VOLUME, half of full scale.
		/// </summary>
		public const byte MAX_VOLUME = 10;
		private const int SAMPLES_PER_SEC = 22050;
		/// <summary>
		/// A tone is played as buffers of 50 ms, two queued at a time; each one that is done is
		/// followed by the next until StopTone.
		/// </summary>
		private const int TONE_SAMPLES = SAMPLES_PER_SEC / 20;
		/// <summary>
		/// Semitones of the major scale. Tone n is step n above C4, so tone 7 is C5 and tone 14 C6.
		/// </summary>
		private static readonly int[] SCALE = { 0, 2, 4, 5, 7, 9, 11 };
		private static readonly uint HEADER_SIZE = (uint)Marshal.SizeOf(typeof(Win32.WAVEHDR));

		private class Buffer
		{
			public Win32.WAVEHDR header;
			public bool tone;
			public bool done;
		}

		private object sync = new object();
		private uint device;
		private bool deviceReady;
		private byte volume = MAX_VOLUME / 2;
		// Kept referenced while the device is open; the device calls it back.
		private Win32.waveOutProcDelegate waveOutProc;
		// Buffers written and not yet done, oldest first, as the device plays them.
		private Queue queued = new Queue();
		private byte tone;
		// 0 while no tone plays.
		private double toneFrequency;
		private double tonePhase;

		public WaveSound()
		{
			Win32.WAVEFORMATEX format = new Win32.WAVEFORMATEX();
			format.wFormatTag = Win32.WAVE_FORMAT_PCM;
			format.nChannels = 1;
			format.nSamplesPerSec = SAMPLES_PER_SEC;
			format.nAvgBytesPerSec = SAMPLES_PER_SEC * 2;
			format.nBlockAlign = 2;
			format.wBitsPerSample = 16;
			waveOutProc = new Win32.waveOutProcDelegate(WaveOutProc);
			try
			{
				deviceReady = Win32.waveOutOpen(out device, Win32.WAVE_MAPPER, ref format, waveOutProc, 0, Win32.CALLBACK_FUNCTION) == 0;
			}
			catch
			{
				// No sound library at all: the device stays closed.
				deviceReady = false;
			}
		}

		public byte Volume
		{
			get
			{
				return volume;
			}
			set
			{
				volume = Math.Min(value, MAX_VOLUME);
			}
		}

		public bool DeviceReady
		{
			get
			{
				return deviceReady;
			}
		}

		public void PlayClick()
		{
			PlayNotes(0.01, 2000);
		}

		public void PlayTick()
		{
			PlayNotes(0.03, 1000);
		}

		public void PlayEnds()
		{
			PlayNotes(0.12, Frequency(7), Frequency(9), Frequency(11), Frequency(14));
		}

		public void PlayErrs()
		{
			PlayNotes(0.15, 220, 0, 220);
		}

		/// <summary>
		/// Starts a tone that lasts until StopTone. Asking again for the tone that plays lets it go
		/// on, as Game1 does while a key is held.
		/// </summary>
		public void PlayTone(byte tone)
		{
			lock(sync)
			{
				if(toneFrequency != 0 && tone == this.tone)
				{
					return;
				}
				StopTone();
				this.tone = tone;
				toneFrequency = Frequency(tone);
				tonePhase = 0;
				WriteTone();
				WriteTone();
			}
		}

		public void StopTone()
		{
			lock(sync)
			{
				if(toneFrequency == 0)
				{
					return;
				}
				toneFrequency = 0;
				if(deviceReady)
				{
					Win32.waveOutReset(device);
				}
			}
		}

		private static double Frequency(byte tone)
		{
			return 261.6256 * Math.Pow(2, (12 * (tone / 7) + SCALE[tone % 7]) / 12.0);
		}

		/// <summary>
		/// Plays each frequency for the given seconds, 0 being silence, and returns when all is
		/// played.
		/// </summary>
		private void PlayNotes(double seconds, params double[] frequencies)
		{
			int count = (int)(SAMPLES_PER_SEC * seconds);
			short[] samples = new short[count * frequencies.Length];
			double phase = 0;
			for(int i = 0; i < frequencies.Length; i++)
			{
				Array.Copy(Wave(frequencies[i], count, ref phase), 0, samples, i * count, count);
			}
			lock(sync)
			{
				Buffer buffer = Write(samples, false);
				while(buffer != null && !buffer.done)
				{
					System.Threading.Monitor.Wait(sync);
				}
			}
		}

		/// <summary>
		/// A square wave at the volume, going on from phase, a fraction of a period.
		/// </summary>
		private short[] Wave(double frequency, int count, ref double phase)
		{
			short[] samples = new short[count];
			short level = (short)(short.MaxValue / 2 * volume / MAX_VOLUME);
			for(int i = 0; i < count && frequency != 0; i++)
			{
				samples[i] = phase < 0.5 ? level : (short)-level;
				phase = (phase + frequency / SAMPLES_PER_SEC) % 1.0;
			}
			return samples;
		}

		private void WriteTone()
		{
			Write(Wave(toneFrequency, TONE_SAMPLES, ref tonePhase), true);
		}

		/// <summary>
		/// Queues samples on the device; null when there is none. Called holding sync.
		/// </summary>
		private Buffer Write(short[] samples, bool tone)
		{
			if(!deviceReady)
			{
				return null;
			}
			Buffer buffer = new Buffer();
			buffer.tone = tone;
			buffer.header.dwBufferLength = (uint)(samples.Length * 2);
			buffer.header.lpData = Win32.GlobalAlloc(Win32.GPTR, buffer.header.dwBufferLength);
			Marshal.Copy(samples, 0, buffer.header.lpData, samples.Length);
			Win32.waveOutPrepareHeader(device, ref buffer.header, HEADER_SIZE);
			queued.Enqueue(buffer);
			Win32.waveOutWrite(device, ref buffer.header, HEADER_SIZE);
			return buffer;
		}

		private void WaveOutProc(uint hwo, uint uMsg, uint dwInstance, uint dwParam1, uint dwParam2)
		{
			// The device's thread must not keep the program alive once it ends.
			System.Threading.Thread.CurrentThread.IsBackground = true;
			if(uMsg != Win32.MM_WOM_DONE)
			{
				return;
			}
			lock(sync)
			{
				// The device plays buffers in the order they were written, so the oldest is done.
				Buffer buffer = (Buffer)queued.Dequeue();
				Win32.waveOutUnprepareHeader(device, ref buffer.header, HEADER_SIZE);
				Win32.GlobalFree(buffer.header.lpData);
				buffer.done = true;
				if(buffer.tone && toneFrequency != 0)
				{
					WriteTone();
				}
				System.Threading.Monitor.PulseAll(sync);
			}
		}
	}
}
