/*
 * Checks the parts on their own, without the main window. The Cpu helper steps Mp1312 one
 * instruction at a time through its watch event, and the game is driven directly through its
 * ExitProgram event.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using NUnit.Framework;

namespace FXMS.Tests
{
	/// <summary>
	/// The rules the jobs rest on: memory, the converters, the window's mask, the Mp1312
	/// instructions stepped as the STEP modes do, and a game's count.
	/// </summary>
	[TestFixture]
	public class CoreTests
	{
		[Test]
		public void MemoryWrapsMasksAndResets()
		{
			Memory memory = new Memory();
			memory[0x85] = 0x1A;
			// Addresses keep 7 bits (0x85 becomes 0x05) and values keep 4 bits (0x1A becomes 0xA).
			Assert.AreEqual(0xA, memory[0x05], "address 85 is 05, and a value keeps 4 bits");
			Assert.AreEqual(Memory.DEFMEM, memory[0x00]);
			Assert.AreEqual(7, memory[117]);
			memory.Reset();
			Assert.AreEqual(Memory.DEFMEM, memory[0x05]);
		}

		[Test]
		public void ProgramFilesSaveLoadAndRefuseABadFile()
		{
			string folder = Board.NewFolder();
			Memory memory = new Memory();
			// 96 cells are written with values that cycle through 0 to F.
			for(int i = 0; i < 96; i++) memory[i] = (byte)(i % 16);
			memory.Save(Path.Combine(folder, "a.fxp"));
			Memory loaded = new Memory();
			loaded.Load(Path.Combine(folder, "a.fxp"));
			for(int i = 0; i < 96; i++) Assert.AreEqual(i % 16, loaded[i]);

			File.WriteAllText(Path.Combine(folder, "bad.fxp"), "not a program");
			// Catch passes for an exception of any type.
			Assert.Catch(() => loaded.Load(Path.Combine(folder, "bad.fxp")));
			Directory.Delete(folder, true);
		}

		[Test]
		public void ConvertersTakeHexInRangeAndRefuseTheRest()
		{
			TypeConverter word = TypeDescriptor.GetConverter(typeof(Word));
			Assert.AreEqual(10, (byte)(Word)word.ConvertFromString("A"));
			Assert.AreEqual("A", word.ConvertToString((Word)(byte)10));
			// A Word is one hex digit, so "10" is refused.
			Assert.Catch(() => word.ConvertFromString("10"));
			Assert.Catch(() => TypeDescriptor.GetConverter(typeof(Bit)).ConvertFromString("2"));
			TypeConverter address = TypeDescriptor.GetConverter(typeof(Address));
			Assert.AreEqual(0x7F, (byte)(Address)address.ConvertFromString("7F"));
			// An Address is two hex digits from 00 to 7F: 5 prints as "05", and "80" is refused.
			Assert.AreEqual("05", address.ConvertToString((Address)(byte)5));
			Assert.Catch(() => address.ConvertFromString("80"));
		}

		/// <summary>
		/// Mp1312 in step mode 4 over a program: each Step runs one instruction.
		/// </summary>
		private class Cpu
		{
			public Memory Memory = new Memory();
			public Mp1312 Mp;
			public byte Lamps;
			private AutoResetEvent stepped = new AutoResetEvent(false);

			public Cpu(string program)
			{
				// Each character of the program is one 4-bit cell, starting at address 00.
				for(int i = 0; i < program.Length; i++) Memory[i] = Convert.ToByte(program.Substring(i, 1), 16);
				Mp = new Mp1312(Memory);
				// Each stop in step mode reports enable = true. The AutoResetEvent clears after
				// each wait, so every Step waits for its own stop.
				Mp.UpdateWatch += delegate(bool enable) { if(enable) stepped.Set(); };
				Mp.UpdateBinLed += delegate(byte data, bool show) { Lamps = data; };
				Mp.Start(Controller.RUNMODE_STEP0);
				// Starting step mode runs the first instruction before the first stop, which is
				// why A is already 9.
				Assert.IsTrue(stepped.WaitOne(2000));
			}

			public void Step()
			{
				Mp.IncrKeyDown();
				Assert.IsTrue(stepped.WaitOne(2000));
			}

			public byte A { get { return Memory[Memory.REGISTER_ADDRESS_A]; } }
			public byte Y { get { return Memory[Memory.REGISTER_ADDRESS_Y]; } }
		}

		[Test]
		public void ArithmeticSetsTheFlagOnCarryAndBorrow()
		{
			// TIA 9, AIA 8, TIY 0, AM, TIA 3, M-, M+
			Cpu cpu = new Cpu("8998A048376");
			// The PC is now at AIA 8. The steps that follow: 9 + 8 = 17, which keeps 1 with a
			// carry.
			Assert.AreEqual(9, cpu.A);
			cpu.Step();
			Assert.AreEqual(1, cpu.A, "9+8");
			Assert.AreEqual(1, cpu.Mp.Flag, "carry");
			cpu.Step();
			cpu.Step();
			// AM with Y = 0 stores A at 0x50.
			Assert.AreEqual(1, cpu.Memory[0x50]);
			cpu.Step();
			cpu.Step();
			// 1 - 3 = -2, which becomes 16 - 2 = E with a borrow. Then 1 + E = F, with no carry.
			Assert.AreEqual(0xE, cpu.A, "1-3");
			Assert.AreEqual(1, cpu.Mp.Flag, "borrow");
			cpu.Step();
			Assert.AreEqual(0xF, cpu.A, "1+E");
			Assert.AreEqual(0, cpu.Mp.Flag, "no carry");
			cpu.Mp.Stop();
		}

		[Test]
		public void CompareSetsTheFlagOnMismatchAndOnlyAFlagTakesJumpAndCal()
		{
			// TIA 5, CIA 5, JUMP 20, CIA 5, CAL ENDS, CIA 6, JUMP 12
			Cpu cpu = new Cpu("85C5F20C5E7C6F12");
			cpu.Step();
			Assert.AreEqual(0, cpu.Mp.Flag, "equal");
			cpu.Step();
			// The JUMP sits at 04 with its address at 05 and 06, so not taking it leaves the PC at
			// 07.
			Assert.AreEqual(0x07, cpu.Mp.Pc, "a JUMP not taken skips its address");
			Assert.AreEqual(1, cpu.Mp.Flag);
			cpu.Step();
			cpu.Step();
			// The CAL sits at 09 with its service at 0A, so not taking it leaves the PC at 0B.
			Assert.AreEqual(0x0B, cpu.Mp.Pc, "a CAL not taken skips its service");
			Assert.AreEqual(1, cpu.Mp.Flag);
			cpu.Step();
			Assert.AreEqual(1, cpu.Mp.Flag, "not equal");
			cpu.Step();
			// CIA 6 against A = 5 sets the flag, so the JUMP at 0D is taken to 12.
			Assert.AreEqual(0x12, cpu.Mp.Pc);
			cpu.Mp.Stop();
		}

		[Test]
		public void ServicesAddDecimalShiftAndLightLamps()
		{
			// TIY F, TIA 3, CAL DEM+, TIA 5, CAL SIFT, TIY 3, CAL SETR
			Cpu cpu = new Cpu("AF83EF85E6A3E1");
			cpu.Memory[0x5F] = 9;
			cpu.Memory[0x5E] = 9;
			cpu.Memory[0x5D] = 2;
			cpu.Step();
			cpu.Step();
			// Cells 5D, 5E and 5F hold the digits 2, 9, 9, with 5F the lowest. Adding 3 gives 302,
			// carrying twice, and Y ends at E.
			Assert.AreEqual(new byte[] { 3, 0, 2 }, new byte[] { cpu.Memory[0x5D], cpu.Memory[0x5E], cpu.Memory[0x5F] }, "299+3");
			Assert.AreEqual(0xE, cpu.Y);
			cpu.Step();
			cpu.Step();
			Assert.AreEqual(2, cpu.A, "5>>1");
			Assert.AreEqual(0, cpu.Mp.Flag, "a 1 shifted out");
			cpu.Step();
			cpu.Step();
			// SETR with Y = 3 lights lamp 3, which is bit 1 << 3 = 0x08.
			Assert.AreEqual(0x08, cpu.Lamps);
			cpu.Mp.Stop();
		}

		[Test]
		public void MaskRegionCoversTheBlackPixels()
		{
			System.Drawing.Bitmap mask = new System.Drawing.Bitmap(3, 1, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			mask.SetPixel(0, 0, System.Drawing.Color.White);
			mask.SetPixel(1, 0, System.Drawing.Color.Black);
			mask.SetPixel(2, 0, System.Drawing.Color.White);
			// (11, 20) is the black pixel at x = 1, moved by 10 and 20.
			Assert.IsTrue(Utility.GetMaskRegion(mask, 10, 20).IsVisible(11, 20));
		}

		[Test]
		public void TimerBorrowsAMinute()
		{
			Memory memory = new Memory();
			memory[0] = 1;
			memory[1] = 0;
			memory[2] = 0;
			Game6 game = new Game6(memory);
			ManualResetEvent ended = new ManualResetEvent(false);
			game.ExitProgram += delegate { ended.Set(); };
			game.Start(Controller.RUNMODE_GAME6);
			Assert.IsTrue(Board.WaitFor(() => memory[1] == 5));
			// 1:00 borrows a minute on its first tick, giving 0, 5, 9.
			Assert.AreEqual(new byte[] { 0, 5, 9 }, new byte[] { memory[0], memory[1], memory[2] });
			game.Stop();
			// Stop ends the game, which raises ExitProgram.
			Assert.IsTrue(ended.WaitOne(2000));
		}
	}
}
