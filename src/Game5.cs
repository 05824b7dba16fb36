using System;
using System.Windows.Forms;

namespace FXMS {
	/// <summary>
	/// GAME5の動作を行うクラスです。
	/// </summary>
	public class Game5 : Executable {
		/// <summary>
		/// Set by ResetKeyDown; the outer loop of DoOperation ends only after the current game
		/// finishes or while the end-of-game wait is running.
		/// </summary>
		private bool resetFlag;		// 終了動作フラグ
		private bool doneFlag;		// ゲーム終了フラグ
		private bool stopFlag;		// 終了動作フラグ

		/// <summary>
		/// Game5クラスのコンストラクタです。
		/// </summary>
		/// <param name="memory">メモリの参照</param>
		public Game5(Memory memory) : base(memory) {}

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
			doneFlag = true;	// ゲーム終了フラグ設定
		}

		/// <summary>
		/// 16進KEYが押されたときに呼び出されます。
		/// </summary>
		/// <param name="keyCode">押されたキーコード</param>
		public override void HexKeyDown(byte keyCode) {
		}

		/// <summary>
		/// RESETKEYが押されたときに呼び出されます。
		/// </summary>
		public override void ResetKeyDown() {
			resetFlag = true;	// 終了動作開始
		}

		/// <summary>
		/// RUNKEYが押されたときに呼び出されます。
		/// </summary>
		public override void RunKeyDown() {
			// Releasing doneFlag ends the end-of-game wait, and the outer loop then starts a new
			// match with both scores at zero.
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
				byte totalMagical = 0;	//マジカルランプ　得点
				byte totalPlayer = 0;	//プレイヤーランプ　得点
				// The ball starts on bit 6. Six steps in either direction reach bit 0 or bit 6
				// again, so the position stays within the eight binary LEDs.
				byte ballPosition = 6;
				bool positiveFlag = false;

				do {
					// 開始合図
					UpdateBinLedEvent( (byte)Math.Pow(2, ballPosition), true);

					// キー入力待ち
					ushort keyWait;
					do {
						keyWait = GetKeyMapEvent();
						if(positiveFlag) {
							// Serve key: bit 0x08 when the ball will move up and bit 0x01 when it
							// will move down. This is the same key that returns the ball at the
							// far end.
							if((keyWait & 0x08) == 0x08) break;
						}
						else {
							if((keyWait & 0x01) == 0x01) break;
						}
						System.Threading.Thread.Sleep(10);
					}
					while(!stopFlag);

					// Each serve resets the speed. A successful return then changes it for the
					// next pass.
					int sleepTime = 120;

					// ゲーム開始
					while(!stopFlag) {
						bool goFlag = false;	// GOボタン押すとON
						// A press on steps 0 to 2 is too early. It locks out any later return
						// during this pass, so pressing early and holding the key counts as a
						// miss.
						bool inputFlag = false;	// GOボタン押した時にON

						for(int countIndex = 0; countIndex < 6; countIndex++) {
							// 位置情報更新
							ballPosition = (byte)(positiveFlag ? (ballPosition+1) : (ballPosition-1));
							// 移動
							UpdateBinLedEvent( (byte)Math.Pow(2, ballPosition), true);
							DateTime nextTime = DateTime.Now;
							nextTime = nextTime.AddMilliseconds(sleepTime);
							bool soundFlag = true;
							while(nextTime.CompareTo(DateTime.Now) > 0  && !stopFlag) {
								if(soundFlag) {
									// クリック音発声
									PlaySoundEvent(WaveSound.Type.CLICK);
									soundFlag = false;
								}

								// 進行方向に応じて、キー取得
								ushort key1 = GetKeyMapEvent();
								// GOが押されているかを検証
								if(!inputFlag && !goFlag) {
									if(positiveFlag && (key1 & 0x01) == 0x01) {
										if(countIndex >= 3) goFlag = true;
										else inputFlag = true;
									}else if(!positiveFlag && (key1 & 0x08) == 0x08) {
										if(countIndex >= 3) goFlag = true;
										else inputFlag = true;
									}
									if(goFlag) {
										switch(countIndex) {
											// A later return gives a faster ball. At step 3 the
											// ball steps every 200 ms, at step 4 every 80 ms and
											// at step 5 every 32 ms.
											case 3 : sleepTime = 200; break;
											case 4 : sleepTime =  80; break;
											case 5 : sleepTime =  32; break;
										}
									}
								}
							}
						}
						if(stopFlag)	break;		// 中断処理

						// 方向の反転
						positiveFlag = !positiveFlag;

						// -------------------------------------
						// 勝敗を反映
						// -------------------------------------
						if(goFlag) {
							PlayToneEvent(14);
							System.Threading.Thread.Sleep(20);
							StopToneEvent();
						}
						else {
							// Direction has already been flipped, so positiveFlag now names the
							// side that scores.
							if(positiveFlag) totalPlayer += 1;
							else totalMagical += 1;
							// The ERRS sound plays only for a point that does not end the match;
							// the final point is followed by ENDS instead.
							if(totalPlayer >= 7 || totalMagical >= 7) break;

							PlaySoundEvent(WaveSound.Type.ERRS);
							break;
						}
					}
				}
				while(!stopFlag && totalMagical < 7 && totalPlayer < 7);
				if(stopFlag)	break;		// 中断処理

				// ゲーム終了
				PlaySoundEvent(WaveSound.Type.ENDS);
				// Upper nibble shows totalPlayer and lower nibble shows totalMagical. For example, 7
				// to 3 displays 0x73. Both values are at most 7, so they fit.
				UpdateBinLedEvent( (byte)((totalPlayer<<4) | totalMagical), true);
				resetFlag = false;	// リセットフラグ解消
				doneFlag = true;	// ゲーム終了フラグ設定
				// RUNキーが押された or リセットされた時点で終了
				while(doneFlag && !resetFlag && !stopFlag) {
					System.Threading.Thread.Sleep(100);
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
	}
}
