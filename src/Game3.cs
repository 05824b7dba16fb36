/*
 * Runs a memory game on a worker thread. Each round plays a longer tone sequence, and the player
 * repeats it on the hex keys. CreateQuestion fixes the sequence, PlayQuestion plays part of it,
 * and AnswerQuestion checks the keys and returns the number of rounds cleared. A wrong key or ten
 * cleared rounds set doneFlag. The score then stays shown until RunKeyDown starts a new game or
 * Stop or ResetKeyDown ends it.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace FXMS
{
	public class Game3 : Executable
	{
		private	bool resetFlag;
		private	bool doneFlag;
		private	bool stopFlag;
		private	byte keyCode;
		private	byte[] question;

		public Game3(Memory memory) : base(memory)
		{
			question = new byte[11];
		}

		public override void Start(byte runMode)
		{
			UpdateBinLedEvent(0, false);
			UpdateHexLedEvent(0, false);
			this.resetFlag = false;
			this.doneFlag = false;
			this.stopFlag = false;
			this.keyCode = runMode;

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
			// Stop also sets doneFlag, so the key wait in AnswerQuestion and the round loop end at
			// once.
			stopFlag = true;
			doneFlag = true;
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
				CreateQuestion();
				byte answer = 0;

				do
				{
					// Round c = answer + 1 plays c + 1 tones, because index 0 is the fixed first
					// tone; round 1 plays two.
					PlayQuestion(answer + 1);
					answer = AnswerQuestion(answer + 1);

					if(answer == 10)
					{
						PlaySoundEvent(WaveSound.Type.ENDS);
						doneFlag = true;
					}

					if(!doneFlag)
					{
						UpdateHexLedEvent(keyCode, false);
						System.Threading.Thread.Sleep(800);
					}
				}
				while(!doneFlag);

				// 正解数表示
				UpdateHexLedEvent(answer, true);

				// This clears any reset pressed during play, so only a reset while the score is
				// shown ends the program.
				resetFlag = false;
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
			// The first tone is always 3. Next(1, 15) fills the other ten with 1 through 14, so 0
			// and F, which the key wait skips, never occur.
			question[0] = 0x3;
			for(int i=1; i<11; i++)
			{
				question[i] = (byte)(rand.Next(1, 15));
			}
		}

		private void PlayQuestion(int count)
		{
			// 点灯一時解除
			UpdateHexLedEvent(keyCode, false);
			// 問題出力
			for(int i=0; i<=count; i++)
			{
				PlayToneEvent(question[i]);
				Thread.Sleep(400);
				StopToneEvent();
			}
		}

		private byte AnswerQuestion(int count)
		{
			UpdateHexLedEvent(keyCode, true);
			// keyCode is cleared before waiting, so only a key pressed after this point counts.
			keyCode = 0x0;

			for(int i=0; i<11 && !doneFlag; i++)
			{
				do
				{
					// キー入力待ち
					Thread.Sleep(1);
				}
				while((keyCode == 0x0 || keyCode == 0xF) && !doneFlag);

				if(keyCode != 0x0 && keyCode != 0xF)
				{
					byte temp = keyCode;
					keyCode = 0x0;
					UpdateHexLedEvent(temp, false);

					if(question[i] == temp)
					{
						PlayToneEvent(temp);
						Thread.Sleep(400);
						StopToneEvent();

						// Reaching i == count means the whole sequence was repeated. count is
						// raised so that a cleared round c returns c, while a wrong key returns c
						// - 1, the previous score.
						if(i == count)
						{
							count++;
							break;
						}
						UpdateHexLedEvent(temp, true);
					}
					else
					{
						PlaySoundEvent(WaveSound.Type.ERRS);
						doneFlag = true;
					}
				}
			}
			return (byte)(count - 1);
		}
	}
}
