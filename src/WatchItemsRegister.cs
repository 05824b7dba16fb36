/*
 * Mirrors the register cells, the execution flag and the program counter for a PropertyGrid, and
 * decodes the instruction at the program counter. SetItems copies the eight register cells through
 * the property setters, stores the flag and PC, then builds Code and Mnemonic. GetItems writes the
 * eight cells back and returns the flag and PC. Grid edits change only these fields until GetItems
 * runs, and Code and Mnemonic change only through UpdateMnemonic.
 */
using System;
using System.ComponentModel;

namespace FXMS
{
	/// <summary>
	/// Register view over fixed memory cells; the bracketed numbers are the decimal addresses each
	/// register field mirrors.
	/// </summary>
	[DefaultProperty("Ar")]
	public class WatchItemsRegister
	{
		private Word ar;     // [111];
		private Word br;     // [108];
		private Word yr;     // [110];
		private Word zr;     // [107];
		private Word aar;    // [105];
		private Word bbr;    // [103];
		private Word yyr;    // [104];
		private Word zzr;    // [102];
		/// <summary>
		/// The flag and PC are stored as Bit and Address and converted back to bytes in GetItems.
		/// </summary>
		private Bit fr;
		private Address pc;
		private string code;
		private string mnemonic;

		public WatchItemsRegister()
		{
		}

		public void SetItems(Memory memory, byte fr, byte pc)
		{
			this.Ar = (Word)memory[Memory.REGISTER_ADDRESS_A];
			this.Br = (Word)memory[Memory.REGISTER_ADDRESS_B];
			this.Yr = (Word)memory[Memory.REGISTER_ADDRESS_Y];
			this.Zr = (Word)memory[Memory.REGISTER_ADDRESS_Z];
			this.A_r = (Word)memory[Memory.REGISTER_ADDRESS_AA];
			this.B_r = (Word)memory[Memory.REGISTER_ADDRESS_BB];
			this.Y_r = (Word)memory[Memory.REGISTER_ADDRESS_YY];
			this.Z_r = (Word)memory[Memory.REGISTER_ADDRESS_ZZ];
			this.fr = (Bit)fr;
			this.pc = (Address)pc;
			// This runs last because its operand reads use the pc field set just above.
			UpdateMnemonic(memory, fr, pc);
		}

		/// <summary>
		/// The flag and PC are not written to memory; the caller receives them through the out
		/// parameters.
		/// </summary>
		public void GetItems(Memory memory, out byte fr, out byte pc)
		{
			memory[Memory.REGISTER_ADDRESS_A] = this.Ar;
			memory[Memory.REGISTER_ADDRESS_B] = this.Br;
			memory[Memory.REGISTER_ADDRESS_Y] = this.Yr;
			memory[Memory.REGISTER_ADDRESS_Z] = this.Zr;
			memory[Memory.REGISTER_ADDRESS_AA] = this.A_r;
			memory[Memory.REGISTER_ADDRESS_BB] = this.B_r;
			memory[Memory.REGISTER_ADDRESS_YY] = this.Y_r;
			memory[Memory.REGISTER_ADDRESS_ZZ] = this.Z_r;
			fr = this.fr;
			pc = this.pc;
		}

		public void UpdateMnemonic(Memory memory, byte fr, byte pc)
		{
			// Hex is formatted without padding, so a value of 10 shows as A.
			this.code = memory[pc].ToString("X");
			this.mnemonic = "";

			// Any value above 0xF matches no case and leaves Mnemonic empty, while Code still
			// shows the hex.
			switch(memory[pc])
			{
			case 0x0: this.mnemonic = "KA"; break;
			case 0x1: this.mnemonic = "AO"; break;
			case 0x2: this.mnemonic = "CH"; break;
			case 0x3: this.mnemonic = "CY"; break;
			case 0x4: this.mnemonic = "AM"; break;
			case 0x5: this.mnemonic = "MA"; break;
			case 0x6: this.mnemonic = "M+"; break;
			case 0x7: this.mnemonic = "M-"; break;
			case 0x8: this.mnemonic = "TIA"; break;
			case 0x9: this.mnemonic = "AIA"; break;
			case 0xA: this.mnemonic = "TIY"; break;
			case 0xB: this.mnemonic = "AIY"; break;
			case 0xC: this.mnemonic = "CIA"; break;
			case 0xD: this.mnemonic = "CIY"; break;
			case 0xE: this.mnemonic = "CAL"; break;
			case 0xF: this.mnemonic = "JUMP"; break;
			}

			// Opcodes 8 to D carry one operand shown in angle brackets, E carries a sub-code named
			// by the nested switch, F carries two operands, and 0 to 7 carry none.
			switch(memory[pc])
			{
			case 0x8:
			case 0x9:
			case 0xA:
			case 0xB:
			case 0xC:
			case 0xD:
				// Operands are read after the stored pc field, which SetItems sets equal to the
				// parameter. For example, cells 8, 5 give Code "8 5" and Mnemonic "TIA <5>".
				this.code = this.code + " " + memory[this.pc + 1].ToString("X");
				this.mnemonic = this.mnemonic + " <" + memory[this.pc + 1].ToString("X") + ">";
				break;
			case 0xE:
				this.code = this.code + " " + memory[this.pc + 1].ToString("X");
				// For example, cells E, 7 give Code "E 7" and Mnemonic "CAL ENDS"; the sub-code
				// gets no angle brackets.
				switch(memory[this.pc + 1])
				{
				case 0x0: this.mnemonic += " RSTO"; break;
				case 0x1: this.mnemonic += " SETR"; break;
				case 0x2: this.mnemonic += " RSTR"; break;
				case 0x3: this.mnemonic += " INPT"; break;
				case 0x4: this.mnemonic += " CMPL"; break;
				case 0x5: this.mnemonic += " CHNG"; break;
				case 0x6: this.mnemonic += " SIFT"; break;
				case 0x7: this.mnemonic += " ENDS"; break;
				case 0x8: this.mnemonic += " ERRS"; break;
				case 0x9: this.mnemonic += " SHTS"; break;
				case 0xA: this.mnemonic += " LONS"; break;
				case 0xB: this.mnemonic += " SUND"; break;
				case 0xC: this.mnemonic += " TIMR"; break;
				case 0xD: this.mnemonic += " DSPR"; break;
				case 0xE: this.mnemonic += " DEM-"; break;
				case 0xF: this.mnemonic += " DEM+"; break;
				}
				break;
			case 0xF:
				// For example, cells F, 2, A give Code "F 2 A" and Mnemonic "JUMP <2> <A>".
				this.code = this.code + " " + memory[this.pc + 1].ToString("X") + " " + memory[this.pc + 2].ToString("X");
				this.mnemonic = this.mnemonic + " <" + memory[this.pc + 1].ToString("X") + "> <" + memory[this.pc + 2].ToString("X") + ">";
				break;
			}
		}

		#region レジスタ（ポート）

		/// <summary>
		/// The Japanese descriptions give the hex address, e.g. 6F is Memory.REGISTER_ADDRESS_A,
		/// decimal 111.
		/// </summary>
		[Category("レジスタ")]
		[Description("Aレジスタ(6F番地)")]
		public Word Ar
		{
			get{ return ar; }
			set{ ar = value; }
		}

		[Category("レジスタ")]
		[Description("Bレジスタ(6C番地)")]
		public Word Br
		{
			get{ return br; }
			set{ br = value; }
		}

		[Category("レジスタ")]
		[Description("Yレジスタ(6E番地)")]
		public Word Yr
		{
			get{ return yr; }
			set{ yr = value; }
		}

		[Category("レジスタ")]
		[Description("Zレジスタ(6B番地)")]
		public Word Zr
		{
			get{ return zr; }
			set{ zr = value; }
		}

		#endregion

		#region レジスタ（補助）

		[Category("レジスタ(補助)")]
		[Description("A'レジスタ(69番地)")]
		public Word A_r
		{
			get{ return aar; }
			set{ aar = value; }
		}

		[Category("レジスタ(補助)")]
		[Description("B'レジスタ(67番地)")]
		public Word B_r
		{
			get{ return bbr; }
			set{ bbr = value; }
		}

		[Category("レジスタ(補助)")]
		[Description("Y'レジスタ(68番地)")]
		public Word Y_r
		{
			get{ return yyr; }
			set{ yyr = value; }
		}

		[Category("レジスタ(補助)")]
		[Description("Z'レジスタ(66番地)")]
		public Word Z_r
		{
			get{ return zzr; }
			set{ zzr = value; }
		}

		#endregion

		#region 制御

		[Category("制御")]
		[Description("実行フラグ")]
		public Bit Flag
		{
			get{ return fr; }
			set{ fr = value; }
		}

		[Category("制御")]
		[Description("プログラムカウンタ")]
		public Address PC
		{
			get{ return pc; }
			set{ pc = value; }
		}

		/// <summary>
		/// ReadOnly stops the grid from editing this entry, but the setter still lets code assign
		/// it.
		/// </summary>
		[Category("命令")]
		[Description("命令コード")]
		[ReadOnly(true)]
		public string Code
		{
			get{ return code; }
			set{ code = value; }
		}

		[Category("命令")]
		[Description("命令記号")]
		[ReadOnly(true)]
		public string Mnemonic
		{
			get{ return mnemonic; }
			set{ mnemonic = value; }
		}

		#endregion

	}
}
