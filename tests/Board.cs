using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace FXMS.Tests
{
	/// <summary>
	/// The program as Main starts it, a Controller with its main window, in a folder of its own with
	/// its sound going to a file there; worked by the keyboard keys and the menu's handlers.
	/// </summary>
	public class Board
	{
		public const BindingFlags ANY = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		// The keyboard keys of hex keys 0 to F, as MainForm.KeyCode2Button maps them.
		public static readonly Keys[] HEX = { Keys.Z, Keys.X, Keys.C, Keys.V, Keys.A, Keys.S, Keys.D, Keys.F, Keys.Q, Keys.W, Keys.E, Keys.R, Keys.D1, Keys.D2, Keys.D3, Keys.D4 };
		public const Keys ADRSET = Keys.D5, INCR = Keys.T, RUN = Keys.G, RESET = Keys.B;

		public readonly string Folder;
		public readonly string SoundFile;
		public Controller Controller;
		public Form Form;
		public Memory Memory;

		public Board() : this(NewFolder())
		{
		}

		public Board(string folder)
		{
			Folder = folder;
			SoundFile = Path.Combine(folder, "sound.raw");
			Environment.CurrentDirectory = folder;
			Environment.SetEnvironmentVariable("WINMM_OUT", SoundFile);
			Controller = new Controller();
			Form = (Form)Get(Controller, "mainForm");
			Memory = (Memory)Get(Controller, "memory");
		}

		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "fxms-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static object Get(object o, string name)
		{
			return o.GetType().GetField(name, ANY).GetValue(o);
		}

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, ANY).Invoke(o, args);
		}

		public void Press(Keys key)
		{
			typeof(Control).GetMethod("OnKeyDown", ANY).Invoke(Form, new object[] { new KeyEventArgs(key) });
			typeof(Control).GetMethod("OnKeyUp", ANY).Invoke(Form, new object[] { new KeyEventArgs(key) });
			Application.DoEvents();
		}

		/// <summary>
		/// Keys hex digits into memory from address 00, as a user does: RESET, then each digit and
		/// INCR.
		/// </summary>
		public void Enter(string digits)
		{
			Press(RESET);
			foreach(char c in digits)
			{
				Press(HEX[Convert.ToByte(c.ToString(), 16)]);
				Press(INCR);
			}
			Press(RESET);
		}

		/// <summary>
		/// RESET, then RUN with the digit shown.
		/// </summary>
		public void Run(byte digit)
		{
			Press(RESET);
			Press(HEX[digit]);
			Press(RUN);
		}

		public byte RunMode
		{
			get { return (byte)Get(Controller, "runMode"); }
		}

		public byte Lamps
		{
			get
			{
				byte lamps = 0;
				for(int i = 0; i < 7; i++)
				{
					if(((BinLed)Get(Form, "binLed" + i)).On) lamps |= (byte)(1 << i);
				}
				return lamps;
			}
		}

		public HexLed Digit
		{
			get { return (HexLed)Get(Form, "hexLed"); }
		}

		public long Heard
		{
			get { return File.Exists(SoundFile) ? new FileInfo(SoundFile).Length : 0; }
		}

		/// <summary>
		/// Pumps the window's messages, as the program's threads need, until done or 5 s.
		/// </summary>
		public static bool WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(5);
			while(!done())
			{
				if(DateTime.Now > end) return false;
				Application.DoEvents();
				Thread.Sleep(5);
			}
			return true;
		}

		/// <summary>
		/// Opens a modal dialog and answers it once it shows; returns the dialog's title.
		/// </summary>
		public string Dialog(Action open, Action<Form> answer)
		{
			string title = null;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.Modal && o.Visible);
				if(f != null && title == null)
				{
					title = f.Text;
					answer(f);
				}
			};
			timer.Start();
			open();
			WaitFor(() => title != null);
			timer.Dispose();
			return title;
		}

		/// <summary>
		/// 終了: closes the main window as the menu does.
		/// </summary>
		public void Close()
		{
			Press(RESET);
			WaitFor(() => RunMode == Controller.RUNMODE_MONITOR);
			Call(Form, "this_menuItemExit", null, EventArgs.Empty);
			// The window's close ends the message loop as in Main: this loop takes that end, so that
			// the next dialog on this thread does not.
			Application.Run();
		}
	}
}
