using System;
using System.Windows.Forms;

namespace FXMS {
	/// <summary>
	/// GAME6の動作を行うクラスです。
	/// </summary>
	public class Game6 : Executable {
		private bool stopFlag;	// 終了動作フラグ

		/// <summary>
		/// Game6クラスのコンストラクタです。
		/// </summary>
		/// <param name="memory">メモリの参照</param>
		public Game6(Memory memory) : base(memory) {}

		/// <summary>
		/// ゲームを開始します。
		/// </summary>
		/// <param name="runMode">RunMode.RUN,RunMode.SUSPENDED</param>
		public override void Start(byte runMode) {
			// LEDを消灯 
			UpdateBinLedEvent(0, false);
			UpdateHexLedEvent(0, false);
			stopFlag = false;	// 終了動作フラグ初期化

			try {
				// コントロールを動かすためマルチスレッドで動作させます
				ProgramDelegate p = new ProgramDelegate(DoOperation);
				AsyncCallback cb = new AsyncCallback(this.EndOperation);
				p.BeginInvoke(cb, null);
				// ウォッチ画面更新
				UpdateWatchEvent(false);
			}
			catch {
				MessageBox.Show("プログラムの起動が失敗しました。","FX-マイコン シミュレータ");
				this.ExitProgramEvent();
			}
		}

		/// <summary>
		/// プログラム終了の際に呼び出されます。
		/// </summary>
		public override void Stop() {
			stopFlag = true;	// 終了動作開始
		}

		/// <summary>
		/// 16進KEYが押されたときに呼び出されます。
		/// </summary>
		/// <param name="keyCode">押されたキーコード</param>
		public override void HexKeyDown(byte keyCode) {
		}

		/// <summary>
		/// RESETが押されたときに呼び出されます。
		/// </summary>
		public override void ResetKeyDown() {
		}

		/// <summary>
		/// RUNKEYが押されたときに呼び出されます。
		/// </summary>
		public override void RunKeyDown() {
		}

		/// <summary>
		/// INCRKEYが押されたときに呼び出されます。
		/// </summary>
		public override void IncrKeyDown() {
		}

		/// <summary>
		/// ADRSETKEYが押されたときに呼び出されます。
		/// </summary>
		public override void AdrSetKeyDown() {
		}

		/// <summary>
		/// ゲーム本体を実行します。
		/// </summary>
		private void DoOperation() {
			// ゲーム開始
			// LED初期化
			UpdateBinLedEvent((byte)((memory[0]<<4)|memory[1]), true);
			// memory[0] holds minutes and memory[1]/memory[2] hold the two digits of the seconds.
			// A time of 0:00:00 skips the loop and plays ENDS right away.
			UpdateHexLedEvent(memory[2], true);
			DateTime nextTime = DateTime.Now;	// 次回発音時間
			// The next tick is scheduled from the previous deadline, not from the current time, so
			// work in the loop does not add up as drift.
			nextTime = nextTime.AddSeconds(1);
			while((memory[0] != 0 || memory[1] != 0 || memory[2] != 0) && !stopFlag) {
				// 1秒ごとにtickを発声
				while(nextTime.CompareTo(DateTime.Now) > 0 && !stopFlag) {
					System.Threading.Thread.Sleep(1);
				}
				// 16進,2進LED減らす
				nextTime = nextTime.AddSeconds(1);
				if(stopFlag)	break;	// 中断処理
				if(memory[2] > 0)
					memory[2] -= 1;
				else if(memory[1] > 0) {
					memory[1] -= 1;
					memory[2] = 9;
				}
				else {
					// When the seconds reach zero, one minute is borrowed and the seconds restart
					// at 59. For example, 1,0,0 becomes 0,5,9.
					memory[0] -= 1;
					memory[1] = 5;
					memory[2] = 9;
				}
				UpdateBinLedEvent((byte)((memory[0]<<4)|memory[1]), true);
				UpdateHexLedEvent(memory[2], true);
				// No TICK sounds on the final zero, so the ENDS buzzer is the only sound at that
				// point.
				if(memory[0] != 0 || memory[1] != 0 || memory[2] != 0) PlaySoundEvent(WaveSound.Type.TICK);
			}
			if(!stopFlag) PlaySoundEvent(WaveSound.Type.ENDS);	// ブザー発音
		}

		/// <summary>
		/// プログラム終了の際に呼び出されます。
		/// </summary>
		/// <param name="result"></param>
		private void EndOperation(IAsyncResult result) {
			this.ExitProgramEvent();
		}
	}
}
