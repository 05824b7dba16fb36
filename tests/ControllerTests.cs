/*
 * Runs the whole program through a Board. Each test gets a fresh temp folder and Controller in
 * SetUp, presses keys and calls menu handlers by reflection, then closes the window and deletes
 * the folder in TearDown. Programs run off the test thread, so results are awaited with
 * Board.WaitFor rather than read at once.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;

namespace FXMS.Tests
{
	/// <summary>
	/// The jobs, run through the program as Controller joins its parts, worked by its keys and menu.
	/// </summary>
	[TestFixture]
	public class ControllerTests
	{
		private Board board;

		[SetUp]
		public void Start()
		{
			board = new Board();
		}

		[TearDown]
		public void Stop()
		{
			board.Close();
			// Board made the folder the current directory, so the test leaves it before deleting
			// it.
			Environment.CurrentDirectory = Path.GetTempPath();
			Directory.Delete(board.Folder, true);
		}

		[Test]
		public void MonitorSetsAddressStoresAndSteps()
		{
			// A hex key in the monitor shows its digit at once, and the sound file growing proves
			// the click went to the device.
			board.Press(Board.HEX[0xA]);
			Assert.AreEqual(0xA, board.Digit.Data);
			Assert.Greater(board.Heard, 0, "a hex key clicks");
			board.Press(Board.HEX[7]);
			board.Press(Board.HEX[0xF]);
			// 7 then F followed by ADRSET sets address 7F. With the seven lamps as bits, all seven
			// are lit.
			board.Press(Board.ADRSET);
			Assert.AreEqual(0x7F, board.Lamps);
			Assert.AreEqual(board.Memory[0x7F], board.Digit.Data);
			board.Press(Board.HEX[5]);
			board.Press(Board.INCR);
			// INCR stores the keyed digit at the current address and moves to the next one. 7F + 1
			// leaves the 7-bit range and wraps to 00.
			Assert.AreEqual(5, board.Memory[0x7F]);
			Assert.AreEqual(0x00, board.Lamps, "7F wraps to 00");
			Assert.AreEqual(board.Memory[0x00], board.Digit.Data);
			board.Press(Board.HEX[3]);
			board.Press(Board.INCR);
			Assert.AreEqual(0x01, board.Lamps);
			board.Press(Board.RESET);
			Assert.AreEqual(0x00, board.Lamps);
			// RESET goes back to address 00, where 3 was stored two steps earlier.
			Assert.AreEqual(3, board.Digit.Data);
		}

		// 00: TIA 5, 02: AO, 03: JUMP 03.
		private const string SHOW5 = "851F03";

		[Test]
		public void RunExecutesTheProgramAndResetReturnsToTheMonitor()
		{
			// Enter puts the digits 8, 5, 1, F, 0, 3 into addresses 00 to 05.
			board.Enter(SHOW5);
			board.Run(0);
			Assert.IsTrue(Board.WaitFor(() => board.Digit.On && board.Digit.Data == 5));
			Assert.AreEqual(0x00, board.Lamps, "run 0 does not show the PC");
			// INCR during a run starts stepping, with the PC on the lamps.
			board.Press(Board.INCR);
			// The program loops on its JUMP at 03, so stepping shows 03 on the lamps.
			Assert.IsTrue(Board.WaitFor(() => board.Lamps == 0x03));
			board.Press(Board.RESET);
			Assert.IsTrue(Board.WaitFor(() => board.RunMode == Controller.RUNMODE_MONITOR));
			// Back in the monitor, the digit shows memory[00], which is 8, the first digit of
			// SHOW5.
			Assert.IsTrue(Board.WaitFor(() => board.Digit.Data == 8 && board.Lamps == 0x00));
		}

		[Test]
		public void MenuGreysLoadAndSaveWhileAProgramRuns()
		{
			board.Enter(SHOW5);
			board.Run(0);
			Assert.IsTrue(Board.WaitFor(() => board.RunMode == Controller.RUNMODE_RUN0));
			// The two flags are in the order load, save; both are off in RUNMODE_RUN0.
			CollectionAssert.AreEqual(new bool[] { false, false }, OpenMenu());
			board.Press(Board.RESET);
			Assert.IsTrue(Board.WaitFor(() => board.RunMode == Controller.RUNMODE_MONITOR));
			CollectionAssert.AreEqual(new bool[] { true, true }, OpenMenu());
		}

		/// <summary>
		/// Opens the right-click menu as the mouse does and tells whether ロード and セーブ can be
		/// chosen; it is closed again once it shows.
		/// </summary>
		private bool[] OpenMenu()
		{
			ContextMenu menu = board.Form.ContextMenu;
			// ContextMenu.Show does not return until the menu closes. The Popup handler therefore
			// posts a call to the menu's Hide, which runs from the menu's own message loop and
			// lets Show return.
			EventHandler close = delegate { board.Form.BeginInvoke(new MethodInvoker(() => Board.Call(menu, "Hide"))); };
			menu.Popup += close;
			menu.Show(board.Form, new System.Drawing.Point(10, 10));
			// The handler is removed so that later pop-ups stay open.
			menu.Popup -= close;
			return new bool[] { ((MenuItem)Board.Get(board.Form, "menuItemLoad")).Enabled, ((MenuItem)Board.Get(board.Form, "menuItemSave")).Enabled };
		}

		[Test]
		public void StepModeShowsThePcAndIncrRunsOneInstruction()
		{
			board.Enter(SHOW5);
			board.Run(6);
			// Run 6 steps. Starting it runs the first instruction, TIA 5, which leaves the PC at
			// 02 with the digit still off.
			Assert.IsTrue(Board.WaitFor(() => board.Lamps == 0x02), "TIA 5 has run");
			Assert.IsFalse(board.Digit.On);
			board.Press(Board.INCR);
			// One INCR runs AO at 02, which shows A = 5 and moves the PC to 03.
			Assert.IsTrue(Board.WaitFor(() => board.Lamps == 0x03 && board.Digit.On && board.Digit.Data == 5), "AO has run");
		}

		[Test]
		public void RunDigitsNineToFStartTheGames()
		{
			foreach(byte game in new byte[] { 0x9, 0xA, 0xF })
			{
				board.Run(game);
				Assert.IsTrue(Board.WaitFor(() => board.RunMode == game));
				// The executables table is indexed by the run digit and holds field gameN, where N
				// is the digit minus 8: 9 gives game1, A gives game2, F gives game7.
				Assert.AreSame(Board.Get(board.Controller, "game" + (game - 8)), ((Executable[])Board.Get(board.Controller, "executables"))[game]);
				board.Press(Board.RESET);
				Assert.IsTrue(Board.WaitFor(() => board.RunMode == Controller.RUNMODE_MONITOR), "game " + (game - 8));
			}
		}

		[Test]
		public void ToneGameWaitsPastKeyFForTheAnswer()
		{
			board.Run(0xB);
			Assert.IsTrue(Board.WaitFor(() => board.Digit.On), "the first question has played");
			board.Press(Board.HEX[0xF]);
			// 600 ms is given for a repeat of the question to start, if F were taken as an answer.
			DateTime end = DateTime.Now.AddMilliseconds(600);
			Board.WaitFor(() => DateTime.Now > end);
			bool waiting = board.Digit.On;
			// 再起動 ends the game, which RESET does not do during play.
			board.Dialog(() => Board.Call(board.Controller, "mainform_menuItemReboot"), f => f.BeginInvoke(new MethodInvoker(f.Close)));
			Assert.IsTrue(Board.WaitFor(() => board.RunMode == Controller.RUNMODE_MONITOR));
			// This is checked only after the reboot, so a failure still leaves the game ended;
			// TearDown's RESET alone would not end it.
			Assert.IsTrue(waiting, "F is no answer, so the question is not played again");
		}

		[Test]
		public void TimerGameTicksDownAndEndsInTheMonitor()
		{
			// Memory 00 to 02 become 0, 0, 1. As TimerBorrowsAMinute reads them, that is one
			// second to count down.
			board.Enter("001");
			board.Run(0xE);
			Assert.IsTrue(Board.WaitFor(() => board.RunMode == 0xE));
			// The length is taken once the game runs, so any growth after this comes from the game
			// itself.
			long start = board.Heard;
			Assert.IsTrue(Board.WaitFor(() => board.RunMode == Controller.RUNMODE_MONITOR));
			Assert.AreEqual(0, board.Memory[2]);
			Assert.Greater(board.Heard, start, "ENDS");
		}

		[Test]
		public void RebootResetsMemoryAndCpuWithANotice()
		{
			board.Enter("5");
			// The dialog's title is the program's name. Rebooting in the monitor puts the 5 at
			// address 00 back to Memory.DEFMEM.
			Assert.AreEqual("FX-マイコン シミュレータ", board.Dialog(() => Board.Call(board.Controller, "mainform_menuItemReboot"), f => f.Close()));
			Assert.AreEqual(Memory.DEFMEM, board.Memory[0]);

			board.Enter("5");
			board.Run(0xD);
			Assert.IsTrue(Board.WaitFor(() => board.RunMode == 0xD));
			// The same holds while game D runs, and the reboot also brings the run mode back to
			// the monitor.
			Assert.AreEqual("FX-マイコン シミュレータ", board.Dialog(() => Board.Call(board.Controller, "mainform_menuItemReboot"), f => f.BeginInvoke(new MethodInvoker(f.Close))));
			Assert.IsTrue(Board.WaitFor(() => board.RunMode == Controller.RUNMODE_MONITOR));
			Assert.AreEqual(Memory.DEFMEM, board.Memory[0]);
		}

		[Test]
		public void WatchWindowsShowAndWriteEditsBack()
		{
			Form registers = (Form)Board.Get(board.Controller, "watchFormRegister");
			// The menu handler toggles the register watch window: this first call shows it and
			// checks its menu item.
			Board.Call(board.Controller, "mainform_menuItemWatchRegister");
			Assert.IsTrue(registers.Visible);
			Assert.IsTrue(((MenuItem)Board.Get(board.Form, "menuItemWatchRegister")).Checked);

			WatchItemsRegister items = (WatchItemsRegister)Board.Get(board.Controller, "watchItemsRegister");
			Edit(items, "Ar", "7");
			// Text is read as hex, so "12" gives a PC of 0x12.
			Edit(items, "PC", "12");
			// NUnit's Throws<Exception> passes only for an exception whose type is exactly
			// Exception.
			Assert.Throws<Exception>(() => Edit(items, "Flag", "2"));
			// The handler is called directly, with null arguments, as a grid edit would raise it.
			// The asserts that follow show the edits written back.
			Board.Call(registers, "propertyGrid_PropertyValueChanged", null, null);
			Mp1312 cpu = (Mp1312)Board.Get(board.Controller, "mp1312");
			Assert.AreEqual(7, board.Memory[Memory.REGISTER_ADDRESS_A]);
			Assert.AreEqual(0x12, cpu.Pc);
			// The mnemonic follows the new PC. Nothing has been written at 12 and onward, so those
			// cells hold Memory.DEFMEM.
			Assert.AreEqual("JUMP <F> <F>", items.Mnemonic);

			Board.Call(board.Controller, "mainform_menuItemWatchMemory");
			// "M5A" is the memory cell at address 5A, and "C" is 0xC.
			Edit(Board.Get(board.Controller, "watchItemsMemory"), "M5A", "C");
			Board.Call(Board.Get(board.Controller, "watchFormMemory"), "propertyGrid_PropertyValueChanged", null, null);
			Assert.AreEqual(0xC, board.Memory[0x5A]);

			// A second call hides the window and unchecks its item.
			Board.Call(board.Controller, "mainform_menuItemWatchRegister");
			Assert.IsFalse(registers.Visible);
			Assert.IsFalse(((MenuItem)Board.Get(board.Form, "menuItemWatchRegister")).Checked);
		}

		/// <summary>
		/// An edit as the PropertyGrid makes it, through the property's converter.
		/// </summary>
		private static void Edit(object items, string name, string text)
		{
			PropertyDescriptor property = TypeDescriptor.GetProperties(items)[name];
			property.SetValue(items, property.Converter.ConvertFromString(text));
		}

		[Test]
		public void DraggingMovesTheWindowAndTheWatchWindowsFollow()
		{
			Board.Call(board.Controller, "mainform_menuItemWatchMemory");
			Form memory = (Form)Board.Get(board.Controller, "watchFormMemory");
			int left = board.Form.Left, top = board.Form.Top, memoryLeft = memory.Left;
			Board.Call(board.Form, "this_MouseDown", board.Form, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
			Board.Call(board.Form, "this_MouseMove", board.Form, new MouseEventArgs(MouseButtons.Left, 0, 30, 25, 0));
			// From (10, 10) to (30, 25) the mouse moves by (20, 15). The main window moves by the
			// same amount, and the open memory watch window shifts left by the same 20.
			Board.Call(board.Form, "this_MouseUp", board.Form, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
			Assert.AreEqual(left + 20, board.Form.Left);
			Assert.AreEqual(top + 15, board.Form.Top);
			Assert.AreEqual(memoryLeft + 20, memory.Left);
		}

		[Test]
		public void ExitWritesTheOptionsAndTheNextStartRestoresThem()
		{
			Board.Call(board.Controller, "mainform_menuItemWatchMemory");
			((WaveSound)Board.Get(board.Controller, "waveSound")).Volume = 3;
			// The window is moved so that its saved location differs from the default.
			board.Form.Left += 30;
			System.Drawing.Point place = board.Form.DesktopLocation;
			System.Drawing.Size size = ((Form)Board.Get(board.Controller, "watchFormMemory")).Size;
			// Closing writes FXMS.xml into the folder, which is the current directory. The new
			// Board on the same folder reads it back.
			board.Close();
			Assert.IsTrue(File.Exists(Path.Combine(board.Folder, "FXMS.xml")), "xml");

			board = new Board(board.Folder);
			Assert.IsTrue(((Form)Board.Get(board.Controller, "watchFormMemory")).Visible, "memory watch");
			Assert.AreEqual(size, ((Form)Board.Get(board.Controller, "watchFormMemory")).Size, "a watch window keeps its saved size");
			Assert.IsFalse(((Form)Board.Get(board.Controller, "watchFormRegister")).Visible);
			Assert.AreEqual(3, ((WaveSound)Board.Get(board.Controller, "waveSound")).Volume);
			Assert.AreEqual(place, board.Form.DesktopLocation);
		}

		[Test]
		public void VolumeDialogPlaysTheSliderLevelAndOnlyOkKeepsIt()
		{
			WaveSound sound = (WaveSound)Board.Get(board.Controller, "waveSound");
			// The default volume is MAX_VOLUME / 2 = 5, so moved is 8, still within the slider's
			// range.
			byte before = sound.Volume, moved = (byte)(before + 3);
			foreach(DialogResult answer in new DialogResult[] { DialogResult.Cancel, DialogResult.OK })
			{
				long heard = board.Heard;
				board.Dialog(() => Board.Call(board.Controller, "mainform_menuItemVolume"), f =>
				{
					// The dialog opens at the current volume. Cancel in the first pass leaves it
					// at 5, which the OK pass checks again.
					Assert.AreEqual(before, ((VolumeForm)f).Volume);
					// The slider moved three steps up by its keys, so the loudest click is the last.
					TrackBar slider = f.Controls.OfType<TrackBar>().First();
					for(int i = 0; i < 3; i++) Board.Call(slider, "OnKeyDown", new KeyEventArgs(Keys.Right));
					if(answer == DialogResult.Cancel) f.Controls.OfType<Button>().First(b => b.Text.StartsWith("テスト")).PerformClick();
					f.DialogResult = answer;
				});
				short[] click = SoundTests.Samples(board.SoundFile, heard);
				// The peak is short.MaxValue / 2 * 8 / 10 = 16383 * 8 / 10 = 13106, the same
				// integer steps that WaveSound.Wave takes.
				Assert.AreEqual(short.MaxValue / 2 * moved / WaveSound.MAX_VOLUME, click.Max(s => Math.Abs((int)s)), "the slider's level is heard at once");
				Assert.AreEqual(answer == DialogResult.OK ? moved : before, sound.Volume);
			}
		}

		[Test]
		public void VersionShowsTheTitleAndAssemblyVersion()
		{
			string text = null;
			Assert.AreEqual("バージョン情報", board.Dialog(() => Board.Call(board.Controller, "mainform_menuItemVersion"), f =>
			{
				// Controls[0] is the label, since it was the first control added.
				text = f.Controls[0].Text;
				f.Close();
			}));
			StringAssert.Contains("FX-マイコン シミュレータ", text);
			StringAssert.Contains(typeof(Controller).Assembly.GetName().Version.ToString(), text);
		}

		[Test]
		public void F1OpensTheHelpFileInTheViewer()
		{
			string viewer = Path.Combine(board.Folder, "viewer");
			// The script writes its arguments to viewer.args. It is made executable for its owner,
			// and MONO_HELP_VIEWER points at it.
			File.WriteAllText(viewer, "#!/bin/sh\necho \"$@\" > \"$0.args\"\n");
			Mono.Unix.Native.Syscall.chmod(viewer, Mono.Unix.Native.FilePermissions.S_IRWXU);
			Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
			board.Press(Keys.F1);
			// Trim drops echo's newline; the only argument expected is FXMS.chm.
			Assert.IsTrue(Board.WaitFor(() => File.Exists(viewer + ".args") && File.ReadAllText(viewer + ".args").Trim() == "FXMS.chm"));
		}
	}
}
