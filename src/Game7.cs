using System;
using System.Windows.Forms;

namespace FXMS {
	/// <summary>
	/// GAME7の動作を行うクラスです。
	/// </summary>
	public class Game7 : Executable {
		private bool resetFlag;		// 終了動作フラグ
		private bool doneFlag;		// ゲーム終了フラグ
		private bool stopFlag;		// 終了動作フラグ
		private byte pc;			// プログラムコントロールポインタ
		private byte tempo;			// テンポ

		/// <summary>
		/// Game7クラスのコンストラクタです。
		/// </summary>
		/// <param name="memory">メモリの参照</param>
		public Game7(Memory memory) : base(memory) {}

		/// <summary>
		/// ゲームを開始します。
		/// </summary>
		/// <param name="runMode">RunMode.RUN,RunMode.SUSPENDED</param>
		public override void Start(byte runMode) {
			// LEDを消灯 
			UpdateBinLedEvent(0, false);
			UpdateHexLedEvent(0, false);
			resetFlag = false;	// 終了動作フラグ初期化
			doneFlag = false;	// ゲーム終了フラグ初期化
			stopFlag = false;	// 終了動作フラグ初期化
			pc = 0;				// プログラムコントロールポインタ初期化
			// memory[0] holds the tempo, and the Morse codes start at address 1. Each loop in the
			// Play methods waits (tempo+1)×n steps of 10 ms. With tempo 0, a ton sounds for 30 ms.
			tempo = memory[pc++];	// テンポ取得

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
			resetFlag = true;	// 終了動作開始
		}

		/// <summary>
		/// RUNKEYが押されたときに呼び出されます。
		/// </summary>
		public override void RunKeyDown() {
			// Clearing doneFlag after code 0x0E plays the sequence again from address 1.
			doneFlag = false;	// ゲーム終了フラグ解消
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
			do {
				if(doneFlag) {
					// While finished, the loop idles here until RUN, RESET or Stop.
					Sleep(100);
				}
				else {
					switch(memory[pc]) {
						case 0x0E :		// 00001110
							doneFlag = true;	// ゲーム終了フラグ設定
							// Address 1 is the first code after the tempo byte. pc must never be
							// set back to 0, or the tempo byte would be played as a code.
							pc = 1;
							break;
						case 0x0F :		// 00001111 繰り返し
							pc = 1;
							break;
						default :		// モールス
							// Each byte plays two symbols. pc advances one byte per code until
							// 0x0E or 0x0F is reached.
							PlayMorse(memory[pc++]);
							break;
					}
				}
			}
			while(!resetFlag && !stopFlag);
		}

		/// <summary>
		/// プログラム終了の際に呼び出されます。
		/// </summary>
		/// <param name="result"></param>
		private void EndOperation(IAsyncResult result) {
			this.ExitProgramEvent();
		}

		/// <summary>
		/// モールス符号対応の音を発声
		/// </summary>
		/// <param name="code">モールス符号</param>
		private void PlayMorse(byte code) {
			// Codes above 13, apart from 0x0E and 0x0F, play nothing, and pc simply moves past
			// them.
			switch(code) {
				case  0 : PlayTon();   PlayTon();		break;
				case  1 : PlayTon();   PlayToo();		break;
				case  2 : PlayTon();   PlaySpace();		break;
				case  3 : PlayTon();   PlayBreak();		break;
				case  4 : PlayToo();   PlayTon();		break;
				case  5 : PlayToo();   PlayToo();		break;
				case  6 : PlayToo();   PlaySpace();		break;
				case  7 : PlayToo();   PlayBreak();		break;
				case  8 : PlaySpace(); PlayTon();		break;
				case  9 : PlaySpace(); PlayToo();		break;
				case 10 : PlayNone1();					break;
				case 11 : PlayNone2();					break;
				case 12 : PlayBreak(); PlayTon();		break;
				case 13 : PlayBreak(); PlayToo();		break;
			}
		}

		/// <summary>
		/// tonの発声
		/// </summary>
		private void PlayTon() {
			// tonを発声
			PlayToneEvent(14);	// C6
			// A ton sounds for 3 units and is followed by 3 units of silence. A too sounds for 6
			// units, also followed by 3.
			for(int index = 0; index < (tempo+1) * 3 && !stopFlag; index++) Sleep( 10);
			StopToneEvent();
			for(int index = 0; index < (tempo+1) * 3 && !stopFlag; index++) Sleep( 10);
		}

		/// <summary>
		/// tooの発声
		/// </summary>
		private void PlayToo() {
			// tooを発声
			PlayToneEvent(14);	// C6
			for(int index = 0; index < (tempo+1) * 6 && !stopFlag; index++) Sleep( 10);
			StopToneEvent();
			for(int index = 0; index < (tempo+1) * 3 && !stopFlag; index++) Sleep( 10);
		}

		/// <summary>
		/// space分のウェイト
		/// </summary>
		private void PlaySpace() {
			// space分のウェイト
			for(int index = 0; index < (tempo+1) * 9 && !stopFlag; index++) Sleep(10);
		}

		/// <summary>
		/// break分のウェイト
		/// </summary>
		private void PlayBreak() {
			// break分のウェイト
			for(int index = 0; index < (tempo+1) * 15 && !stopFlag; index++) Sleep( 10);
		}

		/// <summary>
		/// none1分のウェイト
		/// </summary>
		private void PlayNone1() {
			// none1分のウェイト
			for(int index = 0; index < (tempo+1) * 17 && !stopFlag; index++) Sleep( 10);
		}

		/// <summary>
		/// none2分のウェイト
		/// </summary>
		private void PlayNone2() {
			// none2分のウェイト
			for(int index = 0; index < (tempo+1) * 23 && !stopFlag; index++) Sleep( 10);
		}

		/// <summary>
		/// msec待ち
		/// </summary>
		/// <param name="msec">msec</param>
		private void Sleep(int msec) {
			// msec待ち
			DateTime nextTime = DateTime.Now;	// 次回発音時間
			nextTime = nextTime.AddMilliseconds(msec);
			while(nextTime.CompareTo(DateTime.Now) > 0  && !stopFlag) ;
		}
	}
}
