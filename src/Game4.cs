/*
 * Runs a reaction game on a worker thread. After a level key is chosen, ten random lamps light one
 * at a time on the binary LEDs, and a hit is a matching hex key pressed while the lamp is lit. The
 * level sets how long each lamp stays lit and the gap after it. HexKeyDown sets keyFlag so the
 * loop can tell a new press from a stale keyCode. The hit count is shown on the hex LED until
 * RunKeyDown starts another game or Stop or ResetKeyDown ends it.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace FXMS
{
	public class Game4 : Executable
	{
		private	bool resetFlag;
		private	bool doneFlag;
		private	bool stopFlag;
		private	byte keyCode;
		private	bool keyFlag;
		private	byte[] question;

		public Game4(Memory memory) : base(memory)
		{
			question = new byte[10];
		}

		public override void Start(byte runMode)
		{
			UpdateBinLedEvent(0, false);
			UpdateHexLedEvent(0, false);
			this.resetFlag = false;
			this.doneFlag = false;
			this.stopFlag = false;

			try
			{
				ProgramDelegate proc = new ProgramDelegate(this.DoOperation);
				AsyncCallback callback = new AsyncCallback(this.EndOperation);
				proc.BeginInvoke(callback, null);
				UpdateWatchEvent(false);
			}
			catch
			{
				MessageBox.Show("プログラムの起動が失敗しました。", "FX-マイコン シミュレータ");
				ExitProgramEvent();
			}
		}

		public override void Stop()
		{
			stopFlag = true;
			doneFlag = true;
		}

		public override void HexKeyDown(byte keyCode)
		{
			this.keyCode = keyCode;
			keyFlag = true;
		}

		public override void ResetKeyDown()
		{
			resetFlag = true;
		}

		public override void RunKeyDown()
		{
			doneFlag = false;
		}

		public override void IncrKeyDown()
		{
		}

		public override void AdrSetKeyDown()
		{
		}

		private void DoOperation()
		{
			do
			{
				UpdateHexLedEvent(0, false);
				CreateQuestion();
				int litTime = 0;
				int gapTime = 0;

				do
				{
					keyFlag = false;
					// keyCode is reset to F so that a stop, which ends the wait without a press,
					// cannot reuse an earlier level key.
					keyCode = 0xF;
					while(!keyFlag && !stopFlag)
					Thread.Sleep(100);

					// Keys 0, 4, 8 and C choose the level; litTime and gapTime count steps of
					// 5 ms, e.g. 250 gives 1250 ms.
					switch(keyCode)
					{
						case 0x0:
							litTime = 250;
							gapTime = 200;
							break;
						case 0x4:
							litTime = 230;
							gapTime = 195;
							break;
						case 0x8:
							litTime = 180;
							gapTime = 195;
							break;
						case 0xC:
							litTime = 90;
							gapTime = 185;
							break;
					}
					// Any other key leaves litTime at zero and waits for another key.
					if(litTime != 0)
					{
						PlaySoundEvent(WaveSound.Type.CLICK);
						break;
					}
				}
				while(!stopFlag);

				DateTime endTime = DateTime.Now;
				// This spins without sleeping for 975 ms before the first lamp and ends early on
				// stop.
				endTime = endTime.AddMilliseconds(975);
				do
				{
					// ウェイト
				}
				while(endTime.CompareTo(DateTime.Now) > 0 && !stopFlag);

				byte count = 0;
				for(int i=0; i<10 && !stopFlag; i++)
				{
					// Value n lights bit n, so 3 lights 0x08 and key 3 is the hit. Values stay
					// between 0 and 6, so the power always fits a byte.
					UpdateBinLedEvent((byte)Math.Pow(2, question[i]), true);
					// keyFlag is cleared for each lamp, so presses during the previous gap are not
					// counted.
					keyFlag = false;
					endTime = DateTime.Now;
					endTime = endTime.AddMilliseconds(litTime * 5);
					while(endTime.CompareTo(DateTime.Now) > 0 && !stopFlag)
					{
						if(keyFlag)
						{
							if(keyCode == question[i])
							{
								PlayToneEvent(14);
								Thread.Sleep(20);
								StopToneEvent();
								count++;
							}
							// Any press ends the lit period, hit or miss, so each lamp scores at
							// most once.
							break;
						}
						else
						{
							Thread.Sleep(1);
						}
					}
					UpdateBinLedEvent(0, false);
					endTime = DateTime.Now;
					endTime = endTime.AddMilliseconds(gapTime * 5);
					do
					{
						// ウェイト
					}
					while(endTime.CompareTo(DateTime.Now) > 0 && !stopFlag);
				}

				if(stopFlag)
				{
					break;
				}

				PlaySoundEvent(WaveSound.Type.ENDS);
				UpdateHexLedEvent(count, true);
				resetFlag = false;
				doneFlag = true;
				while(doneFlag && !resetFlag && !stopFlag)
				{
					Thread.Sleep(100);
				}
			}
			while(!resetFlag && !stopFlag);
		}

		private void EndOperation(IAsyncResult result)
		{
			ExitProgramEvent();
		}

		private void CreateQuestion()
		{
			Random rand = new Random((int)DateTime.Now.Ticks);
			for(int i=0; i<10; i++)
			{
				question[i] = (byte)(rand.Next(7));
			}
		}
	}
}
