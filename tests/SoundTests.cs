/*
 * Each test opens a new WaveSound whose output goes, through WINMM_OUT, to a file in a fresh
 * folder. The test then reads the appended bytes back as 16-bit samples.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;

namespace FXMS.Tests
{
	/// <summary>
	/// WaveSound as heard through the sound-device stand-in, which appends what it plays to WINMM_OUT:
	/// 16-bit mono samples at 22050 Hz.
	/// </summary>
	[TestFixture]
	public class SoundTests
	{
		private const double RATE = 22050;
		private string file;
		private WaveSound sound;

		[SetUp]
		public void Open()
		{
			file = Path.Combine(Board.NewFolder(), "sound.raw");
			Environment.SetEnvironmentVariable("WINMM_OUT", file);
			sound = new WaveSound();
			Assert.IsTrue(sound.DeviceReady);
		}

		[TearDown]
		public void Close()
		{
			Directory.Delete(Path.GetDirectoryName(file), true);
		}

		public static short[] Samples(string file, long from)
		{
			byte[] bytes = File.ReadAllBytes(file);
			// from is a byte offset, so the bytes after it hold half as many samples; an odd last
			// byte is dropped.
			short[] samples = new short[(bytes.Length - from) / 2];
			Buffer.BlockCopy(bytes, (int)from, samples, 0, samples.Length * 2);
			return samples;
		}

		private double HeardFrequency(byte tone)
		{
			long from = File.Exists(file) ? new FileInfo(file).Length : 0;
			sound.PlayTone(tone);
			Thread.Sleep(300);
			sound.StopTone();
			short[] samples = Samples(file, from);
			int changes = 0;
			for(int i = 1; i < samples.Length; i++)
			{
				// A square wave changes sign twice per period.
				if((samples[i] < 0) != (samples[i - 1] < 0)) changes++;
			}
			// About 0.3 s at C6 gives roughly 6615 samples and 628 sign changes: 314 periods / 0.3
			// s ≈ 1046.7 Hz.
			return changes / 2 / (samples.Length / RATE);
		}

		[Test]
		public void TonesRiseAlongTheScaleToC6AndStopTone()
		{
			Assert.AreEqual(1046.5, HeardFrequency(14), 10, "tone 14 is C6");
			Assert.AreEqual(523.25, HeardFrequency(7), 10, "tone 7 is C5");
			Assert.AreEqual(293.66, HeardFrequency(1), 10, "tone 1 is D4");
			long stopped = new FileInfo(file).Length;
			Thread.Sleep(200);
			// Once StopTone has run, the file must not grow over the next 200 ms.
			Assert.AreEqual(stopped, new FileInfo(file).Length, "StopTone ends the tone");
		}

		[Test]
		public void EffectsPlayToTheEndAtTheVolume()
		{
			Stopwatch watch = Stopwatch.StartNew();
			sound.PlayEnds();
			// Four notes of 0.12 s make 480 ms.
			Assert.GreaterOrEqual(watch.ElapsedMilliseconds, 450, "PlayEnds returns when played");
			long from = new FileInfo(file).Length;
			sound.Volume = 2;
			sound.PlayClick();
			int quiet = Samples(file, from).Max(s => Math.Abs((int)s));
			from = new FileInfo(file).Length;
			sound.Volume = WaveSound.MAX_VOLUME;
			sound.PlayClick();
			int loud = Samples(file, from).Max(s => Math.Abs((int)s));
			Assert.Greater(quiet, 0);
			// Volume 2 peaks at 16383 * 2 / 10 = 3276 and volume 10 at 16383. 16383 / 5 = 3276,
			// within 164.
			Assert.AreEqual(loud / 5, quiet, loud / 100 + 1);
		}
	}
}
