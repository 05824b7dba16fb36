using System;
using System.Windows.Forms;
using System.Threading;

namespace FXMS
{
	/// <summary>
	/// FXマイコン用エグゼキュータの実装
	/// </summary>
	/// <remarks>
	/// <para>
	/// 次のエグゼキュータの機能を具体化します。
	///	<list type="bullet">
	///		<item><description>実行制御</description></item>
	///		<item><description>操作オペレータ / サービスオペレータ</description></item>
	///		<item><description>レジスタ / フラグレジスタ</description></item>
	///	</list>
	/// </para>
	/// <para>
	/// インスタンスは動作シミュレータにより作成されます。
	/// 動作シミュレータのイベントハンドラを登録して、各動作をイベントとして通知出来ます。
	/// <list type="bullet">
	///		<item><description>ProgramDelegate（プログラム停止）</description></item>
	///		<item><description>UpdateDelegate（状態変更による画面の更新）</description></item>
	///		<item><description>WaveSoundDelegate（サウンドの再生）</description></item>
	///		<item><description>ToneSoundDelegate（トーン報音）</description></item>
	/// </list>
	/// </para>
	/// </remarks>
	public class Mp1312 : Executable
	{
		//============== constant =======================================

		/// <summary>
		/// フラグビット（動作シミュレータ/実行中）
		/// </summary>
		const byte FLAGBIT_EXEC = 0x01;

		/// <summary>
		/// フラグビット（操作パネル/実行操作）
		/// </summary>
		const byte FLAGBIT_CLICK = 0x01;

		/// <summary>
		/// フラグビット（操作パネル/桁P操作）
		/// </summary>
		const byte FLAGBIT_RPORT = 0x02;

		/// <summary>
		/// フラグビット（操作パネル/STEP操作）
		/// </summary>
		const byte FLAGBIT_STEP = 0x04;

		//============== constant(call service operator)=====================

		/// <summary>
		/// オペコード番号（操作オペレータ）
		/// </summary>
		#region Operation
		public const byte OPECODE_KA	= 0x00;
		public const byte OPECODE_AO	= 0x01;
		public const byte OPECODE_CH	= 0x02;
		public const byte OPECODE_CY	= 0x03;
		public const byte OPECODE_AM	= 0x04;
		public const byte OPECODE_MA	= 0x05;
		public const byte OPECODE_MP	= 0x06;
		public const byte OPECODE_MM	= 0x07;

		public const byte OPECODE_TIA	= 0x08;
		public const byte OPECODE_AIA	= 0x09;
		public const byte OPECODE_TIY	= 0x0a;
		public const byte OPECODE_AIY	= 0x0b;
		public const byte OPECODE_CIA	= 0x0c;
		public const byte OPECODE_CIY	= 0x0d;
		public const byte OPECODE_CAL	= 0x0e;
		public const byte OPECODE_JUMP	= 0x0f;

		#endregion

		/// <summary>
		/// オペコード番号（サービスオペレータ）
		/// </summary>
		#region Service
		public const byte OPECODE_CAL_RSTO	= 0x00;
		public const byte OPECODE_CAL_SETR	= 0x01;
		public const byte OPECODE_CAL_RSTR	= 0x02;
		public const byte OPECODE_CAL_INPT	= 0x03;
		public const byte OPECODE_CAL_CMPL	= 0x04;
		public const byte OPECODE_CAL_CHNG	= 0x05;
		public const byte OPECODE_CAL_SIFT	= 0x06;
		public const byte OPECODE_CAL_ENDS	= 0x07;
		public const byte OPECODE_CAL_ERRS	= 0x08;
		public const byte OPECODE_CAL_SHTS	= 0x09;
		public const byte OPECODE_CAL_LONS	= 0x0a;
		public const byte OPECODE_CAL_SUND	= 0x0b;
		public const byte OPECODE_CAL_TIMR	= 0x0c;
		public const byte OPECODE_CAL_DSPR	= 0x0d;
		public const byte OPECODE_CAL_DEMM	= 0x0e;
		public const byte OPECODE_CAL_DEMP	= 0x0f;
		#endregion

		//============== variable =======================================

		/// <summary>
		/// プログラム選択
		/// </summary>
		bool resetFlag;
		
		/// <summary>
		/// プログラム実行
		/// </summary>
		bool stepFlag;

		/// <summary>
		/// プログラム進行
		/// </summary>
		bool contFlag;

		/// <summary>
		/// 2進LEDの更新
		/// </summary>
		bool rPortFlag;

		/// <summary>
		/// 操作音
		/// </summary>
		bool clickFlag;
		
		/// <summary>
		/// バイナリＬＥＤ
		/// </summary>
		byte binLed;

		/// <summary>
		/// キー入力（一時保管場所）
		/// </summary>
		byte keyCode;

		/// <summary>
		/// プログラムカウンタ
		/// </summary>
		byte pc;

		/// <summary>
		/// フラグレジスタ
		/// </summary>
		byte Fr;

		/// <summary>
		/// operator delegate for "Operator Method"
		/// </summary>
		delegate void OperationDelegate();

		/// <summary>
		/// operator call table for "Operator Method"
		/// </summary>
		OperationDelegate[] operation;

		/// <summary>
		/// operator delegate for "Call Servce Method"
		/// </summary>
		OperationDelegate[] service;

		//============== constructor/run control ========================

		/// <summary>
		/// メモリを指定してエグゼキュータのインスタンスを作成
		/// </summary>
		/// <remarks>
		/// オペレータテーブルを作成します。
		/// </remarks>
		/// <param name="memory">データメモリインスタンス</param>
		public Mp1312(Memory memory) : base(memory)
		{
		
			// operator initialize
			operation      = new OperationDelegate[16];
			// Slot index equals the 4-bit opcode fetched from program memory, so the table needs
			// all 16 entries; memory values are masked to 0..15, so any fetch lands in range.
			operation[0x0] = new OperationDelegate(OpeKA);
			operation[0x1] = new OperationDelegate(OpeAO);
			operation[0x2] = new OperationDelegate(OpeCH);
			operation[0x3] = new OperationDelegate(OpeCY);
			operation[0x4] = new OperationDelegate(OpeAM);
			operation[0x5] = new OperationDelegate(OpeMA);
			operation[0x6] = new OperationDelegate(OpeMP);
			operation[0x7] = new OperationDelegate(OpeMM);
			operation[0x8] = new OperationDelegate(OpeTIA);
			operation[0x9] = new OperationDelegate(OpeAIA);
			operation[0xa] = new OperationDelegate(OpeTIY);
			operation[0xb] = new OperationDelegate(OpeAIY);
			operation[0xc] = new OperationDelegate(OpeCIA);
			operation[0xd] = new OperationDelegate(OpeCIY);
			operation[0xe] = new OperationDelegate(OpeCAL);
			operation[0xf] = new OperationDelegate(OpeJUMP);

			// call service operator initialize
			service		   = new OperationDelegate[16];
			// Indexed by the nibble after a CAL opcode; the memory masking keeps every service
			// number in 0..15.
			service[0x0]   = new OperationDelegate(SrvRSTO);
			service[0x1]   = new OperationDelegate(SrvSETR);
			service[0x2]   = new OperationDelegate(SrvRSTR);
			service[0x3]   = new OperationDelegate(SrvINPT);
			service[0x4]   = new OperationDelegate(SrvCMPL);
			service[0x5]   = new OperationDelegate(SrvCHNG);
			service[0x6]   = new OperationDelegate(SrvSIFT);
			service[0x7]   = new OperationDelegate(SrvENDS);
			service[0x8]   = new OperationDelegate(SrvERRS);
			service[0x9]   = new OperationDelegate(SrvSHTS);
			service[0xa]   = new OperationDelegate(SrvLONS);
			service[0xb]   = new OperationDelegate(SrvSUND);
			service[0xc]   = new OperationDelegate(SrvTIMR);
			service[0xd]   = new OperationDelegate(SrvDSPR);
			service[0xe]   = new OperationDelegate(SrvDEMM);
			service[0xf]   = new OperationDelegate(SrvDEMP);

			// Puts the flag and counter in a known state before Start is ever called.
			this.Reset();
		}

		/// <summary>
		/// リセット
		/// </summary>
		public void Reset()
		{		
			// Only bit 0 is used as the carry/condition flag; setting it makes the first CAL or
			// JUMP take effect.
			Fr = 0x0001;
			pc = 0x00;
		}

		/// <summary>
		/// 起動
		/// </summary>
		/// <remarks>
		/// setp/run/stop 動作フラグにより動作を切り替えます。
		/// </remarks>
		/// <param name="runMode">動作条件（0:run/1:setp/2:rport/4:stop）</param>
		public override void Start(byte runMode)
		{
	
			// display clear
			this.UpdateBinLedEvent(0x00,false);
			this.UpdateHexLedEvent(0x00,false);
			// Restart program
			this.Reset();

			// setup execute flag
			resetFlag = false;
			contFlag = false;
			// Bit 2 selects single-step mode, bit 1 shows the counter on the binary LEDs, bit 0
			// affects the click sound only.
			stepFlag = (runMode & 0x4) == 0x4;
			rPortFlag = (runMode & 0x2) == 0x2;
			// Click is enabled whenever bit 0 is clear or the run is not single-stepping.
			clickFlag = ((runMode &	0x1) != 0x1) || (! stepFlag);

			binLed = 0x00;

			// start thread
			try
			{
				// The program runs on a thread-pool thread through BeginInvoke; the flags set
				// above are read from that thread, so they must be assigned before this call.
				ProgramDelegate deleg = new ProgramDelegate(this.DoOperation);
				AsyncCallback callback = new AsyncCallback(this.EndOperation);
				deleg.BeginInvoke(callback,null);
				UpdateWatchEvent(false);
			}
			catch
			{
				MessageBox.Show("プログラムの起動が失敗しました。","FX-マイコン シミュレータ");
				// A failed start still raises the exit event so the caller leaves its running
				// state.
				this.ExitProgramEvent();
			}
		}

		/// <summary>
		/// 停止
		/// </summary>
		public override void Stop() 
		{
			// Only requests a stop; the loop in DoOperation ends after the current instruction, or
			// after the step wait.
			resetFlag = true;
		}

		//============== key control ===========================================

		/// <summary>
		/// 16進キー押下の処理
		/// </summary>
		/// <param name="keyCode">キーコード</param>
		public override void HexKeyDown(byte keyCode)
		{
			// The latest key is only stored here; it reaches the A register when a KA instruction
			// runs.
			this.keyCode = keyCode;
		}

		/// <summary>
		/// RESETキー押下の処理
		/// </summary>
		public override void ResetKeyDown()
		{
			// reset program
			this.resetFlag = true;

			PlaySoundEvent(WaveSound.Type.CLICK);
		}

		/// <summary>
		/// RUNキー押下の処理
		/// </summary>
		public override void RunKeyDown()
		{
			// run next address
			if( stepFlag )
			{
				// Leaving step mode turns off the counter display, so a run started by RUN does
				// not keep repainting the binary LEDs.
				rPortFlag = false;
				stepFlag = false;
			}
			contFlag = true;
			clickFlag = true;

			if( rPortFlag )
			{
				PlaySoundEvent(WaveSound.Type.CLICK);
			}

		}

		/// <summary>
		/// INCRキー押下の処理
		/// </summary>
		public override void IncrKeyDown()
		{
			// stop program(step/incr)
			if(! stepFlag)
			{
				// INCR while running switches into step mode and turns on the counter display,
				// then releases one instruction.
				this.rPortFlag = true;
				this.stepFlag = true;
			}

			contFlag = true;

			if( rPortFlag )
			{
				PlaySoundEvent(WaveSound.Type.CLICK);
			}
		}

		/// <summary>
		/// ADR:SETキー押下の処理
		/// </summary>
		public override void AdrSetKeyDown()
		{
		}
 
		//============== execute program =======================================

		/// <summary>
		/// プログラム実行
		/// </summary>
		private void DoOperation()
		{
			// One pass is fetch, execute, optional counter display, optional step wait; the loop
			// runs at least one instruction even if a reset is already pending.
			do
			{
				// fetch
				this.operation[memory[this.Pc++]]();
				
				// display register "P" 
				if(rPortFlag)
				{
					// Shows the counter after the instruction, so it holds the address of the next
					// instruction to run.
					UpdateBinLedEvent(this.Pc,true);
				}

				// stop program(step/incr)
				if( stepFlag )
				{
					UpdateWatchEvent(true);

					// Polls every 100 ms until RUN/INCR sets contFlag or RESET/Stop sets
					// resetFlag.
					while (!contFlag && ! resetFlag)
					{
						System.Threading.Thread.Sleep(100);
					}

					UpdateWatchEvent(false);
					// Cleared after each wait so every key press releases exactly one instruction.
					contFlag = false;
				}

				// A short yield so a tight program loop does not starve the UI thread.
				Thread.Sleep(1);
			} while(! resetFlag);
		}

		/// <summary>
		///  終了処理
		/// </summary>
		/// <param name="result"></param>
		private void EndOperation(IAsyncResult result)
		{
			// Runs on the worker thread after DoOperation returns; resets flag and counter before
			// reporting the stop.
			this.Reset();
			this.ExitProgramEvent();
		}

		//============== operator method =======================================

		/// <summary>
		/// サブミニマイコン基本仕様　P.１１参照
		/// 
		/// Ａレジスタにキーポートの値を入れる。
		/// キーマップが０のときＣＹ＝１、そうでないとき０とする。
		/// </summary>
		void OpeKA()
		{
			this.Ar = keyCode;
			// Writing through the indexer stores only the low 4 bits of the key code.
			memory[Memory.PORT_ADDRESS_K] = this.Ar;

			if(GetKeyMapEvent() == 0)
			{
				Fr |=  0x01;
			}
			else
			{
				Fr &= 0xfe;
			}
		}

		/// <summary>
		/// サブミニマイコン基本仕様　P.１１参照
		/// 
		/// Aレジスタの値を出力ポートへ転送する。
		/// </summary>
		void OpeAO()
		{
			memory[Memory.PORT_ADDRESS_O] = this.Ar;
			Fr |= 0x01;

			UpdateHexLedEvent(this.Ar,true);
		}

		/// <summary>
		/// サブミニマイコン基本仕様　P.１２参照
		/// 
		/// ＡレジスタとＢレジスタ ＹレジスタとＺレジスタの値をそれぞれ、互いに交換する。
		/// </summary>
		void OpeCH()
		{
			byte Aa = Ar;
			byte Bb = Br;
			byte Yy = Yr;
			byte Zz = Zr;

			this.Swap(ref Aa, ref Bb);
			this.Swap(ref Yy, ref Zz);

			this.Ar = Aa;
			this.Br = Bb;
			this.Yr = Yy;
			this.Zr = Zz;

			Fr |= 0x01;
		}
		
		/// <summary>
		/// サブミニマイコン基本仕様　P.１３参照
		/// 
		/// AレジスタとＹレジスタの値をそれぞれ、互いに交換する。
		/// </summary>
		void OpeCY()
		{
			byte Aa = Ar;
			byte Yy = Yr;

			this.Swap(ref Aa, ref Yy);
			this.Ar = Aa;
			this.Yr = Yy;

			Fr |= 0x01;
		}
		
		/// <summary>
		/// サブミニマイコン基本仕様　P.１３参照
		/// 
		/// Ａレジスタの値をＹレジスタで示されるデータメモリに転送する。
		/// </summary>
		void OpeAM()
		{
			memory[Memory.DATAMEMADDR+this.Yr] = this.Ar;
			Fr |= 0x01;
		}
		
		/// <summary>
		/// サブミニマイコン基本仕様　P.１４参照
		/// 
		/// Ｙレジスタで示されるデータメモリからの値をＡレジスタに転送する。
		/// </summary>
		void OpeMA()
		{
			this.Ar = memory[Memory.DATAMEMADDR+this.Yr];
			Fr |= 0x01;
		}
		
		/// <summary>
		/// サブミニマイコン基本仕様　P.１４参照
		/// 
		/// ＡレジスタとＹレジスタで示されるデータメモリの値を加算する。
		/// 結果はＡレジスタに入れる。
		/// キャリがでた場合はＣＹ＝１、でないとき０とする。
		/// </summary>
		void OpeMP()
		{
			// Memory values are 0..15, so the sum is 0..30; bit 4 is the carry, e.g. 9+8=17 gives
			// A=1, carry set.
			int A = memory[Memory.DATAMEMADDR+this.Yr]+this.Ar;
			this.Ar = (byte)(A & 0x0f);

			if((A&0x10) == 0x10)
			{
				Fr |= 0x01;
			}
			else
			{
				Fr &= 0xfe;
			}
		}

		/// <summary>
		/// サブミニマイコン基本仕様　P.１５参照
		/// 
		/// ＹレジスタのデータメモリからＡレジスタを引いて、Ａレジスタに入れる。
		/// キャリがでた場合はＣＹ＝１、でないとき０とする。
		/// </summary>
		void OpeMM()
		{
			// A negative result sets bit 4 in two's complement, so a borrow sets the flag: 3-5=-2
			// gives A=0xE, flag 1.
			int A = memory[Memory.DATAMEMADDR+this.Yr]-this.Ar;
			this.Ar = (byte)(A & 0x0f);

			if((A&0x10) == 0x10)
			{
				Fr |=  0x01;
			}
			else
			{
				Fr &= 0xfe;
			}
		}

		
		/// <summary>
		/// サブミニマイコン基本仕様　P.１６参照
		/// 
		/// プログラムメモリの次番地の値をＡレジスタに入れる。
		/// </summary>
		void OpeTIA()
		{
			// The operand nibble is consumed, so the next fetch skips it.
			this.Ar = memory[this.Pc++];
			Fr |= 0x01;
		}
		
		/// <summary>
		/// サブミニマイコン基本仕様　P.１７参照
		/// 
		/// Ａレジスタとプログラムメモリの次番地の値を加算し、結果をＡレジスタに入れる。
		/// キャリがでた場合はＣＹ＝１、でないとき０とする。
		/// </summary>
		void OpeAIA()
		{
			int A = this.Ar + memory[this.Pc++];
			this.Ar = (byte)(A & 0x0f);
			if((A & 16 ) == 16)
			{
				Fr |= 0x01;
			}
			else
			{
				Fr &= 0xfe;
			}
		}

		/// <summary>
		/// サブミニマイコン基本仕様　P.１６参照
		/// 
		/// プログラムメモリの次番地の値をＹレジスタに入れる。
		/// </summary>
		void OpeTIY()
		{
			this.Yr = memory[this.Pc++];
			Fr |= 0x01;
		}
		
		/// <summary>
		/// サブミニマイコン基本仕様　P.１７参照
		/// 
		/// Ｙレジスタとプログラムメモリの次番地の値を加算し、結果をＹレジスタに入れる。
		/// キャリがでた場合はＣＹ＝１、でないとき０とする。
		/// </summary>
		void OpeAIY()
		{
			int Y = this.Yr + memory[this.Pc++];
			this.Yr = (byte)(Y & 0x0f);

			if((Y & 16 ) == 16)
			{
				Fr |= 0x01;
			}
			else
			{
				Fr &= 0xfe;
			}
		}

		/// <summary>
		/// サブミニマイコン基本仕様　P.１８参照
		/// 
		/// Ａレジスタの値とプログラムメモリの次番地の値を比較し、等しくない場合、ＣＹ＝１を、
		/// 等しい場合、ＣＹ＝０とする。
		/// </summary>
		void OpeCIA()
		{
			// Note the inverted sense: the flag is set on mismatch, so a following CAL or JUMP
			// acts only when values differ.
			if(this.Ar != memory[this.Pc++])
			{
				Fr |= 0x01;
			}
			else
			{
				Fr &= 0xfe;
			}
		}

		/// <summary>
		/// サブミニマイコン基本仕様　P.１８参照
		/// 
		/// Ｙレジスタの値とプログラムメモリの次番地の値を比較し、等しくない場合、ＣＹ＝１を、
		/// 等しい場合、ＣＹ＝０とする。
		/// </summary>
		void OpeCIY()
		{
			if(this.Yr != memory[this.Pc++])
			{	
				Fr |= 0x01;
			}
			else
			{
				Fr &= 0xfe;
			}
		}
		
		/// <summary>
		/// サブミニマイコン基本仕様　P.１９参照
		/// 
		/// fr＝１のとき、C AL命令の次番地の値が示すサービス番地にジャンプする。
		/// fr＝０のとき、c AL命令の次’の次番地にジャンプする。
		/// </summary>
		void OpeCAL()
		{
			if((Fr & 1) == 1)
			{
				// Takes the service number from the operand; the service decides the new flag, as
				// SIFT can clear it.
				this.service[memory[this.Pc++]]();
			}
			else
			{
				// Skips the unused service operand so execution resumes at the next instruction.
				this.Pc++;
				Fr |= 0x01;
			}
		}

		/// <summary>
		/// サブミニマイコン基本仕様　P.１９参照
		/// 
		/// ｆr＝１のとき、J UMP命令の次番地の値をジャンプ先のアドレスの上位３ビットの値と見なし、
		/// 次’の次番地の値をジャンプ先のアドレスの下位ビットの値と見なして、
		/// 指定のアドレスにジャンプする。
		/// fr＝０のとき、J UMP命令の次の命令を実行する。
		/// </summary>
		void OpeJUMP()
		{
			if((Fr & 1) == 1)
			{
				byte A = memory[this.Pc++];
				// Forms the address high nibble then low nibble, e.g. operands 3 and 2 give 0x32;
				// the Pc setter masks it to 0..127.
				A <<= 4;
				A |= memory[this.Pc++];
				this.Pc = A;
			}
			else
			{
				// Skips both address operands when the jump is not taken.
				this.Pc += 2;
			}
			// Every JUMP leaves the flag at 1, taken or not.
			Fr |= 0x01;
		}

		//============== call service method ===================================

		/// <summary>
		/// CALLサービス／データ値の保持/消去
		/// サブミニマイコン基本仕様　P.２３参照
		/// </summary>
		void SrvRSTO()
		{
			Fr |= 0x01;
			UpdateHexLedEvent(this.Ar,false) ;
		}

		/// <summary>
		/// CALLサービス／２進ＬＥＤの点灯
		/// サブミニマイコン基本仕様　P.２４参照
		/// </summary>
		void SrvSETR()
		{
			byte bits = 0x00;

			// Y values 7..15 match no case, so bits stays 0 and the LEDs are redrawn unchanged.
			switch (this.Yr)
			{
				case 0:
					bits = 0x01;
					break;
				case 1:
					bits = 0x02;
					break;
				case 2:
					bits = 0x04;
					break;
				case 3:
					bits = 0x08;
					break;
				case 4:
					bits = 0x10;
					break;
				case 5:
					bits = 0x20;
					break;
				case 6:
					bits = 0x40;
					break;
			}

			binLed |= bits;

			Fr |= 0x01;
			UpdateBinLedEvent(binLed,true); 
		}

		/// <summary>
		/// CALLサービス／２進ＬＥＤの消灯
		/// サブミニマイコン基本仕様　P.２５参照
		/// </summary>
		void SrvRSTR()
		{
			byte bits = 0x00;

			switch (this.Yr)
			{
				case 0:
					bits = 0x01;
					break;
				case 1:
					bits = 0x02;
					break;
				case 2:
					bits = 0x04;
					break;
				case 3:
					bits = 0x08;
					break;
				case 4:
					bits = 0x10;
					break;
				case 5:
					bits = 0x20;
					break;
				case 6:
					bits = 0x40;
					break;
			}

			// The cast keeps the complement in one byte, so only the selected LED bit is cleared.
			binLed &= (byte)~bits;

			Fr |= 0x01;
			UpdateBinLedEvent(binLed,true); 
		}

		/// <summary>
		/// CALLサービス／キー入力待ち
		/// サブミニマイコン基本仕様　P.２６参照
		/// </summary>
		void SrvINPT()
		{
			Fr |= 0x01;
		}

		/// <summary>
		/// CALLサービス／１の補数を求める
		/// サブミニマイコン基本仕様　P.２７参照
		/// </summary>
		void SrvCMPL()
		{
			// Complement within 4 bits, e.g. A=5 gives 0xA.
			int A = ~this.Ar;
			this.Ar = (byte)(A & 0x0f);
			Fr |= 0x01;
		}

		/// <summary>
		/// CALLサービス／レジスタ交換
		/// サブミニマイコン基本仕様　P.２８参照
		/// </summary>
		void SrvCHNG()
		{
			byte Aa = Ar;
			byte Bb = Br;
			byte Yy = Yr;
			byte Zz = Zr;
			byte AAaa = AAr;
			byte BBbb = BBr;
			byte YYyy = YYr;
			byte ZZzz = ZZr;

			this.Swap(ref Aa, ref AAaa);
			this.Swap(ref Bb, ref BBbb);
			this.Swap(ref Yy, ref YYyy);
			this.Swap(ref Zz, ref ZZzz);

			this.Ar	 = Aa;
			this.Br	 = Bb;
			this.Yr	 = Yy;
			this.Zr	 = Zz;
			this.AAr = AAaa;
			this.BBr = BBbb;
			this.YYr = YYyy;
			this.ZZr = ZZzz;

			Fr |= 0x01;
		}

		/// <summary>
		/// CALLサービス／ビットパターンのシフト
		/// サブミニマイコン基本仕様　P.２９参照
		/// </summary>
		void SrvSIFT()
		{
			// The flag is set when the bit shifted out is 0 and cleared when it is 1.
			if((this.Ar & 1) == 0)
			{
				Fr |= 0x01;
			}
			else
			{
				Fr &= 0xfe;
			}
			this.Ar >>= 1;
		}

		/// <summary>
		/// CALLサービス／終了音
		/// サブミニマイコン基本仕様　参照
		/// </summary>
		void SrvENDS()
		{
			PlaySoundEvent(WaveSound.Type.ENDS);
			Fr |= 0x01;
		}

		/// <summary>
		/// CALLサービス／警告音
		/// サブミニマイコン基本仕様　P.３１参照
		/// </summary>
		void SrvERRS()
		{
			PlaySoundEvent(WaveSound.Type.ERRS);
			Fr |= 0x01;
		}

		/// <summary>
		/// CALLサービス／短音報音
		/// サブミニマイコン基本仕様　P.３２参照
		/// </summary>
		void SrvSHTS()
		{
			PlayToneEvent(0x0e);
			Thread.Sleep(200);
			StopToneEvent();
			Thread.Sleep(100);

			Fr |= 0x01;
		}

		/// <summary>
		/// CALLサービス／長音報音
		/// サブミニマイコン基本仕様　P.３３参照
		/// </summary>
		void SrvLONS()
		{
			PlayToneEvent(0x0e);
			Thread.Sleep(300);
			StopToneEvent();
			Thread.Sleep(150);
			Fr |= 0x01;
		}

		/// <summary>
		/// CALLサービス／トーン報音
		/// サブミニマイコン基本仕様　P.３４参照
		/// </summary>
		void SrvSUND()
		{
			// A values 0 and 15 play no tone but still return with the flag set.
			if( Ar != 0 && Ar != 0x0f)
			{
				PlayToneEvent(Ar);
				Thread.Sleep(300);
				StopToneEvent();
			}
			Fr |= 0x01;
		}

		/// <summary>
		/// CALLサービス／時間待ち
		/// サブミニマイコン基本仕様　P.３５参照
		/// </summary>
		void SrvTIMR()
		{
			// Waits (A+1)×100 ms, so 100 ms for A=0 up to 1600 ms for A=15.
			Thread.Sleep((this.Ar+1)*100);
			Fr |= 0x01;
		}

		/// <summary>
		/// CALLサービス／データ値の２進ＬＥＤ表示
		/// サブミニマイコン基本仕様　P.３６参照
		/// </summary>
		void SrvDSPR()
		{
			// Data words 15 and 14 form the high and low nibbles of the 8-bit LED pattern.
			binLed = (byte)((memory[Memory.DATAMEMADDR+15]<<4) | memory[Memory.DATAMEMADDR+14]);
			Fr |= 0x01;
			UpdateBinLedEvent(binLed,true); 
		}

		/// <summary>
		/// CALLサービス／１０進減算（データメモリ対応）
		/// サブミニマイコン基本仕様　P.３７参照
		/// </summary>
		void SrvDEMM()
		{
			bool next = false;
			// Decimal borrow: 2-5=-3 becomes 7 and sets a 1 in the next lower data word.
			int A = memory[Memory.DATAMEMADDR+this.Yr] - this.Ar;

			if(A < 0)
			{
				A += 10;
				next = true;
			}

			memory[Memory.DATAMEMADDR+this.Yr--] = (byte)(A&0x0f);
			// Y wraps to 15 when decremented below 0, keeping the address inside data memory.
			this.Yr &= 0x0f;

			if(next)
			{
				memory[Memory.DATAMEMADDR+this.Yr] = 0x01;
			}

			Fr |= 0x01;
		}

		/// <summary>
		/// CALLサービス／１０進加算（データメモリ対応）
		/// サブミニマイコン基本仕様　P.３８参照
		/// </summary>
		void SrvDEMP()
		{
			// The loop walks downward from the Y word, adding 1 to each lower word until no
			// decimal carry remains; e.g. 7+5=12 stores 2 and adds 1 below.
			int ptr = this.Yr-- ;
			int val = this.Ar;
			bool nextFlag;

			do
			{
				int next = memory[Memory.DATAMEMADDR + ptr] + val;

				if(next >= 10)
				{
					next -= 10;
					nextFlag = true;
				}
				else
				{
					nextFlag = false;
				}

				memory[Memory.DATAMEMADDR+(ptr--)] = (byte)(next&0x0f);
				// Keeps the pointer inside the 16 data words, wrapping from 0 to 15.
				ptr &= 0x0f;
				val = nextFlag?0x01:0x00;
			}while( nextFlag );

			// Y ends one lower than on entry, wrapped to 0..15, whatever the carry chain did.
			this.Yr &= 0x0f;

			Fr |= 0x01;
		}

		//============== support for method =====================================

		/// <summary>
		/// 値の入替え
		/// </summary>
		/// <param name="a">入力:変数a</param>
		/// <param name="b">入力:変数b</param>
		void Swap(ref byte a,ref byte b)
		{
			byte temp = a;
			a = b;
			b = temp;
		}

		/// <summary>
		/// フラグレジスタ　パブリックインターフェイス
		/// </summary>
		public byte	Flag
		{
			get
			{
				return Fr;
			}
			set
			{
				// Only the low bit can be set from outside.
				Fr = (byte)(value & 0x01);
			}
		}

		/// <summary>
		/// プログラムカウンタ　パブリックインターフェイス
		/// </summary>
		public byte Pc
		{
			get
			{
				return pc;
			}
			set
			{
				// The counter covers the 128-byte address space, so it wraps from 127 to 0.
				pc = (byte)(value & 0x7f);
			}
		}

		/// <summary>
		/// アキュームレータ プライベートインターフェイス
		/// </summary>
		byte Ar
		{
			get
			{
				// Registers live in memory, so their values are limited to 4 bits by the indexer.
				return memory[Memory.REGISTER_ADDRESS_A];
			}
			set
			{
				memory[Memory.REGISTER_ADDRESS_A] = value;
			}
		}

		/// <summary>
		/// Ｂレジスタ　プライベートインターフェイス
		/// </summary>
		byte Br
		{
			get
			{
				return memory[Memory.REGISTER_ADDRESS_B];
			}
			set
			{
				memory[Memory.REGISTER_ADDRESS_B] = value;
			}
		}

		/// <summary>
		/// Ｙレジスタ　プライベートインターフェイス
		/// </summary>
		byte Yr
		{
			get
			{
				return memory[Memory.REGISTER_ADDRESS_Y];
			}
			set
			{
				memory[Memory.REGISTER_ADDRESS_Y] = value;
			}
		}

		/// <summary>
		/// Ｚレジスタ　プライベートインターフェイス
		/// </summary>
		byte Zr
		{
			get
			{
				return memory[Memory.REGISTER_ADDRESS_Z];
			}
			set
			{
				memory[Memory.REGISTER_ADDRESS_Z] = value;
			}
		}
		/// <summary>
		/// ＡＡレジスタ　プライベートインターフェイス
		/// </summary>
		byte AAr
		{
			get
			{
				return memory[Memory.REGISTER_ADDRESS_AA];
			}
			set
			{
				memory[Memory.REGISTER_ADDRESS_AA] = value;
			}
		}

		/// <summary>
		/// ＢＢレジスタ　プライベートインターフェイス
		/// </summary>
		byte BBr
		{
			get
			{
				return memory[Memory.REGISTER_ADDRESS_BB];
			}
			set
			{
				memory[Memory.REGISTER_ADDRESS_BB] = value;
			}
		}

		/// <summary>
		/// ＹＹレジスタ　プライベートインターフェイス
		/// </summary>
		byte YYr
		{
			get
			{
				return memory[Memory.REGISTER_ADDRESS_YY];
			}
			set
			{
				memory[Memory.REGISTER_ADDRESS_YY] = value;
			}
		}

		/// <summary>
		/// ＺＺレジスタ　プライベートインターフェイス
		/// </summary>
		byte ZZr
		{
			get
			{
				return memory[Memory.REGISTER_ADDRESS_ZZ];
			}
			set
			{
				memory[Memory.REGISTER_ADDRESS_ZZ] = value;
			}
		}
	}
}
