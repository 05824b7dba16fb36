/*
 * Builds the simulator's object graph and routes every event between the windows and the machine
 * that runs programs. At startup it loads saved options, creates the main, volume and watch
 * windows, a sound player and one shared Memory, and creates one executable object per run mode.
 * All of them write into that Memory. The field runMode indexes the executables table, so
 * front-panel keys, Reset and menu actions always reach whichever executable is current. The
 * monitor switches modes through ChangeRunMode, and the other executables return to the monitor
 * through ExitProgram, which also finishes a deferred reboot. Callbacks from executables reach the
 * windows and sound through mainForm.Invoke.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
namespace FXMS {
	/// <summary>
	/// Owns every window, the Memory and every executable, and holds the event handlers that
	/// connect them; it is created once from Main.
	/// </summary>
	public class Controller {
		/// <summary>
		/// Run-mode values 0x00 to 0x0F double as indices into the 16-slot executables table. The
		/// eight RUN and STEP values all select mp1312, and the mode value itself is passed to
		/// Start.
		/// </summary>
		public const byte RUNMODE_RUN0 = 0x00;
		public const byte RUNMODE_RUN1 = 0x01;
		public const byte RUNMODE_RUN2 = 0x02;
		public const byte RUNMODE_RUN3 = 0x03;
		public const byte RUNMODE_STEP0 = 0x04;
		public const byte RUNMODE_STEP1 = 0x05;
		public const byte RUNMODE_STEP2 = 0x06;
		public const byte RUNMODE_STEP3 = 0x07;
		public const byte RUNMODE_MONITOR = 0x08;
		public const byte RUNMODE_GAME1 = 0x09;
		public const byte RUNMODE_GAME2 = 0x0A;
		public const byte RUNMODE_GAME3 = 0x0B;
		public const byte RUNMODE_GAME4 = 0x0C;
		public const byte RUNMODE_GAME5 = 0x0D;
		public const byte RUNMODE_GAME6 = 0x0E;
		public const byte RUNMODE_GAME7 = 0x0F;
		/// <summary>
		/// Window location and bounds are saved to the option file in mainForm_Closing.
		/// </summary>
		private MainForm mainForm;
		private WatchForm watchFormRegister, watchFormMemory;
		private VolumeForm volumeForm;
		private WaveSound waveSound;
		private Memory memory;
		private WatchItemsRegister watchItemsRegister;
		private WatchItemsMemory watchItemsMemory;
		private Monitor monitor;
		private Mp1312 mp1312;
		private Game1 game1;
		private Game2 game2;
		private Game3 game3;
		private Game4 game4;
		private Game5 game5;
		private Game6 game6;
		private Game7 game7;
		/// <summary>
		/// Dispatch table indexed by runMode; it is filled once in the constructor and never
		/// changed afterwards.
		/// </summary>
		private Executable[] executables;
		private Option option;
		/// <summary>
		/// Current run mode, which selects the executable that receives keys; it is set in the
		/// constructor, by monitor_ChangeRunMode and by executable_ExitProgram.
		/// </summary>
		private byte runMode;
		/// <summary>
		/// Set when Reset is chosen outside monitor mode; executable_ExitProgram does the reset,
		/// then clears the flag after its message box closes.
		/// </summary>
		private bool reboot;
		//===========================================================
		// メインスレッド
		//===========================================================
		[STAThread]
		public static void Main(string[] args) {
			// The constructor shows the forms and starts monitor mode. Application.Run with no
			// form then runs the message loop until Application.Exit or ExitThread is called.
			new Controller();
			Application.Run();
		}
		//===========================================================
		// コントローラ
		//===========================================================
		public Controller() {
			// Stays false when Option.Load fails, and then every saved setting below is skipped
			// and defaults are used.
			bool existsOption = false;
			// オプションファイルを開く
			option = new Option();
			if (option.Load()) existsOption = true;
			// メインウィンドウ
			Point mainFormLocation = new Point(int.MinValue, int.MinValue);
			if (existsOption) mainFormLocation = option.mainFormLocation;
			// The main form must exist before the menu, key and move events are hooked, and before
			// the watch windows name it as Owner.
			mainForm = new MainForm(mainFormLocation);
			mainForm.Closing += new CancelEventHandler(mainForm_Closing);
			mainForm.MenuHelpEvent += new MenuEventHandler(mainform_menuItemHelp);
			mainForm.MenuVersionEvent += new MenuEventHandler(mainform_menuItemVersion);
			mainForm.MenuWatchRegisterEvent += new MenuEventHandler(mainform_menuItemWatchRegister);
			mainForm.MenuWatchMemoryEvent += new MenuEventHandler(mainform_menuItemWatchMemory);
			mainForm.MenuLoadEvent += new MenuEventHandler(mainform_menuItemLoad);
			mainForm.MenuSaveEvent += new MenuEventHandler(mainform_menuItemSave);
			mainForm.MenuVolumeEvent += new MenuEventHandler(mainform_menuItemVolume);
			mainForm.MenuRebootEvent += new MenuEventHandler(mainform_menuItemReboot);
			mainForm.HexKeyEvent += new HexKeyEventHandler(mainForm_HexKey);
			mainForm.ResetKeyEvent += new CommandKeyEventHandler(mainForm_ResetKey);
			mainForm.RunKeyEvent += new CommandKeyEventHandler(mainForm_RunKey);
			mainForm.IncrKeyEvent += new CommandKeyEventHandler(mainForm_IncrKey);
			mainForm.AdrSetKeyEvent += new CommandKeyEventHandler(mainForm_AdrSetKey);
			mainForm.MoveFormEvent += new MoveFormEventHandler(mainForm_MoveForm);
			mainForm.GetMenuStateEvent += new GetMenuStateEventHandler(mainForm_GetMenuState);
			// ボリュームウィンドウ
			volumeForm = new VolumeForm();
			volumeForm.PlaySoundTest += new PlaySoundTestEventHandler(volumeForm_PlaySoundTest);
			// 効果音の再生器
			waveSound = new WaveSound();
			// Without options the volume keeps whatever default WaveSound gives it.
			if (existsOption) waveSound.Volume = option.volume;
			// メモリを作成する
			memory = new Memory();
			// 実行クラスの作成
			UpdateBinLedEventHandler updateBinLedEventHandler = new UpdateBinLedEventHandler(executable_UpdateBinLed);
			// Each delegate is created once and shared by every executable; each executable
			// subscribes only to the events it raises. For example, only mp1312, game1 and game5
			// get GetKeyMap, and game2 gets no Bin-LED or PlaySound handler.
			UpdateHexLedEventHandler updateHexLedEventHandler = new UpdateHexLedEventHandler(executable_UpdateHexLed);
			UpdateWatchEventHandler updateWatchEventHandler = new UpdateWatchEventHandler(executable_UpdateWatch);
			GetKeyMapEventHandler getKeyMapEventHandler = new GetKeyMapEventHandler(executable_GetKeyMap);
			PropertyChangedEventHandler propertyChangedEventHandler = new PropertyChangedEventHandler(watchForm_PropertyChanged);
			PlaySoundEventHandler playSound = new PlaySoundEventHandler(executable_PlaySound);
			PlayToneEventHandler playTone = new PlayToneEventHandler(executable_PlayTone);
			StopToneEventHandler stopTone = new StopToneEventHandler(executable_StopTone);
			ExitProgramEventHandler exitProgram = new ExitProgramEventHandler(executable_ExitProgram);
			// The monitor is the only executable that can request a mode change, through
			// ChangeRunMode.
			monitor = new Monitor(memory);
			monitor.UpdateBinLed += updateBinLedEventHandler;
			monitor.UpdateHexLed += updateHexLedEventHandler;
			monitor.UpdateWatch += updateWatchEventHandler;
			monitor.PlaySound += playSound;
			monitor.ChangeRunMode += new ChangeRunModeEventHandler(monitor_ChangeRunMode);
			mp1312 = new Mp1312(memory);
			mp1312.UpdateBinLed += updateBinLedEventHandler;
			mp1312.UpdateHexLed += updateHexLedEventHandler;
			mp1312.UpdateWatch += updateWatchEventHandler;
			mp1312.GetKeyMap += getKeyMapEventHandler;
			mp1312.PlaySound += playSound;
			mp1312.PlayTone += playTone;
			mp1312.StopTone += stopTone;
			mp1312.ExitProgram += exitProgram;
			game1 = new Game1(memory);
			game1.UpdateHexLed += updateHexLedEventHandler;
			game1.UpdateWatch += updateWatchEventHandler;
			game1.GetKeyMap += getKeyMapEventHandler;
			game1.PlayTone += playTone;
			game1.StopTone += stopTone;
			game1.ExitProgram += exitProgram;
			game2 = new Game2(memory);
			game2.UpdateHexLed += updateHexLedEventHandler;
			game2.UpdateWatch += updateWatchEventHandler;
			game2.PlayTone += playTone;
			game2.StopTone += stopTone;
			game2.ExitProgram += exitProgram;
			game3 = new Game3(memory);
			game3.UpdateBinLed += updateBinLedEventHandler;
			game3.UpdateHexLed += updateHexLedEventHandler;
			game3.UpdateWatch += updateWatchEventHandler;
			game3.PlaySound += playSound;
			game3.PlayTone += playTone;
			game3.StopTone += stopTone;
			game3.ExitProgram += exitProgram;
			game4 = new Game4(memory);
			game4.UpdateBinLed += updateBinLedEventHandler;
			game4.UpdateHexLed += updateHexLedEventHandler;
			game4.UpdateWatch += updateWatchEventHandler;
			game4.PlaySound += playSound;
			game4.PlayTone += playTone;
			game4.StopTone += stopTone;
			game4.ExitProgram += exitProgram;
			game5 = new Game5(memory);
			game5.UpdateBinLed += updateBinLedEventHandler;
			game5.UpdateHexLed += updateHexLedEventHandler;
			game5.UpdateWatch += updateWatchEventHandler;
			game5.GetKeyMap += getKeyMapEventHandler;
			game5.PlaySound += playSound;
			game5.PlayTone += playTone;
			game5.StopTone += stopTone;
			game5.ExitProgram += exitProgram;
			game6 = new Game6(memory);
			game6.UpdateBinLed += updateBinLedEventHandler;
			game6.UpdateHexLed += updateHexLedEventHandler;
			game6.UpdateWatch += updateWatchEventHandler;
			game6.PlaySound += playSound;
			game6.PlayTone += playTone;
			game6.StopTone += stopTone;
			game6.ExitProgram += exitProgram;
			game7 = new Game7(memory);
			game7.UpdateBinLed += updateBinLedEventHandler;
			game7.UpdateHexLed += updateHexLedEventHandler;
			game7.UpdateWatch += updateWatchEventHandler;
			game7.PlayTone += playTone;
			game7.StopTone += stopTone;
			game7.ExitProgram += exitProgram;
			// All 16 slots are filled, so any runMode from 0x00 to 0x0F resolves to an object. A
			// larger value would throw IndexOutOfRangeException on the next key press.
			executables = new Executable[16];
			executables[RUNMODE_RUN0] = mp1312;
			executables[RUNMODE_RUN1] = mp1312;
			executables[RUNMODE_RUN2] = mp1312;
			executables[RUNMODE_RUN3] = mp1312;
			executables[RUNMODE_STEP0] = mp1312;
			executables[RUNMODE_STEP1] = mp1312;
			executables[RUNMODE_STEP2] = mp1312;
			executables[RUNMODE_STEP3] = mp1312;
			executables[RUNMODE_MONITOR] = monitor;
			executables[RUNMODE_GAME1] = game1;
			executables[RUNMODE_GAME2] = game2;
			executables[RUNMODE_GAME3] = game3;
			executables[RUNMODE_GAME4] = game4;
			executables[RUNMODE_GAME5] = game5;
			executables[RUNMODE_GAME6] = game6;
			executables[RUNMODE_GAME7] = game7;
			// 監視レジスタウィンドウ
			watchItemsRegister = new WatchItemsRegister();
			// The register watch list is seeded with memory plus mp1312's current Flag and Pc.
			watchItemsRegister.SetItems(memory, mp1312.Flag, mp1312.Pc);
			// All-int.MinValue bounds are what WatchForm receives when no options exist.
			Rectangle watchFormRegisterBounds = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);
			if (existsOption) watchFormRegisterBounds = option.watchFormRegisterBounds;
			watchFormRegister = new WatchForm(watchFormRegisterBounds, watchItemsRegister);
			// Owned by the main form, so the watch window stays tied to it as an owned window.
			watchFormRegister.Owner = mainForm;
			watchFormRegister.PropertyChanged += propertyChangedEventHandler;
			watchFormRegister.VisibleChanged += new EventHandler(watchForm_VisibleChanged);
			// Visibility is restored only from saved options; this raises VisibleChanged, which
			// updates the menu check mark.
			if (existsOption) watchFormRegister.Visible = option.showWatchFormRegister;
			// 監視メモリウィンドウ
			watchItemsMemory = new WatchItemsMemory();
			watchItemsMemory.SetItems(memory);
			Rectangle watchFormMemoryBounds = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);
			if (existsOption) watchFormMemoryBounds = option.watchFormMemoryBounds;
			watchFormMemory = new WatchForm(watchFormMemoryBounds, watchItemsMemory);
			watchFormMemory.Owner = mainForm;
			watchFormMemory.PropertyChanged += propertyChangedEventHandler;
			watchFormMemory.VisibleChanged += new EventHandler(watchForm_VisibleChanged);
			if (existsOption) watchFormMemory.Visible = option.showWatchFormMemory;
			// モニタモードを開始する
			runMode = RUNMODE_MONITOR;
			executables[runMode].Start(runMode);
			mainForm.Focus();
		}
		//---------------------------------------------
		// メインフォームが閉じるときに呼び出される
		//---------------------------------------------
		private void mainForm_Closing(object sender, CancelEventArgs e) {
			// Current layout, watch visibility and volume are copied into options before saving.
			option.mainFormLocation = mainForm.DesktopLocation;
			option.watchFormRegisterBounds = watchFormRegister.DesktopBounds;
			option.watchFormMemoryBounds = watchFormMemory.DesktopBounds;
			option.showWatchFormRegister = watchFormRegister.Visible;
			option.showWatchFormMemory = watchFormMemory.Visible;
			option.volume = waveSound.Volume;
			// Only a successful save lets the form close. If Save fails, e.Cancel keeps the
			// application running with the windows unchanged, so the user can try closing again.
			if (option.Save()) {
				watchFormRegister.Visible = false;
				watchFormMemory.Visible = false;
				Thread.Sleep(200);
			}
			else e.Cancel = true;
		}
		//---------------------------------------------
		// メニューの「Help」が選択されたときに呼び出される
		//---------------------------------------------
		private void mainform_menuItemHelp() {
			// The help file name is relative, so it is resolved against the current directory.
			Help.ShowHelp(mainForm, "FXMS.chm");
		}
		//---------------------------------------------
		// メニューの「Version」が選択されたときに呼び出される
		//---------------------------------------------
		private void mainform_menuItemVersion() {
			VersionForm versionForm = new VersionForm();
			versionForm.ShowDialog();
		}
		//---------------------------------------------
		// メニューの「Watch Register」が選択されたときに呼び出される
		//---------------------------------------------
		private void mainform_menuItemWatchRegister() {
			if (watchFormRegister.Visible) watchFormRegister.Hide();
			else {
				// Items are refreshed from memory and mp1312 before showing, because
				// executable_UpdateWatch skips hidden windows and the list may be stale.
				watchItemsRegister.SetItems(memory, mp1312.Flag, mp1312.Pc);
				watchFormRegister.Update();
				watchFormRegister.Show();
			}
		}
		//---------------------------------------------
		// メニューの「Watch Memory」が選択されたときに呼び出される
		//---------------------------------------------
		private void mainform_menuItemWatchMemory() {
			if (watchFormMemory.Visible) watchFormMemory.Hide();
			else {
				// Same refresh as the register window, for the memory window.
				watchItemsMemory.SetItems(memory);
				watchFormMemory.Update();
				watchFormMemory.Show();
			}
		}
		//---------------------------------------------
		// メニューの「Load」が選択されたときに呼び出される
		//---------------------------------------------
		private void mainform_menuItemLoad() {
			OpenFileDialog fileDialog = new OpenFileDialog();
			fileDialog.Filter = "プログラムファイル (*.fxp)|*.fxp|すべてのファイル (*.*)|*.*";
			// Nothing is loaded when the dialog is cancelled.
			if (fileDialog.ShowDialog() == DialogResult.OK) {
				bool retry;
				// Loops until Load succeeds or the user picks Cancel in the error box. The bare
				// catch treats any exception as a read failure.
				do {
					retry = false;
					try {
						memory.Load(fileDialog.FileName);
					}
					catch {
						if (MessageBox.Show("ファイルの読み込みが失敗しました。\nフォルダおよびファイルの読み込み権限、またはファイルが破損していないか確認してください。", "FX-マイコン シミュレータ", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry) retry = true;
					}
				} while (retry);
			}
			// モニタモードを再開する
			monitor.Start(runMode);
		}
		//---------------------------------------------
		// メニューの「Save」が選択されたときに呼び出される
		//---------------------------------------------
		private void mainform_menuItemSave() {
			SaveFileDialog fileDialog = new SaveFileDialog();
			fileDialog.Filter = "プログラムファイル (*.fxp)|*.fxp|すべてのファイル (*.*)|*.*";
			if (fileDialog.ShowDialog() == DialogResult.OK) {
				bool retry;
				// Same retry loop as Load, around memory.Save. Unlike Load, no executable is
				// restarted afterwards.
				do {
					retry = false;
					try {
						memory.Save(fileDialog.FileName);
					}
					catch {
						if (MessageBox.Show("ファイルの書き込みが失敗しました。\nフォルダおよびファイルの読み込み権限、またはファイルが破損していないか確認してください。", "FX-マイコン シミュレータ", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry) retry = true;
					}
				} while (retry);
			}
		}
		//---------------------------------------------
		// メニューの「Volume」が選択されたときに呼び出される
		//---------------------------------------------
		private void mainform_menuItemVolume() {
			// The dialog opens at the live volume.
			volumeForm.Volume = waveSound.Volume;
			// The old volume is kept because the slider and the Test button change the live
			// volume; it is restored when the dialog is not closed with OK.
			byte volume = waveSound.Volume;
			if (volumeForm.ShowDialog() != DialogResult.OK) waveSound.Volume = volume;
		}
		//---------------------------------------------
		// メニューの「Reset」が選択されたときに呼び出される
		//---------------------------------------------
		private void mainform_menuItemReboot() {
			// In monitor mode the reset happens at once: memory and mp1312 are cleared, and the
			// monitor restarts with the same runMode.
			if (runMode == RUNMODE_MONITOR) {
				memory.Reset();
				mp1312.Reset();
				// 再起動する
				executables[runMode].Start(runMode);
				// ダイアログを出す前にリフレッシュが走らないように、実行クラスを起動してからダイアログを出す
				MessageBox.Show("再起動しました。", "FX-マイコン シミュレータ", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else {
				// Outside monitor mode the current executable is only stopped here. The reset
				// waits for executable_ExitProgram, which reads this flag, so memory is not
				// cleared under a running program.
				reboot = true;
				// 実行クラスを停止させて、モニタモードに戻る
				executables[runMode].Stop();
			}
		}
		//---------------------------------------------
		// メインフォームの「Hex Key」が押されたときに呼び出される
		//---------------------------------------------
		private void mainForm_HexKey(byte keyCode) {
			// Each key handler forwards to the executable selected by runMode. A key pressed right
			// after a mode change therefore goes to the new executable.
			executables[runMode].HexKeyDown(keyCode);
		}
		//---------------------------------------------
		// メインフォームの「Reset Key」が押されたときに呼び出される
		//---------------------------------------------
		private void mainForm_ResetKey() {
			executables[runMode].ResetKeyDown();
		}
		//---------------------------------------------
		// メインフォームの「Run Key」が押されたときに呼び出される
		//---------------------------------------------
		private void mainForm_RunKey() {
			executables[runMode].RunKeyDown();
		}
		//---------------------------------------------
		// メインフォームの「Incr/Step Key」が押されたときに呼び出される
		//---------------------------------------------
		private void mainForm_IncrKey() {
			executables[runMode].IncrKeyDown();
		}
		//---------------------------------------------
		// メインフォームの「Data/Adr.Set Key」が押されたときに呼び出される
		//---------------------------------------------
		private void mainForm_AdrSetKey() {
			executables[runMode].AdrSetKeyDown();
		}
		//---------------------------------------------
		// メインフォームが移動したときに呼び出される
		//---------------------------------------------
		private void mainForm_MoveForm(int deltaX, int deltaY) {
			// Both watch windows move by the same delta as the main form, so their offsets from it
			// stay fixed. Hidden windows move too.
			watchFormRegister.Left += deltaX;
			watchFormRegister.Top += deltaY;
			watchFormMemory.Left += deltaX;
			watchFormMemory.Top += deltaY;
		}
		//---------------------------------------------
		// メインフォームがメニューを表示する前に呼び出される
		//---------------------------------------------
		private void mainForm_GetMenuState(ref bool monitor, ref bool wave) {
			// Reports through ref parameters whether the monitor is current and whether the sound
			// device is ready, before the main form shows its menu.
			monitor = (runMode == RUNMODE_MONITOR);
			wave = waveSound.DeviceReady;
		}
		//---------------------------------------------
		// 監視ウィンドウのプロパティが変更されたときに呼び出される
		//---------------------------------------------
		private void watchForm_PropertyChanged() {
			// Raised when a watch window's property changes. Only visible windows are read back.
			if (watchFormRegister.Visible) {
				// 内部から監視アイテムの値取得
				byte flag;
				byte pc;
				// GetItems gets memory and returns flag and pc through out parameters. The
				// mnemonic is then rebuilt from those values and the register window redrawn.
				watchItemsRegister.GetItems(memory, out flag, out pc);
				watchItemsRegister.UpdateMnemonic(memory, flag, pc);
				watchFormRegister.UpdateWatch(true);
				// The edited flag and PC are written back into mp1312 last, so its next step uses
				// the values the user entered.
				mp1312.Flag = flag;
				mp1312.Pc = pc;
			}
			if (watchFormMemory.Visible) {
				// 内部から監視アイテムの値取得
				watchItemsMemory.GetItems(memory);
			}
		}
		//---------------------------------------------
		// 監視ウィンドウの表示/非表示が切り替わったときに呼び出される
		//---------------------------------------------
		private void watchForm_VisibleChanged(object sender, EventArgs e) {
			// Only the two watch forms subscribe to this handler, so any sender that is not the
			// register window is treated as the memory window.
			if (sender == watchFormRegister) mainForm.UpdateMenuCheckWatchRegister(watchFormRegister.Visible);
			else mainForm.UpdateMenuCheckWatchMemory(watchFormMemory.Visible);
		}
		//---------------------------------------------
		// ボリュームウィンドウの「Test」ボタンが押されたときに呼び出される
		//---------------------------------------------
		private void volumeForm_PlaySoundTest() {
			// The slider value is applied to the live player before the test click.
			// mainform_menuItemVolume restores the old volume if the dialog is not closed with OK.
			waveSound.Volume = volumeForm.Volume;
			// Played through mainForm.Invoke, like the executables' sounds, so it runs on the
			// form's thread.
			mainForm.Invoke(new PlaySoundDelegate(waveSound.PlayClick));
		}
		//---------------------------------------------
		// モニタモードの要求によりモードを切り替えるときに呼び出される
		//---------------------------------------------
		private void monitor_ChangeRunMode(byte runMode) {
			// The parameter shadows the field, so this. is needed. After this line, keys dispatch
			// to the new executable, which is started with the requested mode value.
			this.runMode = runMode;
			executables[runMode].Start(runMode);
		}
		//---------------------------------------------
		// Bin-LED を更新のときに呼び出される
		//---------------------------------------------
		private void executable_UpdateBinLed(byte data, bool show) {
			// Control.Invoke runs the update on the form's thread and blocks the caller until it
			// finishes, so the executable waits for each LED redraw.
			mainForm.Invoke(new UpdateLedDelegate(mainForm.UpdateBinLed), new object[] { data, show });
		}
		//---------------------------------------------
		// Hex-LED を更新のときに呼び出される
		//---------------------------------------------
		private void executable_UpdateHexLed(byte data, bool show) {
			mainForm.Invoke(new UpdateLedDelegate(mainForm.UpdateHexLed), new object[] { data, show });
		}
		//---------------------------------------------
		// 監視ウィンドウを更新のときに呼び出される
		//---------------------------------------------
		private void executable_UpdateWatch(bool enable) {
			// Only visible watch windows are refreshed. SetItems reloads the items from memory,
			// and for registers from mp1312's Flag and Pc, before the window redraws on the UI
			// thread.
			if (watchFormRegister.Visible) {
				watchItemsRegister.SetItems(memory, mp1312.Flag, mp1312.Pc);
				mainForm.Invoke(new UpdateWatchDelegate(watchFormRegister.UpdateWatch), new object[] { enable });
			}
			if (watchFormMemory.Visible) {
				watchItemsMemory.SetItems(memory);
				mainForm.Invoke(new UpdateWatchDelegate(watchFormMemory.UpdateWatch), new object[] { enable });
			}
		}
		//---------------------------------------------
		// キーマップを取得のときに呼び出される
		//---------------------------------------------
		private ushort executable_GetKeyMap() {
			// The main form's key state is returned directly, without Invoke.
			return mainForm.KeyMap;
		}
		//---------------------------------------------
		// サウンドを再生のときに呼び出される
		//---------------------------------------------
		private void executable_PlaySound(WaveSound.Type type) {
			// Three passes: sound LED on, play, sound LED off, each through a blocking Invoke, so
			// they run in that order. For TICK the calls are UpdateSoundLed(true), PlayTick,
			// UpdateSoundLed(false). A Type outside the four listed cases does nothing.
			switch (type) {
				case WaveSound.Type.CLICK:
				case WaveSound.Type.TICK:
				case WaveSound.Type.ENDS:
				case WaveSound.Type.ERRS:
					mainForm.Invoke(new UpdateSoundLedDelegate(mainForm.UpdateSoundLed), new object[] { true });
					break;
			}
			switch (type) {
				case WaveSound.Type.CLICK:
					mainForm.Invoke(new PlaySoundDelegate(waveSound.PlayClick));
					break;
				case WaveSound.Type.TICK:
					mainForm.Invoke(new PlaySoundDelegate(waveSound.PlayTick));
					break;
				case WaveSound.Type.ENDS:
					mainForm.Invoke(new PlaySoundDelegate(waveSound.PlayEnds));
					break;
				case WaveSound.Type.ERRS:
					mainForm.Invoke(new PlaySoundDelegate(waveSound.PlayErrs));
					break;
			}
			// The LED goes off as soon as the Play call returns.
			switch (type) {
				case WaveSound.Type.CLICK:
				case WaveSound.Type.TICK:
				case WaveSound.Type.ENDS:
				case WaveSound.Type.ERRS:
					mainForm.Invoke(new UpdateSoundLedDelegate(mainForm.UpdateSoundLed), new object[] { false });
					break;
			}
		}
		//---------------------------------------------
		// トーンを再生のときに呼び出される
		//---------------------------------------------
		private void executable_PlayTone(byte tone) {
			// Unlike PlaySound, the LED stays lit after the tone starts; executable_StopTone turns
			// it off.
			mainForm.Invoke(new UpdateSoundLedDelegate(mainForm.UpdateSoundLed), new object[] { true });
			mainForm.Invoke(new PlayToneDelegate(waveSound.PlayTone), new object[] { tone });
		}
		//---------------------------------------------
		// トーンを停止のときに呼び出される
		//---------------------------------------------
		private void executable_StopTone() {
			// Turns the sound LED off before stopping the tone.
			mainForm.Invoke(new UpdateSoundLedDelegate(mainForm.UpdateSoundLed), new object[] { false });
			mainForm.Invoke(new StopToneDelegate(waveSound.StopTone));
		}
		//---------------------------------------------
		// プログラム終了のときに呼び出される
		//---------------------------------------------
		private void executable_ExitProgram() {
			// 再起動なら
			if (reboot) {
				// The reset happens only when a reboot is pending, and before the monitor starts,
				// so the monitor starts on cleared memory and a reset mp1312.
				memory.Reset();
				mp1312.Reset();
			}
			// モニタモードを開始する
			runMode = RUNMODE_MONITOR;
			executables[runMode].Start(runMode);
			// 再起動なら
			if (reboot) {
				MessageBox.Show("再起動しました。", "FX-マイコン シミュレータ", MessageBoxButtons.OK, MessageBoxIcon.Information);
				// Cleared only after the message box is dismissed; a plain program exit leaves the
				// flag false.
				reboot = false;
			}
		}
	}
}
