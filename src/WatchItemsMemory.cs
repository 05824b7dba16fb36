/*
 * Holds a copy of the data memory cells as Word values for a PropertyGrid. SetItems copies
 * DATAMEMSIZE cells, starting at Memory.DATAMEMADDR, into the array, and GetItems writes them back
 * the same way. Edits made through the properties change only the copy until GetItems runs. The
 * sixteen properties M50 through M5F read and write array indices 0 through 15 in order.
 */
using System;
using System.ComponentModel;

namespace FXMS
{
	/// <summary>
	/// The grid selects M50 first.
	/// </summary>
	[DefaultProperty("M50")]
	public class WatchItemsMemory
	{
		/// <summary>
		/// The array is sized by Memory.DATAMEMSIZE, and only indices 0 to 15 have properties.
		/// </summary>
		private Word[] memory = new Word[Memory.DATAMEMSIZE];

		public WatchItemsMemory()
		{
		}

		public void SetItems(Memory memory)
		{
			// Index i here is cell DATAMEMADDR + i; for example, index 10 backs M5A.
			for(int i=0; i<Memory.DATAMEMSIZE; i++)
			{
				this.memory[i] = (Word)memory[Memory.DATAMEMADDR + i];
			}
		}

		public void GetItems(Memory memory)
		{
			for(int i=0; i<Memory.DATAMEMSIZE; i++)
			{
				// Each Word is converted back into the memory cell's type on assignment.
				memory[Memory.DATAMEMADDR + i] = this.memory[i];
			}
		}

		#region データメモリ

		/// <summary>
		/// Category groups these entries under one heading in the grid, and Description is shown
		/// for the selected entry.
		/// </summary>
		[Category("データメモリ")]
		[Description("50番地")]
		public Word M50
		{
			get{ return memory[0]; }
			set{ memory[0] = value; }
		}

		[Category("データメモリ")]
		[Description("51番地")]
		public Word M51
		{
			get{ return memory[1]; }
			set{ memory[1] = value; }
		}

		[Category("データメモリ")]
		[Description("52番地")]
		public Word M52
		{
			get{ return memory[2]; }
			set{ memory[2] = value; }
		}

		[Category("データメモリ")]
		[Description("53番地")]
		public Word M53
		{
			get{ return memory[3]; }
			set{ memory[3] = value; }
		}

		[Category("データメモリ")]
		[Description("54番地")]
		public Word M54
		{
			get{ return memory[4]; }
			set{ memory[4] = value; }
		}

		[Category("データメモリ")]
		[Description("55番地")]
		public Word M55
		{
			get{ return memory[5]; }
			set{ memory[5] = value; }
		}

		[Category("データメモリ")]
		[Description("56番地")]
		public Word M56
		{
			get{ return memory[6]; }
			set{ memory[6] = value; }
		}

		[Category("データメモリ")]
		[Description("57番地")]
		public Word M57
		{
			get{ return memory[7]; }
			set{ memory[7] = value; }
		}

		[Category("データメモリ")]
		[Description("58番地")]
		public Word M58
		{
			get{ return memory[8]; }
			set{ memory[8] = value; }
		}

		[Category("データメモリ")]
		[Description("59番地")]
		public Word M59
		{
			get{ return memory[9]; }
			set{ memory[9] = value; }
		}

		[Category("データメモリ")]
		[Description("5A番地")]
		public Word M5A
		{
			get{ return memory[10]; }
			set{ memory[10] = value; }
		}

		[Category("データメモリ")]
		[Description("5B番地")]
		public Word M5B
		{
			get{ return memory[11]; }
			set{ memory[11] = value; }
		}

		[Category("データメモリ")]
		[Description("5C番地")]
		public Word M5C
		{
			get{ return memory[12]; }
			set{ memory[12] = value; }
		}

		[Category("データメモリ")]
		[Description("5D番地")]
		public Word M5D
		{
			get{ return memory[13]; }
			set{ memory[13] = value; }
		}

		[Category("データメモリ")]
		[Description("5E番地")]
		public Word M5E
		{
			get{ return memory[14]; }
			set{ memory[14] = value; }
		}

		[Category("データメモリ")]
		[Description("5F番地")]
		public Word M5F
		{
			get{ return memory[15]; }
			set{ memory[15] = value; }
		}
		#endregion
	}
}
