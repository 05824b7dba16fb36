/*
 * Drives a clickable front panel drawn from an embedded bitmap: seven single-bit LEDs, one hex
 * digit LED, sixteen hex keys, four command keys and a right-click menu. Mouse clicks, keyboard
 * keys and menu picks are turned into events for subscribers. Outside code lights the LEDs through
 * the Update methods and reads the held hex keys through KeyMap. Dragging the background or an LED
 * moves the window, and each step is reported through MoveFormEvent. The constructor must run
 * InitializeComponent before InitializeMyComponent; the window fades in when built, fades out on
 * close, and then ends the message loop.
 */
namespace FXMS
{
	using System.Resources;
	using System.Reflection;

	internal class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The seven bit LEDs take bits 0 to 6 of the byte given to UpdateBinLed in order, so
		/// binLed0 shows bit 0 and sits furthest right.
		/// </summary>
		private BinLed		binLed0;
		private BinLed		binLed1;
		private BinLed		binLed2;
		private BinLed		binLed3;
		private BinLed		binLed4;
		private BinLed		binLed5;
		private BinLed		binLed6;
		/// <summary>
		/// Shows the byte given to UpdateHexLed while it is switched on.
		/// </summary>
		private HexLed		hexLed;
		/// <summary>
		/// Each hex key's Tag holds its value as a decimal string. The buttonHex handlers parse it
		/// to choose the KeyMap bit and the value sent with HexKeyEvent.
		/// </summary>
		private PushButton	key0;
		private PushButton	key1;
		private PushButton	key2;
		private PushButton	key3;
		private PushButton	key4;
		private PushButton	key5;
		private PushButton	key6;
		private PushButton	key7;
		private PushButton	key8;
		private PushButton	key9;
		private PushButton	keyA;
		private PushButton	keyB;
		private PushButton	keyC;
		private PushButton	keyD;
		private PushButton	keyE;
		private PushButton	keyF;
		/// <summary>
		/// The four command keys have no Tag and only a MouseDown handler, so releasing them has no
		/// effect beyond the button image.
		/// </summary>
		private PushButton	keyReset;
		private PushButton	keyRun;
		private PushButton	keyIncr;
		private PushButton	keyAdrSet;
		private	System.Windows.Forms.MenuItem	menuItemHelp;
		private	System.Windows.Forms.MenuItem	menuItemVersion;
		private	System.Windows.Forms.MenuItem	menuItemWatch;
		private	System.Windows.Forms.MenuItem	menuItemWatchRegister;
		private	System.Windows.Forms.MenuItem	menuItemWatchMemory;
		private	System.Windows.Forms.MenuItem	menuItemLoad;
		private	System.Windows.Forms.MenuItem	menuItemSave;
		private	System.Windows.Forms.MenuItem	menuItemVolume;
		private	System.Windows.Forms.MenuItem	menuItemReboot;
		private	System.Windows.Forms.MenuItem	menuItemExit;
		/// <summary>
		/// One separator item is built; the context menu gets it plus a CloneMenu copy, so each
		/// separator slot has its own item.
		/// </summary>
		private	System.Windows.Forms.MenuItem	menuItemSeparator;

		/// <summary>
		/// Reads the panel bitmap, the mask bitmap and the icon from the "FXMS" resources of this
		/// assembly.
		/// </summary>
		private System.Resources.ResourceManager	resourceManager;
		/// <summary>
		/// True from a left press on the form or an LED until the matching left release; MouseMove
		/// only drags while it is set.
		/// </summary>
		private bool								mouseOnForm;
		/// <summary>
		/// int.MinValue here means "no drag anchor". MouseDown stores the press point and MouseUp
		/// puts the sentinel back. Only posX is tested, so posX and posY must always be set and
		/// cleared together.
		/// </summary>
		private int									posX		= int.MinValue;
		private int									posY		= int.MinValue;
		/// <summary>
		/// Bit n is set while hex key n is held. For example, holding keyC (Tag "12") sets 0x1000.
		/// The whole map is cleared when the context menu opens.
		/// </summary>
		private ushort								keyMap;
		/// <summary>
		/// Keeps the bit 3 state from the last UpdateBinLed. While it is true, UpdateSoundLed
		/// cannot switch binLed3 off.
		/// </summary>
		private bool								soundLed;

		/// <summary>
		/// A location whose X is int.MinValue keeps the default window position. Otherwise the
		/// window is placed at that desktop point.
		/// </summary>
		public MainForm(System.Drawing.Point location)
		{
			this.keyMap		= 0;
			this.soundLed	= false;
			this.InitializeComponent();
			this.InitializeMyComponent(location);
		}

		private void MainFormLoad(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Fixes the client size at 442x305 and blocks resizing and maximizing. Opacity starts at 0
		/// so nothing shows before the fade-in in InitializeMyComponent.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleBaseSize	= new System.Drawing.Size(5, 12);
			this.AutoScale			= false;
			this.ClientSize			= new System.Drawing.Size(442, 305);
			this.FormBorderStyle	= System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox		= false;
			this.Name				= "MainForm";
			this.Opacity			= 0;
			this.Text				= "FX-マイコン シミュレータ";
			this.Load				+= new System.EventHandler(this.MainFormLoad);

			this.ResumeLayout(false);
		}

		/// <summary>
		/// Raised with no arguments by the matching menu handlers, and only when someone has
		/// subscribed. MenuHelpEvent is also raised by F1.
		/// </summary>
		public event MenuEventHandler				MenuHelpEvent;
		public event MenuEventHandler				MenuVersionEvent;
		public event MenuEventHandler				MenuWatchRegisterEvent;
		public event MenuEventHandler				MenuWatchMemoryEvent;
		public event MenuEventHandler				MenuLoadEvent;
		public event MenuEventHandler				MenuSaveEvent;
		public event MenuEventHandler				MenuVolumeEvent;
		public event MenuEventHandler				MenuRebootEvent;

		/// <summary>
		/// Raised from a left mouse press on the key, or from its keyboard shortcut through
		/// OnKeyDown.
		/// </summary>
		public event CommandKeyEventHandler			ResetKeyEvent;
		public event CommandKeyEventHandler			RunKeyEvent;
		public event CommandKeyEventHandler			IncrKeyEvent;
		public event CommandKeyEventHandler			AdrSetKeyEvent;
		/// <summary>
		/// Gets the pressed key's value, 0 to 15, parsed from the button's Tag.
		/// </summary>
		public event HexKeyEventHandler				HexKeyEvent;

		/// <summary>
		/// Gets the horizontal and vertical pixel shift of each drag step, after the window has
		/// already moved.
		/// </summary>
		public event MoveFormEventHandler			MoveFormEvent;

		/// <summary>
		/// Called each time the context menu opens, with both flags preset to true; a subscriber
		/// may set either to false to disable the matching items.
		/// </summary>
		public event GetMenuStateEventHandler		GetMenuStateEvent;

		/// <summary>
		/// Runs after InitializeComponent, so the border size can be measured. Order matters: skin,
		/// region and icon first, then the fade-in, then the controls, menu and handlers.
		/// </summary>
		private void InitializeMyComponent(System.Drawing.Point location)
		{
			int	clientOffsetX;
			int clientOffsetY;

			// The client origin in screen space minus the window's top-left corner gives the
			// border and caption size. For example, a client origin at (104,126) with Left and Top
			// at 100 gives offsets 4 and 26. These offsets are passed with the mask bitmap so the
			// Region lines up with the client area, not the outer window corner.
			System.Drawing.Point	pos = this.PointToScreen(new System.Drawing.Point(0, 0));
			clientOffsetX	= pos.X - this.Left;
			clientOffsetY	= pos.Y - this.Top;

			this.resourceManager			= new System.Resources.ResourceManager("FXMS", System.Reflection.Assembly.GetExecutingAssembly());
			this.BackgroundImage			= (System.Drawing.Bitmap)this.resourceManager.GetObject("FXMS");
			this.Region						= Utility.GetMaskRegion((System.Drawing.Bitmap)this.resourceManager.GetObject("FXMSM"), clientOffsetX, clientOffsetY);
			this.Icon						= (System.Drawing.Icon)this.resourceManager.GetObject("FXMS_ICON");
			// Only X is checked for the sentinel; the constructor's caller passes int.MinValue to
			// mean "no saved position".
			if(location.X != int.MinValue)
			{
				this.DesktopLocation	= location;
			}

			// Steps Opacity from 0 to 1.0 in 101 steps with no pause, so the fade lasts only as
			// long as the assignments take. It ends fully opaque before any control has been
			// added.
			this.Visible					= true;
			for(int i = 0; i <= 100; ++i)
			{
				this.Opacity = i / 100.0;
			}

			// BinLed。
			this.binLed0					= new BinLed();
			// The LEDs are spaced about 35 pixels apart, from x=263 for bit 0 down to x=51 for bit
			// 6, all on the row at y=34.
			this.binLed0.Name				= "binLed0";
			this.binLed0.Size				= new System.Drawing.Size(13, 13);
			this.binLed0.Location			= new System.Drawing.Point(263, 34);
			this.Controls.Add(this.binLed0);

			this.binLed1					= new BinLed();
			this.binLed1.Name				= "binLed1";
			this.binLed1.Size				= new System.Drawing.Size(13, 13);
			this.binLed1.Location			= new System.Drawing.Point(228, 34);
			this.Controls.Add(this.binLed1);

			this.binLed2					= new BinLed();
			this.binLed2.Name				= "binLed2";
			this.binLed2.Size				= new System.Drawing.Size(13, 13);
			this.binLed2.Location			= new System.Drawing.Point(193, 34);
			this.Controls.Add(this.binLed2);

			this.binLed3					= new BinLed();
			this.binLed3.Name				= "binLed3";
			this.binLed3.Size				= new System.Drawing.Size(13, 13);
			this.binLed3.Location			= new System.Drawing.Point(158, 34);
			this.Controls.Add(this.binLed3);

			this.binLed4					= new BinLed();
			this.binLed4.Name				= "binLed4";
			this.binLed4.Size				= new System.Drawing.Size(13, 13);
			this.binLed4.Location			= new System.Drawing.Point(122, 34);
			this.Controls.Add(this.binLed4);

			this.binLed5					= new BinLed();
			this.binLed5.Name				= "binLed5";
			this.binLed5.Size				= new System.Drawing.Size(13, 13);
			this.binLed5.Location			= new System.Drawing.Point(87, 34);
			this.Controls.Add(this.binLed5);

			this.binLed6					= new BinLed();
			this.binLed6.Name				= "binLed6";
			this.binLed6.Size				= new System.Drawing.Size(13, 13);
			this.binLed6.Location			= new System.Drawing.Point(51, 34);
			this.Controls.Add(this.binLed6);

			// HexLed。
			this.hexLed						= new HexLed();
			this.hexLed.Name				= "hexLed";
			this.hexLed.Size				= new System.Drawing.Size(39, 54);
			// The hex LED is larger than the bit LEDs (39x54) and sits to their right at (339,51).
			this.hexLed.Location			= new System.Drawing.Point(339, 51);
			this.Controls.Add(this.hexLed);

			// 十六進キー。
			{
				this.key0						= new PushButton();
				this.key0.Name					= "key0";
				// The hex keys form a 4x4 grid in columns x=55, 99, 143, 187. The rows are y=218
				// for 0–3, 176 for 4–7, 134 for 8–B and 93 for C–F, with the command keys in a
				// fifth column at x=231.
				this.key0.Location				= new System.Drawing.Point(55, 218);
				this.key0.Size					= new System.Drawing.Size(40, 20);
				this.key0.TabIndex				= 0;
				this.key0.Tag					= "0";
				this.key0.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.key0);

				this.key1						= new PushButton();
				this.key1.Name					= "key1";
				this.key1.Location				= new System.Drawing.Point(99, 218);
				this.key1.Size					= new System.Drawing.Size(40, 20);
				this.key1.TabIndex				= 1;
				this.key1.Tag					= "1";
				this.key1.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.key1);

				this.key2						= new PushButton();
				this.key2.Name					= "key2";
				this.key2.Location				= new System.Drawing.Point(143, 218);
				this.key2.Size					= new System.Drawing.Size(40, 20);
				this.key2.TabIndex				= 2;
				this.key2.Tag					= "2";
				this.key2.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.key2);

				this.key3						= new PushButton();
				this.key3.Name					= "key3";
				this.key3.Location				= new System.Drawing.Point(187, 218);
				this.key3.Size					= new System.Drawing.Size(40, 20);
				this.key3.TabIndex				= 3;
				this.key3.Tag					= "3";
				this.key3.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.key3);

				this.key4						= new PushButton();
				this.key4.Name					= "key4";
				this.key4.Location				= new System.Drawing.Point(55, 176);
				this.key4.Size					= new System.Drawing.Size(40, 20);
				this.key4.TabIndex				= 4;
				this.key4.Tag					= "4";
				this.key4.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.key4);

				this.key5						= new PushButton();
				this.key5.Name					= "key5";
				this.key5.Location				= new System.Drawing.Point(99, 176);
				this.key5.Size					= new System.Drawing.Size(40, 20);
				this.key5.TabIndex				= 5;
				this.key5.Tag					= "5";
				this.key5.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.key5);

				this.key6						= new PushButton();
				this.key6.Name					= "key6";
				this.key6.Location				= new System.Drawing.Point(143, 176);
				this.key6.Size					= new System.Drawing.Size(40, 20);
				this.key6.TabIndex				= 6;
				this.key6.Tag					= "6";
				this.key6.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.key6);

				this.key7						= new PushButton();
				this.key7.Name					= "key7";
				this.key7.Location				= new System.Drawing.Point(187, 176);
				this.key7.Size					= new System.Drawing.Size(40, 20);
				this.key7.TabIndex				= 7;
				this.key7.Tag					= "7";
				this.key7.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.key7);

				this.key8						= new PushButton();
				this.key8.Name					= "key8";
				this.key8.Location				= new System.Drawing.Point(55, 134);
				this.key8.Size					= new System.Drawing.Size(40, 20);
				this.key8.TabIndex				= 8;
				this.key8.Tag					= "8";
				this.key8.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.key8);

				this.key9						= new PushButton();
				this.key9.Name					= "key9";
				this.key9.Location				= new System.Drawing.Point(99, 134);
				this.key9.Size					= new System.Drawing.Size(40, 20);
				this.key9.TabIndex				= 9;
				this.key9.Tag					= "9";
				this.key9.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.key9);

				this.keyA						= new PushButton();
				this.keyA.Name					= "keyA";
				this.keyA.Location				= new System.Drawing.Point(143, 134);
				this.keyA.Size					= new System.Drawing.Size(40, 20);
				this.keyA.TabIndex				= 10;
				// The Tags for A to F are the decimal strings "10" to "15", because
				// buttonHex_MouseDown reads them with Convert.ToByte, which parses decimal.
				this.keyA.Tag					= "10";
				this.keyA.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.keyA);

				this.keyB						= new PushButton();
				this.keyB.Name					= "keyB";
				this.keyB.Location				= new System.Drawing.Point(187, 134);
				this.keyB.Size					= new System.Drawing.Size(40, 20);
				this.keyB.TabIndex				= 11;
				this.keyB.Tag					= "11";
				this.keyB.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.keyB);

				this.keyC						= new PushButton();
				this.keyC.Name					= "keyC";
				this.keyC.Location				= new System.Drawing.Point(55, 93);
				this.keyC.Size					= new System.Drawing.Size(40, 20);
				this.keyC.TabIndex				= 12;
				this.keyC.Tag					= "12";
				this.keyC.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.keyC);

				this.keyD						= new PushButton();
				this.keyD.Name					= "keyD";
				this.keyD.Location				= new System.Drawing.Point(99, 93);
				this.keyD.Size					= new System.Drawing.Size(40, 20);
				this.keyD.TabIndex				= 13;
				this.keyD.Tag					= "13";
				this.keyD.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.keyD);

				this.keyE						= new PushButton();
				this.keyE.Name					= "keyE";
				this.keyE.Location				= new System.Drawing.Point(143, 93);
				this.keyE.Size					= new System.Drawing.Size(40, 20);
				this.keyE.TabIndex				= 14;
				this.keyE.Tag					= "14";
				this.keyE.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.keyE);

				this.keyF						= new PushButton();
				this.keyF.Name					= "keyF";
				this.keyF.Location				= new System.Drawing.Point(187, 93);
				this.keyF.Size					= new System.Drawing.Size(40, 20);
				this.keyF.TabIndex				= 15;
				this.keyF.Tag					= "15";
				this.keyF.FlatStyle				= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.keyF);

				// TabIndex keeps running from 16 to 19 after the hex keys. With no Tag, these keys
				// must never reach the buttonHex handlers, which OnKeyDown and OnKeyUp prevent by
				// switching on Name.
				this.keyReset					= new PushButton();
				this.keyReset.Name				= "keyReset";
				this.keyReset.Location			= new System.Drawing.Point(231, 218);
				this.keyReset.Size				= new System.Drawing.Size(40, 20);
				this.keyReset.TabIndex			= 16;
				this.keyReset.FlatStyle			= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.keyReset);

				this.keyRun						= new PushButton();
				this.keyRun.Name				= "keyRun";
				this.keyRun.Location			= new System.Drawing.Point(231, 176);
				this.keyRun.Size				= new System.Drawing.Size(40, 20);
				this.keyRun.TabIndex			= 17;
				this.keyRun.FlatStyle			= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.keyRun);

				this.keyIncr					= new PushButton();
				this.keyIncr.Name				= "keyIncr";
				this.keyIncr.Location			= new System.Drawing.Point(231, 134);
				this.keyIncr.Size				= new System.Drawing.Size(40, 20);
				this.keyIncr.TabIndex			= 18;
				this.keyIncr.FlatStyle			= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.keyIncr);

				this.keyAdrSet					= new PushButton();
				this.keyAdrSet.Name				= "keyAdrSet";
				this.keyAdrSet.Location			= new System.Drawing.Point(231, 93);
				this.keyAdrSet.Size				= new System.Drawing.Size(40, 20);
				this.keyAdrSet.TabIndex			= 19;
				this.keyAdrSet.FlatStyle		= System.Windows.Forms.FlatStyle.Flat;
				this.Controls.Add(this.keyAdrSet);

			}

			// MenuItems.
			{
				{
					this.menuItemHelp					= new System.Windows.Forms.MenuItem();
					this.menuItemHelp.Text				= "ヘルプ(&H)";
					this.menuItemHelp.Click				+= new System.EventHandler(this.this_menuItemHelp);

					this.menuItemVersion				= new System.Windows.Forms.MenuItem();
					this.menuItemVersion.Text			= "バージョン情報(&A)...";
					this.menuItemVersion.Click			+= new System.EventHandler(this.this_menuItemVersion);

					this.menuItemWatchRegister			= new System.Windows.Forms.MenuItem();
					this.menuItemWatchRegister.Text		= "レジスタ(&R)";
					this.menuItemWatchRegister.Click	+= new System.EventHandler(this.this_menuItemWatchRegister);

					this.menuItemWatchMemory			= new System.Windows.Forms.MenuItem();
					this.menuItemWatchMemory.Text		= "メモリ(&M)";
					this.menuItemWatchMemory.Click		+= new System.EventHandler(this.this_menuItemWatchMemory);

					// The Watch item only opens a submenu holding the register and memory items,
					// whose check marks are set through the UpdateMenuCheck methods.
					this.menuItemWatch					= new System.Windows.Forms.MenuItem();
					this.menuItemWatch.Text				= "ウォッチ(&W)";
					this.menuItemWatch.MenuItems.AddRange(
															new System.Windows.Forms.MenuItem[]
															{
																this.menuItemWatchRegister,
																this.menuItemWatchMemory

															}
														);

					this.menuItemLoad					= new System.Windows.Forms.MenuItem();
					this.menuItemLoad.Text				= "ロード(&L)...";
					this.menuItemLoad.Click				+= new System.EventHandler(this.this_menuItemLoad);

					this.menuItemSave					= new System.Windows.Forms.MenuItem();
					this.menuItemSave.Text				= "セーブ(&S)...";
					this.menuItemSave.Click				+= new System.EventHandler(this.this_menuItemSave);

					this.menuItemVolume					= new System.Windows.Forms.MenuItem();
					this.menuItemVolume.Text			= "ボリューム設定(&V)...";
					this.menuItemVolume.Click			+= new System.EventHandler(this.this_menuItemVolume);

					this.menuItemReboot					= new System.Windows.Forms.MenuItem();
					this.menuItemReboot.Text			= "再起動(&R)";
					this.menuItemReboot.Click			+= new System.EventHandler(this.this_menuItemReboot);

					this.menuItemExit					= new System.Windows.Forms.MenuItem();
					this.menuItemExit.Text				= "終了(&X)";
					this.menuItemExit.Click				+= new System.EventHandler(this.this_menuItemExit);

					// A MenuItem whose text is "-" is drawn as a separator line.
					this.menuItemSeparator				= new System.Windows.Forms.MenuItem();
					this.menuItemSeparator.Text			= "-";
				}

				// Menu order: help and version, separator, watch, load, save, volume, separator,
				// reboot and exit.
				this.ContextMenu = new System.Windows.Forms.ContextMenu();
				this.ContextMenu.MenuItems.AddRange(
													new System.Windows.Forms.MenuItem[]
													{
														this.menuItemHelp,
														this.menuItemVersion,
														this.menuItemSeparator,
														this.menuItemWatch,
														this.menuItemLoad,
														this.menuItemSave,
														this.menuItemVolume,
														this.menuItemSeparator.CloneMenu(),
														this.menuItemReboot,
														this.menuItemExit
													}
												);
				// Each time the menu pops up, OnMenuStart refreshes which items are enabled and
				// releases all hex keys.
				this.ContextMenu.Popup += delegate { this.OnMenuStart(System.EventArgs.Empty); };
			}

			// Mouse event handlers.
			{
				// The drag handlers are attached to the form and to every LED, so a press on an
				// LED still drags the window. The push keys are left out so that clicking them
				// never moves the form.
				this.MouseDown			+= new System.Windows.Forms.MouseEventHandler(this.this_MouseDown);
				this.MouseMove			+= new System.Windows.Forms.MouseEventHandler(this.this_MouseMove);
				this.MouseUp			+= new System.Windows.Forms.MouseEventHandler(this.this_MouseUp);
				this.binLed0.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseDown);
				this.binLed0.MouseMove	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseMove);
				this.binLed0.MouseUp	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseUp);
				this.binLed1.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseDown);
				this.binLed1.MouseMove	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseMove);
				this.binLed1.MouseUp	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseUp);
				this.binLed2.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseDown);
				this.binLed2.MouseMove	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseMove);
				this.binLed2.MouseUp	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseUp);
				this.binLed3.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseDown);
				this.binLed3.MouseMove	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseMove);
				this.binLed3.MouseUp	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseUp);
				this.binLed4.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseDown);
				this.binLed4.MouseMove	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseMove);
				this.binLed4.MouseUp	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseUp);
				this.binLed5.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseDown);
				this.binLed5.MouseMove	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseMove);
				this.binLed5.MouseUp	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseUp);
				this.binLed6.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseDown);
				this.binLed6.MouseMove	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseMove);
				this.binLed6.MouseUp	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseUp);
				this.hexLed.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseDown);
				this.hexLed.MouseMove	+= new System.Windows.Forms.MouseEventHandler(this.this_MouseMove);
				this.hexLed.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.this_MouseUp);
				{
					// The hex keys get both press and release handlers because KeyMap must track
					// how long each key is held. The command keys act on press only.
					this.key0.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.key0.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.key1.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.key1.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.key2.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.key2.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.key3.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.key3.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.key4.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.key4.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.key5.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.key5.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.key6.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.key6.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.key7.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.key7.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.key8.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.key8.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.key9.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.key9.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.keyA.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.keyA.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.keyB.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.keyB.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.keyC.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.keyC.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.keyD.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.keyD.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.keyE.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.keyE.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.keyF.MouseDown		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseDown);
					this.keyF.MouseUp		+= new System.Windows.Forms.MouseEventHandler(this.buttonHex_MouseUp);
					this.keyReset.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.keyReset_MouseDown);
					this.keyRun.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.keyRun_MouseDown);
					this.keyIncr.MouseDown	+= new System.Windows.Forms.MouseEventHandler(this.keyIncr_MouseDown);
					this.keyAdrSet.MouseDown+= new System.Windows.Forms.MouseEventHandler(this.keyAdrSet_MouseDown);
				}
			}
		}

		/// <summary>
		/// F1 raises the help event directly. Any other mapped key shows the button as pressed and
		/// calls that button's mouse-down handler with a null MouseEventArgs, which the handlers
		/// treat as a left click. With key auto-repeat, holding a key raises its event again on
		/// each repeat.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if(e.KeyCode == System.Windows.Forms.Keys.F1)
			{
				if(this.MenuHelpEvent != null)
				{
					this.MenuHelpEvent();
				}
			}
			else
			{
				PushButton	key = this.KeyCode2Button(e.KeyCode);
				if(key != null)
				{
					key.ChangeDownImage(true);

					// Command keys are told apart by Name. Every other mapped button is a hex key
					// and goes to buttonHex_MouseDown, which needs its Tag.
					switch(key.Name)
					{
					case "keyReset":
						this.keyReset_MouseDown(key, null);
						break;

					case "keyRun":
						this.keyRun_MouseDown(key, null);
						break;

					case "keyIncr":
						this.keyIncr_MouseDown(key, null);
						break;

					case "keyAdrSet":
						this.keyAdrSet_MouseDown(key, null);
						break;

					default:
						this.buttonHex_MouseDown(key, null);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Restores the button image for any mapped key. Only hex keys clear their KeyMap bit,
		/// since the command keys keep no held state.
		/// </summary>
		protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
		{
			base.OnKeyUp(e);

			PushButton	key = this.KeyCode2Button(e.KeyCode);
			if(key != null)
			{
				key.ChangeDownImage(false);

				switch(key.Name)
				{
				case "keyReset":
				case "keyRun":
				case "keyIncr":
				case "keyAdrSet":
					break;

				default:
					this.buttonHex_MouseUp(key, null);
					break;
				}
			}
		}

		/// <summary>
		/// Both flags default to true, so with no subscriber load, save and volume stay enabled.
		/// Then KeyMap is zeroed and every hex key image is reset, so no key stays held if its
		/// release is not seen while the menu has the input. The command key images are not reset
		/// here.
		/// </summary>
		protected override void OnMenuStart(System.EventArgs e)
		{
			bool	load_save_enable	= true;
			bool	volume_enable		= true;
			if(this.GetMenuStateEvent != null)
			{
				this.GetMenuStateEvent(ref load_save_enable, ref volume_enable);
			}
			this.menuItemLoad.Enabled		= load_save_enable;
			this.menuItemSave.Enabled		= load_save_enable;
			this.menuItemVolume.Enabled		= volume_enable;

			this.keyMap						= 0;
			this.key0.ChangeDownImage(false);
			this.key1.ChangeDownImage(false);
			this.key2.ChangeDownImage(false);
			this.key3.ChangeDownImage(false);
			this.key4.ChangeDownImage(false);
			this.key5.ChangeDownImage(false);
			this.key6.ChangeDownImage(false);
			this.key7.ChangeDownImage(false);
			this.key8.ChangeDownImage(false);
			this.key9.ChangeDownImage(false);
			this.keyA.ChangeDownImage(false);
			this.keyB.ChangeDownImage(false);
			this.keyC.ChangeDownImage(false);
			this.keyD.ChangeDownImage(false);
			this.keyE.ChangeDownImage(false);
			this.keyF.ChangeDownImage(false);
		}

		/// <summary>
		/// base.OnClosing runs first so Closing subscribers can cancel. The fade-out from full to
		/// zero opacity runs only when the close goes ahead.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			if(!e.Cancel)
			{
				for(int i = 100; i >= 0; --i)
				{
					this.Opacity = i / 100.0;
				}
			}
		}

		/// <summary>
		/// After the form has closed, ExitThread ends the message loop on this thread.
		/// </summary>
		protected override void OnClosed(System.EventArgs e)
		{
			base.OnClosed(e);
			System.Windows.Forms.Application.ExitThread();
		}

		private void this_menuItemHelp(object sender, System.EventArgs e)
		{
			if(this.MenuHelpEvent != null)
			{
				this.MenuHelpEvent();
			}
		}

		private void this_menuItemVersion(object sender, System.EventArgs e)
		{
			if(this.MenuVersionEvent != null)
			{
				this.MenuVersionEvent();
			}
		}

		private void this_menuItemWatchRegister(object sender, System.EventArgs e)
		{
			if(this.MenuWatchRegisterEvent != null)
			{
				this.MenuWatchRegisterEvent();
			}
		}

		private void this_menuItemWatchMemory(object sender, System.EventArgs e)
		{
			if(this.MenuWatchMemoryEvent != null)
			{
				this.MenuWatchMemoryEvent();
			}
		}

		private void this_menuItemLoad(object sender, System.EventArgs e)
		{
			if(this.MenuLoadEvent != null)
			{
				this.MenuLoadEvent();
			}
		}

		private void this_menuItemSave(object sender, System.EventArgs e)
		{
			if(this.MenuSaveEvent != null)
			{
				this.MenuSaveEvent();
			}
		}

		private void this_menuItemVolume(object sender, System.EventArgs e)
		{
			if(this.MenuVolumeEvent != null)
			{
				this.MenuVolumeEvent();
			}
		}

		private void this_menuItemReboot(object sender, System.EventArgs e)
		{
			if(this.MenuRebootEvent != null)
			{
				this.MenuRebootEvent();
			}
		}

		/// <summary>
		/// Exit raises no event of its own. Close runs the same path as any other close: OnClosing
		/// can cancel it or fade out, and then OnClosed ends the thread.
		/// </summary>
		private void this_menuItemExit(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Stores the press point in the coordinates of whichever control got the press, the form
		/// or an LED, as the drag anchor.
		/// </summary>
		private void this_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
			{
				this.posX			= e.X;
				this.posY			= e.Y;
				this.mouseOnForm	= true;
			}
		}

		/// <summary>
		/// The anchor is not updated while dragging. Moving the window also moves the control under
		/// the cursor, so e.X and e.Y stay relative to the original grab point. For example, with
		/// the anchor at (10,10), a move to (15,12) shifts the window by (5,2). After that, the
		/// cursor is again at (10,10) in the control.
		/// </summary>
		private void this_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
			{
				if(this.posX != int.MinValue)
				{
					if(this.mouseOnForm == true)
					{
						int		moveX;
						int		moveY;

						moveX		= e.X - this.posX;
						moveY		= e.Y - this.posY;
						this.Left	+= moveX;
						this.Top	+= moveY;
						if(this.MoveFormEvent != null)
						{
							this.MoveFormEvent(moveX, moveY);
						}

					}
				}
			}
		}

		/// <summary>
		/// Applies the last shift and then clears the anchor and the drag flag. A release without
		/// an anchor, such as one that follows a press on a push key, moves nothing.
		/// </summary>
		private void this_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
			{
				if(this.posX != int.MinValue)
				{
					if(this.mouseOnForm == true)
					{
						int		moveX;
						int		moveY;

						this.mouseOnForm	= false;
						moveX				= e.X - this.posX;
						moveY				= e.Y - this.posY;
						this.Left			+= moveX;
						this.Top			+= moveY;
						this.posX			= int.MinValue;
						this.posY			= int.MinValue;
						if(this.MoveFormEvent != null)
						{
							this.MoveFormEvent(moveX, moveY);
						}
					}
				}
			}
		}

		/// <summary>
		/// A null e means the call came from the keyboard through OnKeyDown and always counts. A
		/// real mouse event counts only when the left button is in it.
		/// </summary>
		private void keyReset_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e == null) || ((e != null) && ((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)))
			{
				if(this.ResetKeyEvent != null)
				{
					this.ResetKeyEvent();
				}
			}
		}

		private void keyRun_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e == null) || ((e != null) && ((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)))
			{
				if(this.RunKeyEvent != null)
				{
					this.RunKeyEvent();
				}
			}
		}

		private void keyIncr_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e == null) || ((e != null) && ((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)))
			{
				if(this.IncrKeyEvent != null)
				{
					this.IncrKeyEvent();
				}
			}
		}

		private void keyAdrSet_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e == null) || ((e != null) && ((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)))
			{
				if(this.AdrSetKeyEvent != null)
				{
					this.AdrSetKeyEvent();
				}
			}
		}

		/// <summary>
		/// Sets the bit whose position equals the Tag value by shifting a one-bit mask until the
		/// loop index matches. For example, Tag "12" stops at i=12 with keyBit 0x1000. A value of
		/// 16 or more sets no bit but is still sent through HexKeyEvent.
		/// </summary>
		private void buttonHex_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e == null) || ((e != null) && ((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)))
			{
				byte				key;
				ushort				keyBit		= 0x0001;

				// The sender must be a Control whose Tag converts to a byte; every hex key has
				// one, but the command keys do not.
				key								= System.Convert.ToByte(((System.Windows.Forms.Control)sender).Tag);
				for(int i = 0; i < 16; i++)
				{
					if(key == i)
					{
						this.keyMap				|= keyBit;
						break;
					}
					keyBit						<<= 1;
				}

				if(this.HexKeyEvent != null)
				{
					this.HexKeyEvent(key);
				}
			}
		}

		/// <summary>
		/// Clears the key's bit with the inverse mask; for Tag "12" that mask is 0xEFFF. No event
		/// is raised on release.
		/// </summary>
		private void buttonHex_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if((e == null) || ((e != null) && ((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)))
			{
				byte			key;
				ushort			keyBit	= 0x0001;

				key = System.Convert.ToByte(((System.Windows.Forms.Control)sender).Tag);
				for(int i = 0; i < 16; i++)
				{
					if(key == i)
					{
						this.keyMap	&= (ushort)(~keyBit);
						break;
					}
					keyBit	<<= 1;
				}
			}
		}

		/// <summary>
		/// Gives two keyboard layouts for each panel key. The letter block Z X C V / A S D F / Q W
		/// E R / 1 2 3 4 matches the panel grid row by row from 0–3 at the bottom. The numpad uses
		/// its digits for 0–9 and /, *, -, +, Enter and . for A–F. Reset, run, increment and
		/// address set use B, G, T, 5 or the arrow keys. Unmapped keys return null.
		/// </summary>
		private PushButton KeyCode2Button(System.Windows.Forms.Keys keyCode)
		{
			PushButton		key;

			switch(keyCode)
			{
			case System.Windows.Forms.Keys.Z:
			case System.Windows.Forms.Keys.NumPad0:
				key = this.key0;
				break;

			case System.Windows.Forms.Keys.X:
			case System.Windows.Forms.Keys.NumPad1:
				key = this.key1;
				break;

			case System.Windows.Forms.Keys.C:
			case System.Windows.Forms.Keys.NumPad2:
				key = this.key2;
				break;

			case System.Windows.Forms.Keys.V:
			case System.Windows.Forms.Keys.NumPad3:
				key = this.key3;
				break;

			case System.Windows.Forms.Keys.A:
			case System.Windows.Forms.Keys.NumPad4:
				key = this.key4;
				break;

			case System.Windows.Forms.Keys.S:
			case System.Windows.Forms.Keys.NumPad5:
				key = this.key5;
				break;

			case System.Windows.Forms.Keys.D:
			case System.Windows.Forms.Keys.NumPad6:
				key = this.key6;
				break;

			case System.Windows.Forms.Keys.F:
			case System.Windows.Forms.Keys.NumPad7:
				key = this.key7;
				break;

			case System.Windows.Forms.Keys.Q:
			case System.Windows.Forms.Keys.NumPad8:
				key = this.key8;
				break;

			case System.Windows.Forms.Keys.W:
			case System.Windows.Forms.Keys.NumPad9:
				key = this.key9;
				break;

			case System.Windows.Forms.Keys.E:
			case System.Windows.Forms.Keys.Divide:
				key = this.keyA;
				break;

			case System.Windows.Forms.Keys.R:
			case System.Windows.Forms.Keys.Multiply:
				key = this.keyB;
				break;

			case System.Windows.Forms.Keys.D1:
			case System.Windows.Forms.Keys.Subtract:
				key = this.keyC;
				break;

			case System.Windows.Forms.Keys.D2:
			case System.Windows.Forms.Keys.Add:
				key = this.keyD;
				break;

			case System.Windows.Forms.Keys.D3:
			// Keys.Enter is the same code for the main and numpad Enter keys, so both press keyE.
			case System.Windows.Forms.Keys.Enter:
				key = this.keyE;
				break;

			case System.Windows.Forms.Keys.D4:
			case System.Windows.Forms.Keys.Decimal:
				key = this.keyF;
				break;

			case System.Windows.Forms.Keys.B:
			case System.Windows.Forms.Keys.Down:
				key = this.keyReset;
				break;

			case System.Windows.Forms.Keys.G:
			case System.Windows.Forms.Keys.Left:
				key = this.keyRun;
				break;

			case System.Windows.Forms.Keys.T:
			case System.Windows.Forms.Keys.Right:
				key = this.keyIncr;
				break;

			case System.Windows.Forms.Keys.D5:
			case System.Windows.Forms.Keys.Up:
				key = this.keyAdrSet;
				break;

			default:
				return null;
			}

			return key;
		}

		/// <summary>
		/// Each LED lights only when its bit is set and show is true, so show=false turns them all
		/// off. Bit 7 is ignored. For example, data 0x09 with show true lights binLed0 and binLed3.
		/// Update repaints at once so the change shows even if the caller holds the UI thread.
		/// </summary>
		public void UpdateBinLed(byte data, bool show)
		{
			this.binLed0.On = ((data & 0x01) != 0x01) ? false : show;
			this.binLed1.On = ((data & 0x02) != 0x02) ? false : show;
			this.binLed2.On = ((data & 0x04) != 0x04) ? false : show;
			this.binLed3.On = ((data & 0x08) != 0x08) ? false : show;
			this.binLed4.On = ((data & 0x10) != 0x10) ? false : show;
			this.binLed5.On = ((data & 0x20) != 0x20) ? false : show;
			this.binLed6.On = ((data & 0x40) != 0x40) ? false : show;
			// Latches bit 3 as it is now shown, which UpdateSoundLed later combines with its own
			// flag.
			this.soundLed	= this.binLed3.On;
			this.Update();
		}

		/// <summary>
		/// binLed3 shows the soundLed latch OR'd with on. If bit 3 was lit by UpdateBinLed it stays
		/// lit whatever on is. Otherwise it follows on, lighting for true and going dark for false.
		/// </summary>
		public void UpdateSoundLed(bool on)
		{
			this.binLed3.On = (this.soundLed == true) ? true : on;
			this.Update();
		}

		public void UpdateHexLed(byte data, bool show)
		{
			// Data is stored only when shown, so switching the LED off keeps the previous value
			// until the next shown update.
			if(show == true) this.hexLed.Data = data;
			this.hexLed.On = show;
			this.Update();
		}

		/// <summary>
		/// Sets only the check mark on the register watch item; its click handler never changes it.
		/// </summary>
		public void UpdateMenuCheckWatchRegister(bool on)
		{
			this.menuItemWatchRegister.Checked = on;
		}

		public void UpdateMenuCheckWatchMemory(bool on)
		{
			this.menuItemWatchMemory.Checked = on;
		}

		/// <summary>
		/// A read-only view of the held hex keys: bit n is set while key n is down by mouse or
		/// keyboard.
		/// </summary>
		public ushort KeyMap
		{
			get
			{
				return this.keyMap;
			}
		}
	}
}
