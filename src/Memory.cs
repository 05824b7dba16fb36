using System;
using System.Xml.Serialization;
using System.IO;

namespace FXMS
{
	/// <summary>
	/// メモリ  
	/// </summary>
	/// <remarks>
	/// データメモリを管理します。
	/// </remarks>
	public class Memory
	{
		//============== memory organaization ============================

		/// <summary>
		/// メモリサイズ
		/// </summary>
		public const byte MEMSIZE			= 128;

		/// <summary>
		/// ユーザメモリサイズ
		/// </summary>
		public const byte USERMEMSIZE		= 96;

		/// <summary>
		/// 不定値
		/// </summary>
		public const byte DEFMEM			= 15;

		/// <summary>
		/// データメモリ開始番地
		/// </summary>
		public const byte DATAMEMADDR		= 80;

		/// <summary>
		/// データメモリサイズ
		/// </summary>
		public const byte DATAMEMSIZE		= 16;

		//============== register address in memory ========================
		
		/// <summary>
		/// レジスタ　Ａ　番地
		/// </summary>
		public const byte REGISTER_ADDRESS_A   = 111;

		/// <summary>
		/// レジスタ　Ｂ　番地
		/// </summary>
		public const byte REGISTER_ADDRESS_B   = 108;

		/// <summary>
		/// レジスタ　Ｙ　番地
		/// </summary>
		public const byte REGISTER_ADDRESS_Y   = 110;

		/// <summary>
		/// レジスタ　Ｚ　番地
		/// </summary>
		public const byte REGISTER_ADDRESS_Z   = 107;

		/// <summary>
		/// レジスタ　ＡＡ番地
		/// </summary>
		public const byte REGISTER_ADDRESS_AA  = 105;

		/// <summary>
		/// レジスタ　ＢＢ番地
		/// </summary>
		public const byte REGISTER_ADDRESS_BB  = 103;

		/// <summary>
		/// レジスタ　ＹＹ番地
		/// </summary>
		public const byte REGISTER_ADDRESS_YY  = 104;

		/// <summary>
		/// レジスタ　ＺＺ番地
		/// </summary>
		public const byte REGISTER_ADDRESS_ZZ  = 102;

		//============== port address in memory ========================
		
		/// <summary>
		///  出力ポート
		/// </summary>
		public const byte PORT_ADDRESS_O = 106;

		/// <summary>
		///  入力ポート
		/// </summary>
		public const byte PORT_ADDRESS_K = 119;

		/// <summary>
		/// ランダムポート
		/// </summary>
		public const byte PORT_ADDRESS_RANDOM = 122;
		
		//============== variable =============================

		/// <summary>
		/// メモリ領域　プライベート変数
		/// </summary>
		private byte [] memory;

		/// <summary>
		/// ランダムジェネレータ
		/// </summary>
		private System.Random random;

		//============== constructor/run control =================================

		/// <summary>
		///  初期化
		/// </summary>
		/// <remarks>
		/// メモリをクリアし、ランダムジェネレータを起動します。
		/// </remarks>
		public Memory()
		{
			memory = new byte[MEMSIZE];
			// Seeded from the clock so each session gives a different random port sequence.
			random = new Random((int)DateTime.Now.Ticks);
			Reset();
		}

		/// <summary>
		///  メモリクリア
		/// </summary>
		/// <remarks>
		/// データメモリを不定値で埋め、各種レジスタを初期化します。
		/// </remarks>
		public void Reset()
		{
			// user memory
			for(int i=0;i < USERMEMSIZE+16;i++)
			{
				// Fills program and data memory plus the register area at 96..111 with the default
				// value 15.
				memory[i] = DEFMEM;
			}
	
			// register memory
			memory[112] = 0;
			memory[113] = 1;
			memory[114] = 2;
			memory[115] = 3;
			memory[116] = 4;
			memory[117] = 7;
			memory[118] = 7;
	
			// port memory 
			memory[120] = DEFMEM;
			memory[121] = 0;
			memory[123] = 0;
			memory[124] = 0;
			memory[125] = 0;
			memory[126] = 0;
			memory[127] = 0;
		}

		//============== I/O Device Control ==================

		/// <summary>
		/// プログラムメモリからロード
		/// </summary>
		/// <param name="file">読み込みファイル名</param>
		public void Load(string file)
		{
			string[] data;

			Stream Fs = File.Open(file,FileMode.Open);
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(string[]));
				data = (string[])xs.Deserialize(Fs);
			}
			finally
			{
				Fs.Close();
			}

			for(byte i=0;i<USERMEMSIZE;i++)
			{
				// Only the first 96 words are restored, each masked to 4 bits; a shorter array or
				// a non-hex entry throws before any later word is written.
				memory[i] =(byte)(byte.Parse(data[i],System.Globalization.NumberStyles.HexNumber)&0x0f);
			}
 		}

		/// <summary>
		/// プログラムメモリをセーブ
		/// </summary>
		/// <param name="file">出力ファイル名</param>
		public void Save(string file)
		{
			string[] data = new string[USERMEMSIZE];
			byte i;

			for(i=0;i<USERMEMSIZE;i++)
			{
				// Single uppercase hex digits, matching the HexNumber parse used by Load.
				data[i] = memory[i].ToString("X");
			}

			Stream Fs = File.Open(file,FileMode.Create);
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(string[]));
				xs.Serialize(Fs,data);
			}
			finally
			{
				Fs.Close();
			}

		}

		//============== memory write/read =================

		/// <summary>
		/// Index要素
		/// </summary>
		/// <remarks>
		/// ４ビットで表現されるアキュムレータの値の扱いおよびメモリにアクセスします。
		/// ランダムポートの番地では乱数を返します。
		/// </remarks>
		public byte this[int index] 
		{
			get
			{
				// Indexes are wrapped into 0..127, so out-of-range addresses alias rather than
				// throw.
				index &= MEMSIZE-1;

				// random register
				if(index == PORT_ADDRESS_RANDOM)
				{
					// Reads of this address return a new value from 0 to 15 each time; writes to
					// it are stored but never read back.
					return (byte)random.Next(0,16);
				}
				
				return memory[index];
			}

			set
			{
				index &= MEMSIZE-1;
				// Every write keeps only the low 4 bits, which bounds all register and memory
				// values to 0..15.
				memory[index] = (byte)(value & 0x0f);
			}
		}
	}
}
