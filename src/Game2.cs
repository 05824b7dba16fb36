/*
 * Plays a tune stored in memory on a worker thread. Cell 0 holds the tempo, and pitch/length pairs
 * follow from cell 1. Pitch 0 is a rest. Pitch F with length F ends the tune, and pitch F with any
 * other length repeats it from cell 1. RunKeyDown clears doneFlag to play the tune again, and Stop
 * or ResetKeyDown end the loop.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace FXMS
{
	public class Game2 : Executable
	{
		private	bool resetFlag;
		private	bool doneFlag;
		private	byte pc;
		private	byte tempo;

		public Game2(Memory memory) : base(memory)
		{
		}

		public override void Start(byte runMode)
		{
			UpdateHexLedEvent(0, false);
			this.resetFlag = false;
			this.doneFlag = false;
			this.pc = 0;
			this.tempo = memory[this.pc++];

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
			this.resetFlag = true;
		}

		public override void HexKeyDown(byte keyCode)
		{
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
				if(doneFlag)
				{
					Thread.Sleep(100);
				}
				else
				{
					byte pitch = memory[pc++];
					byte length = memory[pc++];
					if(pitch == 0x0F)
					{
						if(length == 0x0F)
						{
							doneFlag = true;
						}
						// pc returns to cell 1 in both cases, so RunKeyDown after the end replays
						// from the first pair.
						pc = 0x01;
					}
					else
					{
						if(pitch != 0x00)
						{
							PlayToneEvent(pitch);
						}
						DateTime endTime = DateTime.Now;
						// For example, length 3 and tempo 7 give 4 * 8 * 1000 / 64 = 500 ms.
						endTime = endTime.AddMilliseconds((length + 1) * (tempo + 1) * 1000 / 64);
						while(endTime.CompareTo(DateTime.Now) > 0 && !resetFlag)
						{
							Thread.Sleep(1);
						}
						if(pitch != 0x00)
						{
							StopToneEvent();
						}
					}
				}
			}
			while(!resetFlag);
		}

		private void EndOperation(IAsyncResult result)
		{
			ExitProgramEvent();
		}
	}
}
