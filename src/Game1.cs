/*
 * Runs a key-echo loop on a worker thread. Start launches DoOperation through an asynchronous
 * delegate, and when it finishes the callback EndOperation raises ExitProgramEvent. While
 * GetKeyMapEvent reports a held key, the loop shows the last hex key and plays its tone; otherwise
 * it stops the tone. HexKeyDown updates keyCode, which the loop picks up on its next pass, and
 * Stop or ResetKeyDown end the loop by setting resetFlag.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace FXMS
{
	public class Game1 : Executable
	{
		private	bool resetFlag;
		private	byte keyCode;
		private	byte beforeKeyCode;

		public Game1(Memory memory) : base(memory)
		{
		}

		public override void Start(byte runMode)
		{
			this.resetFlag = false;
			// runMode is the displayed key until a hex key arrives.
			this.keyCode = runMode;
			this.beforeKeyCode = 0x00;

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
			this.keyCode = keyCode;
		}

		public override void ResetKeyDown()
		{
			resetFlag = true;
		}

		public override void RunKeyDown()
		{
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
				if(GetKeyMapEvent() != 0x00)
				{
					switch(keyCode)
					{
					case 0x3: case 0x7: case 0xB:
						UpdateHexLedEvent(keyCode, false);
						break;
					default:
						UpdateHexLedEvent(keyCode, true);
						break;
					}

					// The tone is stopped only when the key changes, so a held key's tone keeps
					// playing from one pass to the next.
					if(beforeKeyCode != keyCode)
					{
						StopToneEvent();
						beforeKeyCode = keyCode;
					}

					switch(keyCode)
					{
					case 0x0: case 0xF:
						break;
					default:
						PlayToneEvent(keyCode);
						break;
					}
				}
				else
				{
					UpdateHexLedEvent(keyCode, true);
					StopToneEvent();
				}
				Thread.Sleep(1);
			}
			while(!resetFlag);

			StopToneEvent();
		}

		private void EndOperation(IAsyncResult result)
		{
			ExitProgramEvent();
		}
	}
}
