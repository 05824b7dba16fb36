/*
 * Holds the window positions, watch window flags and volume, kept as XML in FXMS.xml beside the
 * running executable. Load copies the fields from a freshly deserialized instance and reports
 * failure as false; Save writes the public fields and keeps asking the user to retry until it
 * succeeds or is cancelled.
 */
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.Serialization;

namespace FXMS
{
	public class Option
	{
		public Point mainFormLocation;
		public Rectangle watchFormRegisterBounds;
		public Rectangle watchFormMemoryBounds;
		public bool showWatchFormRegister;
		public bool showWatchFormMemory;
		public byte volume;
		private string path;

		public Option()
		{
			Process p = Process.GetCurrentProcess();
			this.path = p.MainModule.FileName;
			// Cuts the executable's path after its last backslash, keeping the directory, then
			// appends the file name.
			this.path = path.Substring(0, path.LastIndexOf('\\') + 1) + "FXMS.xml";
		}

		public bool Load()
		{
			Stream stream;

			try
			{
				stream = File.Open(path, FileMode.Open);
			}
			catch
			{
				return false;
			}
			
			XmlSerializer xmlser;
			Option option;

			try
			{
				xmlser = new XmlSerializer(typeof(Option));
				option = (Option)xmlser.Deserialize(stream);

				// These copies run only after Deserialize has returned, so a failed read leaves
				// every field unchanged.
				this.mainFormLocation = option.mainFormLocation;
				this.watchFormRegisterBounds = option.watchFormRegisterBounds;
				this.watchFormMemoryBounds = option.watchFormMemoryBounds;
				this.showWatchFormRegister = option.showWatchFormRegister;
				this.showWatchFormMemory = option.showWatchFormMemory;
				this.volume = option.volume;
			}
			catch
			{
				return false;
			}
			finally
			{
				stream.Close();
			}
			return true;
		}

		public bool Save()
		{
			bool retry;
			do
			{
				retry = false;
				Stream stream;
				try
				{
					try
					{
						// FileMode.Create replaces any existing file.
						stream = File.Open(path, FileMode.Create);
					}
					catch
					{
						throw;
					}

					try
					{
						XmlSerializer xmlser = new XmlSerializer(typeof(Option));
						xmlser.Serialize(stream, this);
					}
					catch
					{
						throw;
					}
					finally
					{
						stream.Close();
					}
				}
				catch
				{
					// A failure to open or to serialize both land here.
					switch(MessageBox.Show("オプションファイル(FXMS.xml)が書き込めません。", "FX-マイコン シミュレータ"
									, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error))
					{
					case DialogResult.Cancel:
						return false;
					case DialogResult.Retry:
						retry = true;
						break;
					}
				}
			}while(retry);
			return true;
		}
	}
}
