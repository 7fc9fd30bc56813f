/*
 * Builds a scrollable options page at run time from a list of COptionDataItem definitions and
 * their matching COptionDataItem_Live values. Each shown top-level item becomes a group box
 * holding a checkbox and nested controls for its subitems. The caller sets the data with
 * SetDataPointers and then calls RedrawPanel, which clears the page, filters the items, lays them
 * out and finally links child controls to their parents and replays the click handlers so enabled
 * states match the values. Edits are written straight back into the live objects and raise
 * dataChanged. In BULK mode, items can also get a toggle button that records whether the option is
 * applied. Layout shares a cursor in _coords plus the _vPos and _fieldCount counters, all reset
 * per redraw.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using RenroVio;

#endregion

namespace EVVELOR
{
	/// <summary>
	/// Generated controls live in pnlMain, which fills the control; tsUserPages sits above it and
	/// is shown only in ToolstripType.User mode, where the checked button or browser menu item
	/// decides which items (by their tsb value) are drawn.
	/// </summary>
	public class ucPanelOD : UserControl
	{
		#region Data Members

		/// <summary>
		/// Set by CreateControlTree while it replays click handlers on freshly built controls, so
		/// that syncing the initial enabled state does not count as a user edit; every value
		/// handler checks it before setting dataChanged.
		/// </summary>
		private bool m_fDontSetDataChanged = false;
		// Event handlers
		public event UIPanelOD_Event_SetStatusBarError Event_SetStatusBarError;
		/// <summary>
		/// SetError raises Event_SetStatusBarError with its message; CheckStatusBarStatus raises
		/// this one once no control has an error left.
		/// </summary>
		public event UIPanelOD_Event_ClearStatusBarError Event_ClearStatusBarError;

		// Constants
		private static bool IGNORE_COLORS = false;
		private static int FORM_WIDTH = 450; // Form Width
		/// <summary>
		/// Per-instance width used for every group box; the constructor widens it by
		/// UIConstants.cBULK_EXTRA_FORM_WIDTH in BULK mode to make room for the bulk toggle
		/// buttons.
		/// </summary>
		private int _formWidth = FORM_WIDTH;
		private static readonly Size PBOX_SIZE = new Size(40, 40);// Picture Box Size
		/// <summary>
		/// Used by GenerateOPSlider; only the 90 px height is taken from it, because the slider
		/// labels are positioned from the trackbar's own Width once it exists.
		/// </summary>
		private static readonly Size TBAR_SIZE = new Size(0, 90); // Trackbar Size
		/// <summary>
		/// Indent added to _coords.lpos for each nested level of non-WIDEGROUP subitems and removed
		/// again on the way back up; radio buttons in BULK mode get it twice.
		/// </summary>
		private static int RADIOBUTTON_PADDING = 30;
		/// <summary>
		/// Serves as a horizontal margin in most layouts, and also as a vertical gap inside the
		/// slider panel.
		/// </summary>
		private const int LEFT_PAD = 16;
		/// <summary>
		/// Top of each group box's first checkbox, clearing the group box caption; also the gap
		/// between a slider's title and description labels.
		/// </summary>
		private const int cTOP_PAD = 24;
		private const int NUMERIC_UPDOWN_WIDTH = 80;
		private const int MULTILINE_HEIGHT = 65;
		/// <summary>
		/// Longest single name accepted by the MULTILINE_USERNAMES validation in
		/// control_Validating.
		/// </summary>
		private const int cCHARACTER_USERNAME_MAX_LENGTH = 104;

		public class UIPanelOD_EventArgs
		{
			public bool settingsOpen = false;
		}

		/// <summary>
		/// Constructor input: optionsMode switches between USER and BULK behaviour, licenseInfo
		/// gates feature grades in DoAddDataItemToPanel, cx is handed on to the settings dialog,
		/// and parent must pass CustomValidateChildren before the page can be switched.
		/// </summary>
		public class StartArgs
		{
			public OptionsMode optionsMode = OptionsMode.USER;
			public LicenseInfo licenseInfo;
			public CClientExport cx;
			public ToolStripStatusLabel toolStripStatusLabel;
			public frmOptions parent;
		}

		/// <summary>
		/// Mode passed to RedrawPanel; NONE and Bulk hide the toolstrip, User shows it and filters
		/// items by the selected page.
		/// </summary>
		[Serializable]
		public enum ToolstripType
		{
			NONE = 0,
			User = 1,
			Bulk = 2,
		}

		// Member vars
		private IContainer components;
		private ToolStrip tsUserPages;
		private ToolStripButton tsbWindows;
		private ToolStripButton tsbCustom;
		private ToolStripButton tsbPlugins;
		private ToolStripButton tsbAdvanced;
		private ImageList imlGeneral;
		private ToolTip tipMain;
		private ErrorProvider epMain;
		public Panel pnlMain;
		private ToolStripDropDownButton tsbBrowsers;

		private ToolStripMenuItem tsmiBrowsersIE;
		private ToolStripMenuItem tsmiBrowsersFirefox;
		private ToolStripMenuItem tsmiBrowsersChrome;
		private ToolStripMenuItem tsmiBrowsersOpera;
		private ToolStripMenuItem tsmiBrowsersSafari;

		/// <summary>
		/// Holds the settings dialog only while it is open in btnSettings_Click; it is disposed and
		/// cleared right after.
		/// </summary>
		private frmSettings _settingsForm = null;

		/// <summary>
		/// Set by every value handler and by an accepted settings dialog; CloseWithConfirmations
		/// reads it to decide whether to prompt. Nothing in this class clears it.
		/// </summary>
		public bool dataChanged;
		/// <summary>
		/// When true, CloseWithConfirmations returns without prompting even if data changed.
		/// </summary>
		public bool skipExitChecks;
		public string machineName;

		private StartArgs _startArgs;

		private string _accountName = null;

		/// <summary>
		/// Error provider used by SetError and ClearError, set up to blink in the constructor.
		/// </summary>
		private ErrorProvider _epMain;
		/// <summary>
		/// Controls that currently show an error; when it empties, the status bar error is cleared.
		/// </summary>
		private List<Control> _controlsWithError;

		private TreeNodeType _treeNodeType;
		/// <summary>
		/// Item definitions to draw, held by reference from SetDataPointers; RedrawPanel iterates
		/// it.
		/// </summary>
		private List<COptionDataItem> _odi;
		/// <summary>
		/// Live values matched to definitions by token through COptions_Lib.find; edits write into
		/// these objects.
		/// </summary>
		private List<COptionDataItem_Live> _odil;

		/// <summary>
		/// Every generated control keyed by its Name, which for most controls is the item's token.
		/// SortedList.Add throws on a duplicate key, so tokens must be unique across the whole
		/// page; CreateControlTree resolves superItemToken against these keys.
		/// </summary>
		private SortedList<string, Control> _controls;

		/// <summary>
		/// Top-level checkboxes whose item has no superItemToken; these are the roots whose click
		/// handlers CreateControlTree replays outside bulk mode.
		/// </summary>
		private SortedList<string, Control> _controlsWithoutSuperItemToken;
		/// <summary>
		/// Bulk toggle checkboxes keyed by "CHECKBOXBULK_" plus optional "SETTINGS_" plus the
		/// token; replayed by CreateControlTree in bulk mode.
		/// </summary>
		private SortedList<string, Control> _controlsBulk;


		/// <summary>
		/// Counter that makes divider and about label names unique; reset by RedrawPanel.
		/// </summary>
		private int _fieldCount;
		private List<CDrive> _drives;

		/// <summary>
		/// Set to _formWidth minus 32 for each group box.
		/// </summary>
		private static int _progressBarWidth;
		/// <summary>
		/// Bottom of the last control placed directly in pnlMain by AddToPanel; reset to 0 by
		/// RedrawPanel.
		/// </summary>
		private static int _vPos;
		/// <summary>
		/// Layout cursor for the current container: target control, left position lpos, next
		/// vertical position vPos and availableWidth. A new one is created per group box and it is
		/// swapped while a WIDEGROUP's radio buttons are laid out.
		/// </summary>
		private CCoords _coords;
		/// <summary>
		/// Raised when descending into a non-WIDEGROUP subitem and lowered on return, so it tracks
		/// that nesting depth.
		/// </summary>
		private static int _controlCount;

		/// <summary>
		/// Name of the checked toolstrip button or the clicked browser menu item; each item's tsb
		/// is compared with it. Null lets SetTSCheckedToFirst select the first button on the next
		/// User redraw.
		/// </summary>
		private string _seletedToolstripName = null;
		#endregion
		#region Public Interface

		/// <summary>
		/// Disposes the designer components container along with the control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: wires the toolstrip's ItemClicked to OptionalModeChanged and each
		/// browser menu item to its BrowserInvoker handler.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucPanelOD));
			this.pnlMain = new System.Windows.Forms.Panel();
			this.tsUserPages = new System.Windows.Forms.ToolStrip();
			this.tsbWindows = new System.Windows.Forms.ToolStripButton();
			this.tsbBrowsers = new System.Windows.Forms.ToolStripDropDownButton();
			this.tsmiBrowsersIE = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiBrowsersFirefox = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiBrowsersChrome = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiBrowsersOpera = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiBrowsersSafari = new System.Windows.Forms.ToolStripMenuItem();
			this.tsbCustom = new System.Windows.Forms.ToolStripButton();
			this.tsbPlugins = new System.Windows.Forms.ToolStripButton();
			this.tsbAdvanced = new System.Windows.Forms.ToolStripButton();
			this.imlGeneral = new System.Windows.Forms.ImageList(this.components);
			this.tipMain = new System.Windows.Forms.ToolTip(this.components);
			this.epMain = new System.Windows.Forms.ErrorProvider(this.components);
			this.tsUserPages.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.epMain)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlMain
			// 
			this.pnlMain.AutoScroll = true;
			this.pnlMain.BackColor = System.Drawing.SystemColors.Control;
			this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlMain.Location = new System.Drawing.Point(0, 0);
			this.pnlMain.Margin = new System.Windows.Forms.Padding(0);
			this.pnlMain.Name = "pnlMain";
			this.pnlMain.Size = new System.Drawing.Size(497, 396);
			this.pnlMain.TabIndex = 0;
			this.pnlMain.TabStop = true;
			this.pnlMain.Resize += new System.EventHandler(this.pnlMain_Resize);
			// 
			// tsUserPages
			// 
			this.tsUserPages.Dock = System.Windows.Forms.DockStyle.None;
			this.tsUserPages.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.tsUserPages.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.tsUserPages.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.tsbWindows,
				this.tsbBrowsers,
				this.tsbCustom,
				this.tsbPlugins,
				this.tsbAdvanced});
			this.tsUserPages.Location = new System.Drawing.Point(17, 15);
			this.tsUserPages.Name = "tsUserPages";
			this.tsUserPages.Padding = new System.Windows.Forms.Padding(4);
			this.tsUserPages.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.tsUserPages.Size = new System.Drawing.Size(385, 64);
			this.tsUserPages.TabIndex = 3;
			this.tsUserPages.Text = "toolStrip2";
			this.tsUserPages.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.OptionalModeChanged);
			// 
			// tsbWindows
			// 
			this.tsbWindows.Checked = true;
			this.tsbWindows.CheckState = System.Windows.Forms.CheckState.Checked;
			this.tsbWindows.Image = ((System.Drawing.Image)(resources.GetObject("tsbWindows.Image")));
			this.tsbWindows.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbWindows.Name = "tsbWindows";
			this.tsbWindows.Padding = new System.Windows.Forms.Padding(5);
			this.tsbWindows.Size = new System.Drawing.Size(70, 53);
			this.tsbWindows.Text = "Windows";
			this.tsbWindows.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.tsbWindows.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			// 
			// tsbBrowsers
			// 
			this.tsbBrowsers.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.tsmiBrowsersIE,
				this.tsmiBrowsersFirefox,
				this.tsmiBrowsersChrome,
				this.tsmiBrowsersOpera,
				this.tsmiBrowsersSafari});
			this.tsbBrowsers.Image = ((System.Drawing.Image)(resources.GetObject("tsbBrowsers.Image")));
			this.tsbBrowsers.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbBrowsers.Name = "tsbBrowsers";
			this.tsbBrowsers.Padding = new System.Windows.Forms.Padding(5);
			this.tsbBrowsers.Size = new System.Drawing.Size(77, 53);
			this.tsbBrowsers.Text = "Browsers";
			this.tsbBrowsers.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.tsbBrowsers.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.tsbBrowsers.Click += new System.EventHandler(this.tsbBrowsers_Click);
			// 
			// tsmiBrowsersIE
			// 
			this.tsmiBrowsersIE.Image = ((System.Drawing.Image)(resources.GetObject("tsmiBrowsersIE.Image")));
			this.tsmiBrowsersIE.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsmiBrowsersIE.Name = "tsmiBrowsersIE";
			this.tsmiBrowsersIE.Size = new System.Drawing.Size(160, 22);
			this.tsmiBrowsersIE.Text = "Internet Explorer";
			this.tsmiBrowsersIE.Click += new System.EventHandler(this.BrowserInvokerIE);
			// 
			// tsmiBrowsersFirefox
			// 
			this.tsmiBrowsersFirefox.Image = ((System.Drawing.Image)(resources.GetObject("tsmiBrowsersFirefox.Image")));
			this.tsmiBrowsersFirefox.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsmiBrowsersFirefox.Name = "tsmiBrowsersFirefox";
			this.tsmiBrowsersFirefox.Size = new System.Drawing.Size(160, 22);
			this.tsmiBrowsersFirefox.Text = "Firefox";
			this.tsmiBrowsersFirefox.Click += new System.EventHandler(this.BrowserInvokerFirefox);
			// 
			// tsmiBrowsersChrome
			// 
			this.tsmiBrowsersChrome.Image = ((System.Drawing.Image)(resources.GetObject("tsmiBrowsersChrome.Image")));
			this.tsmiBrowsersChrome.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsmiBrowsersChrome.Name = "tsmiBrowsersChrome";
			this.tsmiBrowsersChrome.Size = new System.Drawing.Size(160, 22);
			this.tsmiBrowsersChrome.Text = "Chrome";
			this.tsmiBrowsersChrome.Click += new System.EventHandler(this.BrowserInvokerChrome);
			// 
			// tsmiBrowsersOpera
			// 
			this.tsmiBrowsersOpera.Image = ((System.Drawing.Image)(resources.GetObject("tsmiBrowsersOpera.Image")));
			this.tsmiBrowsersOpera.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsmiBrowsersOpera.Name = "tsmiBrowsersOpera";
			this.tsmiBrowsersOpera.Size = new System.Drawing.Size(160, 22);
			this.tsmiBrowsersOpera.Text = "Opera";
			this.tsmiBrowsersOpera.Click += new System.EventHandler(this.BrowserInvokerOpera);
			// 
			// tsmiBrowsersSafari
			// 
			this.tsmiBrowsersSafari.Image = ((System.Drawing.Image)(resources.GetObject("tsmiBrowsersSafari.Image")));
			this.tsmiBrowsersSafari.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.tsmiBrowsersSafari.Name = "tsmiBrowsersSafari";
			this.tsmiBrowsersSafari.Size = new System.Drawing.Size(160, 22);
			this.tsmiBrowsersSafari.Text = "Safari";
			this.tsmiBrowsersSafari.Click += new System.EventHandler(this.BrowserInvokerSafari);
			// 
			// tsbCustom
			// 
			this.tsbCustom.Image = ((System.Drawing.Image)(resources.GetObject("tsbCustom.Image")));
			this.tsbCustom.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbCustom.Name = "tsbCustom";
			this.tsbCustom.Padding = new System.Windows.Forms.Padding(5);
			this.tsbCustom.Size = new System.Drawing.Size(63, 53);
			this.tsbCustom.Text = "Custom";
			this.tsbCustom.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.tsbCustom.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			// 
			// tsbPlugins
			// 
			this.tsbPlugins.Image = ((System.Drawing.Image)(resources.GetObject("tsbPlugins.Image")));
			this.tsbPlugins.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbPlugins.Name = "tsbPlugins";
			this.tsbPlugins.Padding = new System.Windows.Forms.Padding(5);
			this.tsbPlugins.Size = new System.Drawing.Size(60, 53);
			this.tsbPlugins.Text = "Plugins";
			this.tsbPlugins.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.tsbPlugins.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			// 
			// tsbAdvanced
			// 
			this.tsbAdvanced.Image = ((System.Drawing.Image)(resources.GetObject("tsbAdvanced.Image")));
			this.tsbAdvanced.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.tsbAdvanced.Name = "tsbAdvanced";
			this.tsbAdvanced.Padding = new System.Windows.Forms.Padding(5);
			this.tsbAdvanced.Size = new System.Drawing.Size(74, 53);
			this.tsbAdvanced.Text = "Advanced";
			this.tsbAdvanced.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.tsbAdvanced.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			// 
			// imlGeneral
			// 
			this.imlGeneral.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlGeneral.ImageStream")));
			this.imlGeneral.TransparentColor = System.Drawing.Color.Transparent;
			this.imlGeneral.Images.SetKeyName(0, "shield_yellow.png");
			this.imlGeneral.Images.SetKeyName(1, "gears_forbidden_wd.png");
			this.imlGeneral.Images.SetKeyName(2, "gears_ok_wd.png");
			// 
			// tipMain
			// 
			this.tipMain.AutomaticDelay = 1000;
			this.tipMain.ShowAlways = true;
			// 
			// epMain
			// 
			this.epMain.ContainerControl = this;
			// 
			// ucPanelOD
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.tsUserPages);
			this.Controls.Add(this.pnlMain);
			this.Name = "ucPanelOD";
			this.Size = new System.Drawing.Size(497, 396);
			this.tsUserPages.ResumeLayout(false);
			this.tsUserPages.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.epMain)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		// Constructors
		public ucPanelOD()
		{
		}


		public ucPanelOD(StartArgs startArgs)
		{
			try
			{
				this.InitializeComponent();

				#region Hide the advanced toolstrip button
				// In USER mode the Advanced button is hidden when GetPlatform returns 1; the same
				// test also drops x64-graded items in DoAddDataItemToPanel.
				if (startArgs.optionsMode == OptionsMode.USER)
				{
					if (ArchitectureHelper.GetPlatform() == 1)
					{
						tsbAdvanced.Visible = false;
					}
				}

				#endregion

				// These collections must exist before RedrawPanel or ClearPanel runs, because both
				// use them without checking for null.
				_controlsWithError = new List<Control>();
				_epMain = new ErrorProvider();
				_epMain.BlinkRate = 700;
				_epMain.BlinkStyle = ErrorBlinkStyle.AlwaysBlink;
				// Clicking empty panel space runs pnlMain_Click, which validates the child
				// controls.
				pnlMain.Click += new EventHandler(pnlMain_Click);
				_startArgs = startArgs;
				_controls = new SortedList<string, Control>();
				_controlsWithoutSuperItemToken = new SortedList<string, Control>();
				_controlsBulk = new SortedList<string, Control>();
				if (_startArgs.optionsMode == OptionsMode.BULK)
				{
					// The extra bulk width applies to this instance only.
					_formWidth += UIConstants.cBULK_EXTRA_FORM_WIDTH;
				}
			}
			catch (Exception ex)
			{
				// Logs and rethrows, so a failure during setup makes construction fail instead of
				// leaving a half-built control.
				FileLogger.LogException(ex);
				throw ex;
			}
			
		}

		/// <summary>
		/// Must be called before RedrawPanel, which iterates _odi and searches _odil. Clearing the
		/// selection makes the next User redraw select the first toolstrip button.
		/// </summary>
		public void SetDataPointers(TreeNodeType treeNodeType, List<COptionDataItem> a_odi, List<COptionDataItem_Live> a_odl, List<CDrive> drives)
		{
			_seletedToolstripName = null;
			this._treeNodeType = treeNodeType;
			this._odi = a_odi;
			this._odil = a_odl;
			this._drives = drives;
		}

		public void SetAccountName(string accountName)
		{
			this._accountName = accountName;
		}

		/// <summary>
		/// Rebuilds the whole page; returns WD_OK, or WD_FAILUNK after logging any exception, so
		/// callers must check the result rather than catch.
		/// </summary>
		public WelbeTix RedrawPanel(ToolstripType toolstripType)
		{
			WelbeTix rv = WelbeTix.WD_OK;
			try
			{
				// Both counters restart so label names and panel positions begin again from the
				// top.
				_fieldCount = 0;
				_vPos = 0;
				
				// Layout is suspended while dozens of controls are added and resumed once at the
				// end.
				pnlMain.SuspendLayout();
				this.ClearPanel();
				tipMain.RemoveAll();
				bool addToPanel;
				// ClearPanel has just hidden the toolstrip, so only the User case shows it again.
				switch (toolstripType)
				{
					case ToolstripType.NONE:
						tsUserPages.Visible = false;
						break;
					case ToolstripType.User:
						tsUserPages.Visible = true;
						tsUserPages.Dock = DockStyle.Top;
						// Only picks a button when none is selected, so the page chosen by
						// OptionalModeChanged or BrowserInvoker survives the redraw.
						SetTSCheckedToFirst(tsUserPages);
						break;
					case ToolstripType.Bulk:
						tsUserPages.Visible = false;
						break;
					default:
						throw new NotImplementedException("Wrong TSType");
				}

				// WinForms docks controls in reverse z-order, so bringing the Fill-docked panel to
				// the front makes it fill only the space left below the top-docked toolstrip.
				pnlMain.BringToFront();
				foreach (COptionDataItem i in _odi)
				{
					addToPanel = true;
					// In any toolstrip mode except NONE, an item is drawn only when its tsb equals
					// the selected name; a null tsb throws, which aborts the whole redraw with
					// WD_FAILUNK.
					if (toolstripType != ToolstripType.NONE)
					{
						if (i.tsb == null)
						{
							throw new WDException("Null tsb field for token: " + i.token);
						}
						if (i.tsb != _seletedToolstripName)
						{
							addToPanel = false;
						}
					}

					// Bulk pages leave out items whose bulkType is NONE.
					if (_startArgs.optionsMode == OptionsMode.BULK)
					{
						if (i.bulkType == COptionDataItem.BulkType.NONE)
						{
							addToPanel = false;
						}
					}

					//do not add for 'x64'
					if (!DoAddDataItemToPanel(i))
					{
						// Items failing the license or platform check are also left out.
						addToPanel = false;
					}


					if (addToPanel)
					{
						
						COptionDataItem_Live live = new COptionDataItem_Live();
						// Every drawn item must have a live value with the same token; a missing
						// one throws and ends the redraw.
						if (COptions_Lib.find(_odil, out live, i.token) != WelbeTix.WD_OK)
						{
							throw new WDException("Failed to lookup token to display in odl.options: " + i.token);
						}
						AddDataItemToPanel(i, live);
					}
				}
				
				{
					//Add a terminator so the bottom of the settings is terminated so the ENTIRE page module can be seen when scrolling
					Panel p = new Panel();
					// Leaves a 20 px strip under the last group box (plus AddToPanel's 8 px gap)
					// so that scrolling to the end shows the whole last box.
					p.Size = new Size(1, 20); //20 pixels clear at the bottom
					AddToPanel(p);
				}

				// Runs only after every group box exists, because a superItemToken may name a
				// control in any group.
				CreateControlTree();
				pnlMain.ResumeLayout();
				pnlMain.PerformLayout();
			}
			catch (Exception ex)
			{
				rv = WelbeTix.WD_FAILUNK;
				FileLogger.LogException(ex);
			}
			return rv;
		}

		/// <summary>
		/// Returns false to hide an item. Only USER mode filters: each feature grade listed on the
		/// item, compared by its enum name as text, needs its license flag. For example, an item
		/// graded SECURE is hidden when lf0.s77 is false. An x64 grade is hidden when GetPlatform
		/// returns 1, and any exception also hides the item.
		/// </summary>
		private bool DoAddDataItemToPanel(COptionDataItem odi)
		{
			bool rv = true;
			try 
			{
				if (_startArgs.optionsMode == OptionsMode.USER)
				{
					if (odi.featureGrades.Contains(FeatureGrade.SECURE.ToString()) && !this._startArgs.licenseInfo.lf0.s77)
					{
						rv = false;
					}

					if (odi.featureGrades.Contains(FeatureGrade.NETWORKABLE.ToString()) && !this._startArgs.licenseInfo.lf0.nw91)
					{
						rv = false;
					}

					if (odi.featureGrades.Contains(FeatureGrade.MULTIUSER.ToString()) && !this._startArgs.licenseInfo.lf0.mu2)
					{
						rv = false;
					}

					if (odi.featureGrades.Contains(FeatureGrade.x64.ToString()) && ArchitectureHelper.GetPlatform() == 1)
					{
						rv = false;
					}
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
				rv = false;
			}
			return rv;	
		}

		/// <summary>
		/// Stacks each control in pnlMain 8 px below the previous one, at left 8. Example: _vPos 0
		/// puts the first box at Top 8; if it is 100 high, _vPos becomes 108 and the next box goes
		/// at Top 116.
		/// </summary>
		private void AddToPanel(Control c)
		{
			try
			{
				int hpad = 8;
				_vPos += hpad;
				c.Top = _vPos;
				c.Left = hpad;
				pnlMain.Controls.Add(c);
				_vPos = c.Bottom;
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Empties the panel and the three lookup lists so the next redraw can register the same
		/// names again without duplicate-key exceptions.
		/// </summary>
		public WelbeTix ClearPanel()
		{
			WelbeTix rv = WelbeTix.WD_OK;
			try
			{
				pnlMain.Controls.Clear();
				_controls.Clear();
				_controlsWithoutSuperItemToken.Clear();
				_controlsBulk.Clear();
				tsUserPages.Visible = false;
				// Scrolls back to the top so the new page starts at its first group box.
				pnlMain.VerticalScroll.Value = 0;
				Application.DoEvents();
			}
			catch (Exception ex)
			{
				rv = WelbeTix.WD_FAILUNK;
				FileLogger.LogException(ex);
			}
			return rv;
		}

		/// <summary>
		/// Registers the control in _controls first; a duplicate Name throws there and is only
		/// logged, so that control is never added to the container. On success the control is
		/// placed at lpos and the next spacing step, and the cursor moves to its bottom.
		/// </summary>
		private void AddNestedControlToContainer(Control c)
		{
			try
			{
				_controls.Add(c.Name, c);
				_coords.target.Controls.Add(c);
				c.Left = _coords.lpos;
				c.Top = AdvanceVPos();
				_coords.vPos = c.Bottom;
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Moves the cursor down 8 px, or 10 px in BULK mode, and returns the new position.
		/// Example: vPos 40 gives 48 in USER mode and 50 in BULK mode.
		/// </summary>
		private int AdvanceVPos()
		{
			_coords.vPos += 8;
			if (_startArgs.optionsMode == OptionsMode.BULK)
			{
				_coords.vPos += 2;
			}
			return _coords.vPos;
		}

		

		/// <summary>
		/// Builds one group box per top-level item with a fresh cursor; the two AdvanceVPos calls
		/// start vPos at 16, or 20 in BULK mode.
		/// </summary>
		private void AddDataItemToPanel(COptionDataItem odi, COptionDataItem_Live odil)
		{
			try
			{
				_coords = new CCoords();
				AdvanceVPos();
				AdvanceVPos();
				
				_progressBarWidth = _formWidth - 32;
				GroupBox gb = new GroupBox();
				gb.AutoSize = false;
				gb.Width = _formWidth;
				gb.Margin = new Padding(8);
				gb.Padding = new Padding(0);
				gb.Text = odi.name;
				gb.Name = "GROUPBOX_" + odi.token;
				// The bold font is meant for the caption only; the reflection loop below sets each
				// direct child back to Regular, because a child with no font of its own would
				// inherit the group box's font.
				gb.Font = new Font(gb.Font, FontStyle.Bold);
				gb.Click += new EventHandler(pnlMain_Click);
				_coords.target = gb;
				this.CreateFromOption(odi, odil);
				int height = 0;
				foreach (Control c in gb.Controls)
				{
					if (c.Bottom > height)
					{
						height = c.Bottom;
					}
				}
				// The box is sized to its lowest child plus 16 px; for example, a deepest child
				// bottom of 140 gives a height of 156.
				gb.Height = height + 16;
				
				foreach (Control c in gb.Controls)
				{
					Type type = c.GetType();
					// Call all the properties
					PropertyInfo[] properties = type.GetProperties();
					foreach (PropertyInfo pi in properties)
					{
						// Only a public property named Font of type Font is rewritten; it is read
						// and written through CUIUtils. Deeper controls inherit the now-regular
						// font from their containers.
						if (pi.Name == "Font" && pi.PropertyType == typeof(Font))
						{
							Object o = CUIUtils.GetPropertyValue_(pName: pi.Name, control: c);
							Font f = (Font)o;
							f = new Font(f, FontStyle.Regular);
							CUIUtils.SetPropertyValue_(pName: pi.Name, control: c, property: f);
						}
					}
				}
				// Each layout pass of the group box runs gb_Layout, which pumps pending messages.
				gb.Layout += new LayoutEventHandler(gb_Layout);
				
				AddToPanel(gb);
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Adds the item's top checkbox first, because CreateFromOptionInternal relies on the lpos
		/// and availableWidth that it sets.
		/// </summary>
		private void CreateFromOption(COptionDataItem odi, COptionDataItem_Live odil)
		{
			try
			{
				CPtrs_ControlActive cpa = new CPtrs_ControlActive();
				cpa.odi = odi;
				cpa.odil = odil;
				this.AddTopControlFromOption(cpa);
				if (odi.subitems.Count > 0)
				{
					this.CreateFromOptionInternal(cpa, odi, odil);
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}
		
		/// <summary>
		/// Always returns a CPtrs_Bulk, or null only if an exception is logged. A toggle checkbox
		/// is created only in BULK mode for STANDARD items; otherwise the returned object is
		/// attached to nothing, so controls that callers add to its bulkSwitchChildren are never
		/// toggled.
		/// </summary>
		private CPtrs_Bulk MakeBulk(CPtrs_ControlActive pc, int top, int left, int height, bool isSettings)
		{
			CPtrs_Bulk rv = null;
			try
			{
				rv = new CPtrs_Bulk();
				if (_startArgs.optionsMode == OptionsMode.BULK)
				{
					if (pc.odi.bulkType == COptionDataItem.BulkType.STANDARD)
					{
						//Add a bulk checkbox button
						CheckBox cb = new CheckBox();
						cb.Name = "CHECKBOXBULK_";
						// The SETTINGS_ infix keeps an item's settings-button toggle from clashing
						// with its main toggle, which would make _controlsBulk.Add throw.
						if (isSettings)
						{
							cb.Name += "SETTINGS_";
						}
						cb.Name += pc.odi.token;
						_controlsBulk.Add(cb.Name, cb);
						tipMain.SetToolTip(cb, "Apply Bulk Option");

						cb.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
						cb.AutoSize = false;
						cb.Padding = new Padding(UIConstants.cBULK_MARGIN, 0, UIConstants.cBULK_MARGIN, 0);
						// Short controls get a toggle of cBULK_HEIGHT, centred on them. For
						// example, a control 10 px shorter than cBULK_HEIGHT moves the toggle's
						// top up by 5 and gives it height cBULK_HEIGHT.
						if (height < UIConstants.cBULK_HEIGHT)
						{
							int h = (UIConstants.cBULK_HEIGHT - height) / 2;
							top -= h;
							height = UIConstants.cBULK_HEIGHT;
						}
						cb.Top = top;
						cb.Size = new Size(UIConstants.cBULK_WIDTH, height);
						cb.ImageList = imlGeneral;
						cb.ImageKey = "gears_forbidden_wd.png";
						cb.ImageAlign = ContentAlignment.MiddleCenter;
						cb.Appearance = Appearance.Button;
						cb.Text = "";
						cb.Click += new EventHandler(cb_Bulk_Click);
						cb.DoubleClick += new EventHandler(cb_Bulk_Click);
						// The toggle sits just left of the control, with a 2 px gap;
						// AdjustLeft4BulkControls leaves room for it next to top checkboxes.
						cb.Left = left - UIConstants.cBULK_WIDTH;
						cb.Left -= 2; //add tiny horisontal padding
						// Also registered in _controls, but its Tag is a CPtrs_Bulk rather than a
						// CPtrs_ControlActive, so CreateControlTree skips it when linking parents.
						_controls.Add(cb.Name, cb);
						_coords.target.Controls.Add(cb);
						// The initial state comes from the live flags, so a redraw shows the
						// earlier bulk choice.
						cb.Checked = isSettings ? pc.odil.bulkCheckedSettings : pc.odil.bulkChecked;
						if (cb.Checked)
						{
							cb.ImageKey = "gears_ok_wd.png";
						}

						rv.pc = pc;
						rv.isSetttings = isSettings;
						// cb_Bulk_Click reads this Tag to find the item and the controls to
						// switch.
						cb.Tag = rv;
					}
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
			return rv;
		}


		/// <summary>
		/// Recursively adds the subitems of odi. A subitem that fails DoAddDataItemToPanel is
		/// skipped with its whole subtree. Each subitem's live value is looked up in the parent's
		/// live subitems, and a miss throws and stops the remaining siblings.
		/// </summary>
		private void CreateFromOptionInternal(CPtrs_ControlActive pc_parent, COptionDataItem odi, COptionDataItem_Live odil)
		{
			try
			{
				CPtrs_ControlActive cpa;
				CCoords curCoords;
				CPtrs_Bulk bulk;
				foreach (COptionDataItem option in odi.subitems)
				{
					if (!DoAddDataItemToPanel(option)){ continue; }

					cpa = new CPtrs_ControlActive();
					cpa.pc_parent = pc_parent;
					cpa.odi = option;
					if (COptions_Lib.find(odil.subitems, out cpa.odil, option.token) != WelbeTix.WD_OK)
					{
						throw new WDException("Failed to lookup i->subitems[c]->token: " + option.token);
					}
					AddControlFromOption(cpa);
					curCoords = new CCoords();
					if (cpa.odi.display != COptionDataItem.Display.WIDEGROUP)
					{
						// Indents the subtree while it is built and takes the same amount off
						// after it, so lpos 60 becomes 90 for the children and returns to 60 for
						// the next sibling (60 to 120 and back for a bulk radio button).
						_coords.lpos += RADIOBUTTON_PADDING;
						//special case: in bulk, fixes issue where we set available width AFTER child indent has been set
						if (cpa.odi.display == COptionDataItem.Display.RADIOBUTTON && _startArgs.optionsMode == OptionsMode.BULK)
						{
							_coords.lpos += RADIOBUTTON_PADDING;
						}
						_controlCount++;
					}

					// A WIDEGROUP lays its radio buttons into its own panel, so the outer cursor
					// is parked in curCoords and the group's cursor, prepared by
					// GenerateOPRButtonGroup, takes over until the subitems are done.
					if (cpa.odi.display == COptionDataItem.Display.WIDEGROUP)
					{
						curCoords = _coords;
						_coords = cpa.coords;
					}
					if (cpa.odi.subitems.Count > 0)
					{
						this.CreateFromOptionInternal(cpa, cpa.odi, cpa.odil);
					}

					if (cpa.odi.display == COptionDataItem.Display.WIDEGROUP)
					{
						if (_startArgs.optionsMode == OptionsMode.BULK)
						{
							_coords.vPos += 2;
						}
						// The group's final inner vPos becomes the panel height; after restoring
						// the outer cursor, the panel is placed like any other nested control.
						cpa.control.Height = _coords.vPos;
						_coords = curCoords;
						AddNestedControlToContainer(cpa.control);
						//Wide panels are drawn AFTER subitems, otherwise height will be incorrect
						//Add bulk button
						bulk = MakeBulk(cpa, cpa.control.Top, cpa.control.Left, UIConstants.cBULK_HEIGHT, false);
						// The radio buttons that GenerateOPRadioButton registered on this group
						// are switched together with it by the bulk toggle.
						bulk.bulkSwitchChildren.AddRange(cpa.radioButtons);
					}
					if (cpa.odi.display != COptionDataItem.Display.WIDEGROUP)
					{
						_coords.lpos -= RADIOBUTTON_PADDING;
						//special case: in bulk, fixes issue where we set available width AFTER child indent has been set
						if (cpa.odi.display == COptionDataItem.Display.RADIOBUTTON && _startArgs.optionsMode == OptionsMode.BULK)
						{
							_coords.lpos -= RADIOBUTTON_PADDING;
						}
						_controlCount--;
					}
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}
		
		/// <summary>
		/// Adds a disabled full-width divider label with the item's name. It is listed in
		/// associates, so its enabled state follows the item's control through SetGroupEnabled.
		/// </summary>
		private void AddDataItemDividerLabel(CPtrs_ControlActive pc)
		{
			CDividerLabel dlb = null;
			try
			{
				dlb = new CDividerLabel();
				dlb.Name = "DLABEL_" + (_fieldCount++).ToString();
				dlb.Text = pc.odi.name;
				dlb.Width = _coords.availableWidth;
				dlb.Enabled = false;
				pc.associates.Add(dlb);
				AddNestedControlToContainer(dlb);
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Builds the group box's main ucCheckBox from the item's boolean value. It is placed at
		/// cTOP_PAD, shifted right for a bulk toggle when one is shown, and it sets lpos and
		/// availableWidth for everything nested below it.
		/// </summary>
		private void AddTopControlFromOption(CPtrs_ControlActive pc)
		{
			
			try
			{
				ucCheckBox cb = new ucCheckBox(ucCheckBox.CheckBoxType.USER_REGULAR1);
				pc.control = cb;
				cb.Tag = pc;

				cb.Name = pc.odi.token;
				// A duplicate token throws with every existing key listed, so the clash can be
				// found in the log; the throw leaves this group box without a checkbox.
				if (_controls.ContainsKey(cb.Name))
				{
					StringBuilder sb = new StringBuilder("Internal error. _controls collection already contains name: '" + cb.Name + "' - collection includes: ");
					foreach (string key in _controls.Keys)
					{
						sb.Append(key + " | ");
					}
					throw new WDException(sb.ToString());
				}
				_controls.Add(cb.Name, cb);

				// Items without a superItemToken become roots that CreateControlTree clicks to
				// cascade enabled states.
				if (String.IsNullOrEmpty(pc.odi.superItemToken))
				{
					_controlsWithoutSuperItemToken.Add(cb.Name, cb);
				}
				cb.Click +=new EventHandler(cb_UserRegular1_Click);
				cb.DoubleClick += new EventHandler(cb_UserRegular1_Click);
				if (IGNORE_COLORS)
				{
					cb.BackColor = Color.LemonChiffon;
				}
				
				bool tmpBool;
				// The live value must be "True" or "False" in any letter case; anything else
				// throws and the group box gets no further content.
				if (!Boolean.TryParse(pc.odil.value, out tmpBool))
				{
					throw new WDException("Failed to parse: ucCheckbox value");
				}
				cb.Checked = tmpBool;
				cb.Left = 0;
				// Starts at 0, then adds LEFT_PAD plus cBULK_WIDTH when a bulk toggle will sit to
				// its left, then adds LEFT_PAD.
				cb.Left = AdjustLeft4BulkControls(cb.Left, pc);
				cb.Left += LEFT_PAD;
				cb.Top = cTOP_PAD;
				_coords.target.Controls.Add(cb);
				// Nested controls start 16 px right of the checkbox. Example: a checkbox ending at
				// 40 in a 450 px box gives lpos 56 and availableWidth 378.
				_coords.lpos = cb.Right + LEFT_PAD;
				_coords.availableWidth = _coords.target.Width - _coords.lpos - LEFT_PAD;

				if (!String.IsNullOrEmpty(pc.odi.about))
				{
					// The about text is laid out at this lpos, before the bulk shift below, so it
					// lines up beside the checkbox.
					AddAbout(pc);
				}

				// Later nested controls move right by cBULK_WIDTH so their own bulk toggles,
				// placed to their left, do not cover the about text.
				if (DoShowBulk())
				{
					_coords.lpos += UIConstants.cBULK_WIDTH;
				}

				_coords.availableWidth = _coords.target.Width - _coords.lpos - LEFT_PAD;
				// The toggle uses the checkbox's position, so it lands in the space
				// AdjustLeft4BulkControls reserved.
				CPtrs_Bulk bulk = MakeBulk(pc, cb.Top, cb.Left, cb.Height, false);	
				bulk.bulkSwitchChildren.Add(cb);
				bulk.bulkSwitchChildren.AddRange(pc.associates);
				AddSettingsButton(pc);

			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// True only in BULK mode and when the tree node type is neither ADVANCED nor
		/// BLOCKUSBDEVICES; it decides both layout shifts and whether enabled states cascade
		/// through children.
		/// </summary>
		private bool DoShowBulk()
		{
			bool rv = false;
			if (_startArgs.optionsMode == OptionsMode.BULK)
			{
				switch (_treeNodeType)
				{
					case TreeNodeType.ADVANCED:
						break;
					case TreeNodeType.BLOCKUSBDEVICES:
						break;
					default:
						rv = true;
						break;
				}
			}
			return rv;
		}

		/// <summary>
		/// Reserves LEFT_PAD plus cBULK_WIDTH on the left only when a toggle will really be
		/// created, that is when bulk is shown and the item is STANDARD.
		/// </summary>
		private int AdjustLeft4BulkControls(int left, CPtrs_ControlActive pc)
		{
			if (DoShowBulk() && pc.odi.bulkType == COptionDataItem.BulkType.STANDARD)
			{
				left += LEFT_PAD + UIConstants.cBULK_WIDTH;
			}
			return left;
		}

		/// <summary>
		/// Chooses the control by item type and display: "b" gives a checkbox, a radio group or a
		/// radio button; "s" gives a text box, a multiline text box or a time picker; "i" gives a
		/// numeric box or a slider. An unknown combination throws, is logged, and the item is
		/// skipped.
		/// </summary>
		private void AddControlFromOption(CPtrs_ControlActive pc)
		{
			try
			{
				//Add a blank Container to see the Bulk Checkbox and the Main Window
				_coords.availableWidth = _coords.target.Width - _coords.lpos - LEFT_PAD;
				// Radio buttons carry their name in their own label, so they get no divider.
				if (!String.IsNullOrEmpty(pc.odi.name) && pc.odi.display != COptionDataItem.Display.RADIOBUTTON)
				{
					AddDataItemDividerLabel(pc);
				}
				// A WIDEGROUP must be of type "b"; any other type throws here.
				if (pc.odi.display == COptionDataItem.Display.WIDEGROUP && pc.odi.type != "b")
				{
					throw new WDException("Invalid RADIOGROUP type: " + pc.odi.token);
				}
				if (pc.odi.type == "b")
				{
					switch (pc.odi.display)
					{
						case COptionDataItem.Display.WIDEGROUP:
							GenerateOPRButtonGroup(pc);
							break;
						case COptionDataItem.Display.RADIOBUTTON:
							GenerateOPRadioButton(pc);
							break;
						default:
							GenerateOPCheckbox(pc);
							break;
					}
				}
				else if (pc.odi.type == "s")
				{
					if (pc.odi.widget == null)
					{
						//Normal textbox
						GenerateOPTextBox(pc, false);
					}
					else
					{
						CWidget w = pc.odi.widget;
						if (w.widgetType == CWidget.WidgetTypes.MULTILINE.ToString())
						{
							GenerateOPTextBox(pc, true);
						}
						else if (w.widgetType == CWidget.WidgetTypes.DATETIME.ToString())
						{
							GenerateOPDateTimePicker(pc);
						}
						else
						{
							throw new WDException("Unknown s widget type: " + w.widgetType);
						}
					}
				}
				else if (pc.odi.type == "i")
				{
					if (pc.odi.widget != null)
					{
						CWidget w = pc.odi.widget;
						if (w.widgetType == CWidget.WidgetTypes.NUMRANGE.ToString())
						{
							GenerateOPNumUpDown(pc);
						}
						else if (w.widgetType == CWidget.WidgetTypes.FILTERRANGE.ToString())
						{
							//Legacy, treat it as NUMRANGE
							GenerateOPNumUpDown(pc);
						}
						else if (w.widgetType == CWidget.WidgetTypes.SELECT_NONSTATIC.ToString())
						{
							GenerateOPSlider(pc);
						}
						else
						{
							throw new WDException("Unknown i widgetType:" + w.widgetType);
						}
					}
					else
					{
						// Integer items cannot fall back to a plain control; a missing widget
						// throws.
						throw new WDException("Integer field must have widget type:" + pc.odi.token);
					}
				}
				else
				{
					throw new WDException("Unknown odi.type");
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// The checkbox starts disabled and is enabled later by its parent's replayed click in
		/// CreateControlTree. It sits inside a CContainerPanelWithText that is placed at the
		/// cursor.
		/// </summary>
		private void GenerateOPCheckbox(CPtrs_ControlActive pc)
		{
			try
			{
				CheckBox cb = new CheckBox();
				pc.control = cb;
				cb.Enabled = false;
				cb.Tag = pc;
				cb.Name = pc.odi.token;
				cb.Text = "";
				cb.AutoSize = true;
				cb.Click += new EventHandler(cb_UserRegular1_Click);
				if (IGNORE_COLORS)
				{
					cb.BackColor = Color.LemonChiffon;
				}
				bool tmpBool;
				if (!Boolean.TryParse(pc.odil.value, out tmpBool))
				{
					throw new WDException("Failed to parse: Checkbox value");
				}
				cb.Checked = tmpBool;

				// Registered under the token here; the wrapping container is registered separately
				// by AddNestedControlToContainer.
				_controls.Add(cb.Name, cb);
				cb.Refresh();
				CContainerPanelWithText c = new CContainerPanelWithText(cb, pc, _coords.availableWidth, IGNORE_COLORS, true);

				AddNestedControlToContainer(c);

				// The toggle takes the container's position but the inner checkbox's height, so it
				// is centred on the checkbox row.
				CPtrs_Bulk bulk = MakeBulk(pc, c.Top, c.Left, cb.Height, false);
				bulk.bulkSwitchChildren.Add(cb);
				AddSettingsButton(pc);

			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Prepares, but does not place, the panel for a radio group; CreateFromOptionInternal adds
		/// it after the radio buttons so its height is known. A group with no subitems throws.
		/// </summary>
		private void GenerateOPRButtonGroup(CPtrs_ControlActive pc)
		{
			try
			{
				if (pc.odi.subitems.Count == 0)
				{
					throw new WDException("Empty radio group: " + pc.odi.token);
				}
				
				Panel radioPanel = new Panel();
				if (IGNORE_COLORS)
				{
					radioPanel.BackColor = Color.Pink;
				}
				radioPanel.Width = _coords.availableWidth;
				radioPanel.Name = "RadioPanel_" + pc.odi.token;
				pc.control = radioPanel;
				radioPanel.Tag = pc;

				// The about text is laid out inside the panel by making the group's own cursor
				// current for the call.
				pc.coords.target = radioPanel;
				pc.coords.availableWidth = _coords.availableWidth;
				CCoords cur = _coords;
				_coords = pc.coords;
				this.AddAbout(pc);
				// The advanced cursor is saved back, so the first radio button starts below the
				// about text.
				pc.coords = _coords;
				_coords = cur;
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Adds a radio button and its wrapping label to the parent group's panel. Its vertical
		/// position comes from the group's cursor, which is current while the group's subitems are
		/// built.
		/// </summary>
		private void GenerateOPRadioButton(CPtrs_ControlActive pc)
		{
			try
			{
				RadioButton rb = new RadioButton();
				pc.control = rb;
				rb.Enabled = false;
				rb.Tag = pc;
				rb.Name = pc.odi.token;
				rb.Text = "";
				rb.AutoSize = true;
				if (IGNORE_COLORS)
				{
					rb.BackColor = Color.LemonChiffon;
				}
				bool tmpBool;
				if (!Boolean.TryParse(pc.odil.value, out tmpBool))
				{
					throw new WDException("Failed to parse: Radio value");
				}
				// Checked is set before CheckedChanged is attached, so the initial value does not
				// run rb_BaseClickEvent.
				rb.Checked = tmpBool;
				// Radio buttons in one container uncheck each other, so CheckedChanged also fires
				// on the one being cleared, and each writes its own value back.
				rb.CheckedChanged += new EventHandler(rb_BaseClickEvent);

				_coords.vPos = AdvanceVPos();
				rb.Left = 0;
				rb.Top = _coords.vPos;
				rb.Refresh();
				// Mono sizes an auto-sized radio button without text wider than its glyph, over its label.
				rb.AutoSize = false;
				rb.Width = rb.Height;

				Label l = new Label();
				l.Enabled = false;
				l.Text = pc.odi.name;
				l.AutoSize = true;
				// The label wraps within the group panel's width, less the glyph and 8 px, with no
				// height limit.
				l.MaximumSize = new Size(pc.pc_parent.control.Width - rb.Height - 8, 0);
				if (IGNORE_COLORS)
				{
					rb.BackColor = Color.PaleVioletRed;
				}
				// The label starts right after the square glyph, because the width was just made
				// equal to the height.
				l.Left = rb.Height;
				l.Top = _coords.vPos;
				pc.associates.Add(l);
				pc.pc_parent.radioButtons.Add(rb);
				pc.pc_parent.control.Controls.Add(rb);
				pc.pc_parent.control.Controls.Add(l);

				// The cursor moves to whichever is lower, the glyph or a wrapped label.
				_coords.vPos = rb.Bottom;
				if (_coords.vPos < l.Bottom)
				{
					_coords.vPos = l.Bottom;
				}
				// A radio item with settings puts its button under the label and adds 8 px of
				// space after it.
				if (pc.odi.settings != null)
				{
					Button btnSettings = CreateSettingsButton(pc);
					btnSettings.Left = 0;
					btnSettings.Top = _coords.vPos;
					_coords.vPos = btnSettings.Bottom;
					_coords.vPos += 8;
				}
				// The panel grows with each radio button; CreateFromOptionInternal sets the final
				// height once all subitems are done.
				_coords.target.Height = _coords.vPos;
				_controls.Add(rb.Name, rb);
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Builds a disabled numeric box from the widget's min and max strings and the live value;
		/// any unparsable string throws and the control is not placed.
		/// </summary>
		private void GenerateOPNumUpDown(CPtrs_ControlActive pc)
		{
			try
			{
				NumericUpDown nb = new NumericUpDown();
				pc.control = nb;
				nb.Enabled = false;
				nb.Tag = pc;
				nb.AutoSize = true;
				nb.Name = pc.odi.token;
				_controls.Add(nb.Name, nb);
				decimal tmp;
				if (!Decimal.TryParse(pc.odi.widget.min, out tmp))
				{
					throw new WDException("Failed to parse: NumericUpDown min");
				}
				nb.Minimum = tmp;
				if (!Decimal.TryParse(pc.odi.widget.max, out tmp))
				{
					throw new WDException("Failed to parse: NumericUpDown max");
				}
				nb.Maximum = tmp;
				// The value is assigned after the range, so it is checked against this item's min
				// and max rather than the defaults.
				if (!Decimal.TryParse(pc.odil.value, out tmp))
				{
					throw new WDException("Failed to parse: NumericUpDown value");
				}
				nb.Value = tmp;
				// Attached after the initial value, so loading does not mark data as changed.
				nb.ValueChanged += new EventHandler(nb_ValueChanged);

				nb.Width = NUMERIC_UPDOWN_WIDTH;
				CContainerPanelWithText c = new CContainerPanelWithText(nb, pc, _coords.availableWidth, IGNORE_COLORS, false);
				AddNestedControlToContainer(c);

				CPtrs_Bulk bulk = MakeBulk(pc, c.Top, c.Left, nb.Height, false);
				bulk.bulkSwitchChildren.Add(nb);

			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Builds a disabled hours-and-minutes spinner from the live value, read by
		/// EventLogger.ParseTime.
		/// </summary>
		private void GenerateOPDateTimePicker(CPtrs_ControlActive pc)
		{
			try
			{
				DateTimePicker dt = new DateTimePicker();
				dt.Format = DateTimePickerFormat.Custom;
				dt.ShowUpDown = true;
				dt.CustomFormat = "HH:mm";

				pc.control = dt;
				dt.Enabled = false;
				dt.Tag = pc;
				dt.AutoSize = true;
				dt.MaximumSize = new Size(_coords.availableWidth, 0);
				dt.Name = pc.odi.token;
				int hours, mins;
				EventLogger.ParseTime(pc.odil.value, out hours, out mins);
				// Tick 0 is 1 January of year 1; after the hours and minutes, 2000 years are
				// added, so hours 7 and minutes 30 give 1 January 2001, 07:30, within the picker's
				// allowed range.
				System.DateTime dTime = new DateTime(0);
				dTime = dTime.AddHours(hours);
				dTime = dTime.AddMinutes(mins);
				dTime = dTime.AddYears(2000);
				// The range is set before Value, so the built date is accepted.
				dt.MinDate = DateTimePicker.MinimumDateTime;
				dt.MaxDate = new DateTime(9998, 1, 1);
				dt.Value = dTime;
				dt.ValueChanged += new EventHandler(dt_ValueChanged);
				// The about text goes above the picker, which is then placed below it.
				this.AddAbout(pc);
				AddNestedControlToContainer(dt);

				CPtrs_Bulk bulk = MakeBulk(pc, dt.Top, dt.Left, dt.Height, false);
				bulk.bulkSwitchChildren.Add(dt);

			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Builds a disabled text box at the full available width. Its text is written back on
		/// Validated rather than on each keystroke.
		/// </summary>
		private void GenerateOPTextBox(CPtrs_ControlActive pc, bool multiline)
		{
			try
			{
				TextBox tb = new TextBox();
				pc.control = tb;
				tb.Enabled = false;
				
				if (multiline)
				{
					tb.Multiline = true;
					tb.WordWrap = true;
					tb.ScrollBars = ScrollBars.Vertical;
					tb.Height = MULTILINE_HEIGHT; 
				}
				tb.Tag = pc;
				// Without AutoSize, the 65 px height set for multiline boxes is kept and the width
				// stays exactly availableWidth.
				tb.AutoSize = false;
				tb.Width = _coords.availableWidth;
				tb.Name = pc.odi.token;
				tb.Text = pc.odil.value;
				tb.Validated += new EventHandler(tb_Validated);
				// Bulk pages skip validation, so partial or empty values are allowed there.
				if (_startArgs.optionsMode != OptionsMode.BULK)
				{
					tb.Validating += new CancelEventHandler(control_Validating);
				}
				tb.Validated += new EventHandler(control_validated);
				this.AddAbout(pc);
				AddNestedControlToContainer(tb);

				CPtrs_Bulk bulk = MakeBulk(pc, tb.Top, tb.Left, tb.Height, false);
				bulk.bulkSwitchChildren.Add(tb);

			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Builds a disabled vertical slider with title and description labels to its right, all
		/// inside one subpanel. The labels show the range item that matches the current value.
		/// </summary>
		private void GenerateOPSlider(CPtrs_ControlActive pc)
		{
			try
			{
				TrackBar tb = new TrackBar();
				pc.control = tb;
				tb.Enabled = false;
				tb.Tag = pc;
				tb.Name = pc.odi.token;
				_controls.Add(tb.Name, tb);
				tb.LargeChange = 1;
				tb.Location = new System.Drawing.Point(10, 10);
				tb.Orientation = Orientation.Vertical;
				tb.Size = TBAR_SIZE;
				tb.TickStyle = TickStyle.Both;
				int tmp;
				// Minimum, maximum and value are parsed as integers in that order, so the value is
				// checked against this item's range.
				if (!Int32.TryParse(pc.odi.widget.min, out tmp))
				{
					throw new WDException("Failed to parse: TrackBar min");
				}
				tb.Minimum = tmp;
				if (!Int32.TryParse(pc.odi.widget.max, out tmp))
				{
					throw new WDException("Failed to parse: TrackBar max");
				}
				tb.Maximum = tmp;
				if (!Int32.TryParse(pc.odil.value, out tmp))
				{
					throw new WDException("Failed to parse: TrackBar value");
				}
				tb.Value = tmp;
				

				tb.ValueChanged += new EventHandler(trackBar_ValueChanged);
				if (IGNORE_COLORS)
				{
					tb.BackColor = Color.Lime;
				}
				// Width left for the labels after the trackbar and a 16 px gap.
				int usableWidth = _coords.availableWidth - tb.Width - LEFT_PAD;

				this.AddAbout(pc);
				Label lTitle = new Label();
				lTitle.Enabled = false;
				if (IGNORE_COLORS)
				{
					lTitle.BackColor = Color.LemonChiffon;
				}
				lTitle.AutoSize = true;
				// A height of 0 lets the title wrap to any height within usableWidth.
				lTitle.MaximumSize = new Size(usableWidth, 0);

				lTitle.Name = pc.odi.token + "_lTitle";
				if (IGNORE_COLORS)
				{
					lTitle.BackColor = Color.LightSalmon;
				}
				_controls.Add(lTitle.Name, lTitle);



				Label lDescription = new Label();
				lDescription.Enabled = false;
				if (IGNORE_COLORS)
				{
					lDescription.BackColor = Color.LemonChiffon;
				}
				lDescription.AutoSize = true;
				// The description may wrap, but is limited to the trackbar height less the title
				// and 16 px, so it stays beside the slider.
				lDescription.MaximumSize = new Size(usableWidth, tb.Height - lTitle.Height - LEFT_PAD);
				lDescription.Name = pc.odi.token + "_lDescription";
				if (IGNORE_COLORS)
				{
					lTitle.BackColor = Color.LightSlateGray;
				}
				_controls.Add(lDescription.Name, lDescription);

				pc.pw.l1 = lTitle;
				pc.pw.l2 = lDescription;
				pc.associates.Add(lTitle);
				pc.associates.Add(lDescription);

				#region Encapsulate information into subpanel
				Panel panel = new Panel();
				panel.Name = "PanelTrackbar_" + tb.Name;
				// The subpanel is 16 px taller than the trackbar.
				panel.Height = tb.Height + LEFT_PAD;
				panel.Width = _coords.availableWidth;
				if (IGNORE_COLORS)
				{
					panel.BackColor = Color.LightGray;
				}
				lTitle.Left = tb.Width + LEFT_PAD;
				lDescription.Left = lTitle.Left;
				lTitle.Top = LEFT_PAD;
				// The description starts 24 px under the title.
				lDescription.Top = lTitle.Bottom + cTOP_PAD;
				panel.Controls.Add(tb);
				panel.Controls.Add(lTitle);
				panel.Controls.Add(lDescription);
				
				AddNestedControlToContainer(panel);
				#endregion Encapsulate information into subpanel

				// Fills the labels for the initial value; attaching ValueChanged alone would leave
				// them empty until the first move.
				this.trackBar_ValueUpdated(tb); //init

				// The toggle is aligned with the trackbar inside the subpanel and switches the
				// panel, slider and both labels together.
				CPtrs_Bulk bulk = MakeBulk(pc, panel.Top + tb.Top, panel.Left, UIConstants.cBULK_HEIGHT, false);
				bulk.bulkSwitchChildren.Add(panel);
				bulk.bulkSwitchChildren.Add(tb);
				bulk.bulkSwitchChildren.Add(lTitle);
				bulk.bulkSwitchChildren.Add(lDescription);
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		

		/// <summary>
		/// Only items with settings get a button; in bulk it gets its own toggle with isSettings
		/// set, so its state is stored in bulkCheckedSettings apart from the item's main toggle.
		/// </summary>
		private void AddSettingsButton(CPtrs_ControlActive pc)
		{
			try
			{
				if (pc.odi.settings != null)
				{
					Button btnSettings = CreateSettingsButton(pc);
					AddNestedControlToContainer(btnSettings);

					CPtrs_Bulk bulk = MakeBulk(pc, btnSettings.Top, btnSettings.Left, btnSettings.Height, true);
					bulk.bulkSwitchChildren.Add(btnSettings);
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}
		
		/// <summary>
		/// Returns an unplaced, disabled button. Adding it to pc.children lets the item's checked
		/// state enable it through SetGroupEnabled.
		/// </summary>
		private Button CreateSettingsButton(CPtrs_ControlActive pc)
		{
			Button rv = new Button();
			rv.AutoSize = true;
			rv.Text = "Settings";
			rv.Name = "BTNSETTINGS_" + pc.odi.token;
			rv.Enabled = false;
			CPtrs_BtnSettings bs = new CPtrs_BtnSettings();
			bs.odil = pc.odil;
			bs.about = pc.odi.about;
			// The Tag carries the live item and the about text that btnSettings_Click needs to
			// open the dialog.
			rv.Tag = bs;
			pc.children.Add(rv);
			rv.Click += new EventHandler(btnSettings_Click);
			return rv;
		}

		/// <summary>
		/// Adds nothing when the item has no about text. Otherwise a disabled, wrapping label of
		/// availableWidth is placed at the cursor and listed in associates.
		/// </summary>
		private void AddAbout(CPtrs_ControlActive pc)
		{
			Label l = new Label();
			try
			{

				if (!String.IsNullOrEmpty(pc.odi.about))
				{
					l.Name = String.Format("lAbout_{0}", _fieldCount++);
					l.Enabled = false;
					if (IGNORE_COLORS)
					{
						l.BackColor = Color.LightCoral;
					}
					l.AutoSize = true;
					l.MaximumSize = new Size(_coords.availableWidth, 0);
					l.Text = pc.odi.about;
					// Clicking the label validates the page in the same way as clicking empty
					// panel space.
					l.Click += pnlMain_Click;
					pc.associates.Add(l);
					AddNestedControlToContainer(l);
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		#endregion Public Interface

		#region Grid Controller

		/// <summary>
		/// Two passes over the built controls. First, each control whose CPtrs_ControlActive names
		/// a superItemToken is added to the children of the control with that Name, and gets it as
		/// pc_parent. Second, the roots' click handlers (or in bulk the toggles' handlers) are
		/// replayed so enabled states cascade from the loaded values. Returns WD_FAILUNK if a token
		/// cannot be resolved.
		/// </summary>
		private WelbeTix CreateControlTree()
		{
			WelbeTix rv = WelbeTix.WD_OK;
			try
			{
				// Stays raised for both passes so the replayed handlers do not set dataChanged.
				m_fDontSetDataChanged = true;
				//Build controller tree
				foreach (KeyValuePair<string, Control> kvp in _controls)
				{
					Control c = kvp.Value;
					string id = "";
					// Controls with other Tag types, such as bulk toggles and settings buttons,
					// keep an empty id and are not linked.
					if (c.Tag != null)
					{
						CPtrs_ControlActive pa = null;
						
						if (c.Tag.GetType() == typeof(CPtrs_ControlActive)) 
						{
							pa = (CPtrs_ControlActive)c.Tag;
							id = pa.odi.superItemToken;
						}

						CPtrs_ControlActive pc;

						if (!String.IsNullOrEmpty(id))
						{
							if (LookupControlBySuperItemToken(id, out pc) == WelbeTix.WD_OK)
							{
								pc.children.Add(c);
								if (pa != null)
								{
									pa.pc_parent = pc;
								}
							
							}
							else
							{
								// An unresolved parent token stops the tree build; controls
								// already replayed keep their state and the rest stay disabled.
								throw new WDException("Cannot find SITOKEN: " + id);
							}
						}
					}
					
				}
				if (!DoShowBulk())
				{
					foreach (KeyValuePair<string, Control> kvp in _controlsWithoutSuperItemToken)
					{
						// Only roots are clicked: SetGroupEnabled recurses into children, so one
						// call per root covers its whole subtree.
						cb_UserRegular1_Click(kvp.Value, new EventArgs());
					}
				}
				else
				{
					foreach (KeyValuePair<string, Control> kvp in _controlsBulk)
					{
						cb_Bulk_Click(kvp.Value, new EventArgs());
					}
				}
				m_fDontSetDataChanged = false;
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
				rv = WelbeTix.WD_FAILUNK;
			}
			return rv;
		}

		/// <summary>
		/// Returns WD_OK with the Tag of the control named token, cast as CPtrs_ControlActive. An
		/// empty token gives WD_FAILUNK silently, and a missing name is logged before returning
		/// WD_FAILUNK.
		/// </summary>
		private WelbeTix LookupControlBySuperItemToken(string token, out CPtrs_ControlActive pa) 
		{
			WelbeTix rv = WelbeTix.WD_FAILUNK;
			pa = null;
			try
			{
				if (!String.IsNullOrEmpty(token))
				{
					if (!_controls.ContainsKey(token))
					{
						throw new WDException("Cannot find control superItemToken: " + token);
					}
					pa = _controls[token].Tag as CPtrs_ControlActive;
					rv = WelbeTix.WD_OK;
				}
			}
			catch (Exception ex)
			{
				rv = WelbeTix.WD_FAILUNK;
				FileLogger.LogException(ex);
			}
			return rv;
		}

		/// <summary>
		/// Updates the labels first, then writes the new position as text into the live value.
		/// </summary>
		void trackBar_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if (!m_fDontSetDataChanged)
				{
					dataChanged = true;
				}
				TrackBar tb = (TrackBar)sender;
				trackBar_ValueUpdated(tb);
				CPtrs_ControlActive cpa = (CPtrs_ControlActive)tb.Tag;
				COptionDataItem_Live pc__0 = cpa.odil;
				pc__0.value = tb.Value.ToString();
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		void nb_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if (!m_fDontSetDataChanged)
				{
					dataChanged = true;
				}
				NumericUpDown nb = (NumericUpDown)sender;
				CPtrs_ControlActive cpa = (CPtrs_ControlActive)nb.Tag;
				COptionDataItem_Live pc__0 = cpa.odil;
				pc__0.value = nb.Value.ToString();
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		void dt_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				if (!m_fDontSetDataChanged)
				{
					dataChanged = true;
				}
				DateTimePicker dt = (DateTimePicker)sender;
				CPtrs_ControlActive cpa = (CPtrs_ControlActive)dt.Tag;
				COptionDataItem_Live pc__0 = cpa.odil;
				// Hours and minutes are written without zero padding, so 07:05 is stored as "7:5".
				pc__0.value = String.Format("{0}:{1}", dt.Value.Hour, dt.Value.Minute);
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Outside bulk, the radio's children are enabled only while it is checked, and its
		/// associates follow its own enabled state. The value is stored as "True" or "False".
		/// </summary>
		void rb_BaseClickEvent(object sender, EventArgs e)
		{
			try
			{
				if (!m_fDontSetDataChanged)
				{
					dataChanged = true;
				}
				RadioButton rb = (RadioButton)sender;
				CPtrs_ControlActive cpa = (CPtrs_ControlActive)rb.Tag;
				if (!DoShowBulk())
				{
					SetGroupEnabled(cpa.children, rb.Checked);
					SetGroupEnabled(cpa.associates, rb.Enabled);
				}
				COptionDataItem_Live pc__0 = cpa.odil;
				pc__0.value = rb.Checked.ToString();
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		void tb_Validated(object sender, EventArgs e)
		{
			try
			{
				if (!m_fDontSetDataChanged)
				{
					dataChanged = true;
				}
				TextBox tb = (TextBox)sender;
				CPtrs_ControlActive cpa = (CPtrs_ControlActive)tb.Tag;
				COptionDataItem_Live pc__0 = cpa.odil;
				pc__0.value = tb.Text;
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Scans the widget's range items for one whose val equals the value as text (value 3
		/// matches val "3") and shows its title and description. If nothing matches, the labels
		/// keep their text; if several match, the last one wins.
		/// </summary>
		private void trackBar_ValueUpdated(TrackBar tb)
		{
			try
			{
				
				string s = tb.Value.ToString();
				CPtrs_ControlActive cpa = (CPtrs_ControlActive)tb.Tag;
				CRangeItem rio_t;
				CPtrs_Widget pw;
				for (int c1 = 0, c2 = cpa.odi.widget.rangeitems.Count; c1 < c2; c1++)
				{
					rio_t = cpa.odi.widget.rangeitems[c1];
					if (rio_t.val == s)
					{
						pw = cpa.pw;
						pw.l1.Text = "" + rio_t.title;
						pw.l2.Text = " - " + rio_t.description;
					}
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		#endregion Grid Controller

		#region Bulk Control

		/// <summary>
		/// Sets Enabled on every listed control and recurses. An active item passes enabled to its
		/// children only when it is itself enabled and checked, so unchecking a parent disables the
		/// whole subtree; text boxes and sliders pass false. Associates always follow the item's
		/// own enabled flag. A null or empty list does nothing.
		/// </summary>
		private void SetGroupEnabled(List<Control> cList, bool isEnabled)
		{
			try
			{
				if (cList != null && cList.Count > 0)
				{

					foreach (Control c in cList)
					{
						c.Enabled = isEnabled;

						CPtrs_ControlActive cpa;
						if (c.Tag != null && c.Tag.GetType() == typeof(CPtrs_ControlActive))
						{
							cpa = (CPtrs_ControlActive)c.Tag;
							bool toPassDownToChildren = false;

							if (c is CheckBox)
							{
								CheckBox checkbox = (CheckBox)c;
								toPassDownToChildren = checkbox.Checked && isEnabled;
							} 
							else if (c is ucCheckBox)
							{
								ucCheckBox ucB = (ucCheckBox)c;
								toPassDownToChildren = ucB.Checked && isEnabled;
							}
							else if (c is RadioButton)
							{
								RadioButton rb = (RadioButton)c;
								toPassDownToChildren = rb.Checked && isEnabled;
							}

							// In bulk views the children are not cascaded, so each item's enabled
							// state is left to its own toggle.
							if (!DoShowBulk())
							{
								SetGroupEnabled(cpa.children, toPassDownToChildren);
							}
							SetGroupEnabled(cpa.associates, isEnabled);
						}
					}
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}

		}

		/// <summary>
		/// Handles a bulk toggle: records its state in the live flags, swaps the icon and enables
		/// or disables the controls it covers. CreateControlTree also calls it directly, where it
		/// just applies the current state without changing it.
		/// </summary>
		private void cb_Bulk_Click(object sender, EventArgs e)
		{
			try
			{
				CheckBox cb = (CheckBox)sender;
				bool b = cb.Checked;
				cb.ImageKey = b ? "gears_ok_wd.png" : "gears_forbidden_wd.png";
				CPtrs_Bulk ctrls = (CPtrs_Bulk)cb.Tag;
				if (ctrls.isSetttings)
				{
					ctrls.pc.odil.bulkCheckedSettings = b;
				}
				else
				{
					ctrls.pc.odil.bulkChecked = b;
					// Toggling a WIDEGROUP also sets bulkChecked on every live subitem, so each
					// radio choice follows the group.
					if (ctrls.pc.odi.display == COptionDataItem.Display.WIDEGROUP)
					{
						foreach (COptionDataItem_Live oc in ctrls.pc.odil.subitems)
						{
							oc.bulkChecked = b;
						}
					}
				}
				this.SetGroupEnabled(ctrls.bulkSwitchChildren, b);
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Handles the main and nested checkboxes: it reads Checked, cascades enabled states
		/// outside bulk and stores "True" or "False" in the live value. Types are matched exactly,
		/// so any other control type throws and is logged.
		/// </summary>
		private void cb_UserRegular1_Click(object sender, EventArgs e)
		{
			try
			{
				if (!m_fDontSetDataChanged)
				{
					dataChanged = true;
				}
				Control c = (Control)sender;
				CPtrs_ControlActive cpa = (CPtrs_ControlActive)c.Tag;
				bool b = false;
				if (c.GetType() == typeof(CheckBox))
				{
					b = ((CheckBox)c).Checked;
				}
				else if (c.GetType() == typeof(ucCheckBox))
				{
					b = ((ucCheckBox)c).Checked;
				}
				else
				{
					throw new WDException("Incorrect control type");
				}
				if (!DoShowBulk())
				{
					this.SetGroupEnabled(cpa.children, b);
					// Associates follow the checkbox's own enabled state, not its checked state,
					// so the divider and about text stay readable while the checkbox is enabled.
					this.SetGroupEnabled(cpa.associates, c.Enabled);
				}
				COptionDataItem_Live pc__0 = cpa.odil;
				pc__0.value = b.ToString();
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		#endregion Bulk Control

		#region DataGridView to controller functions

		/// <summary>
		/// Opens the settings dialog on a deep copy of the item's settings, so Cancel leaves the
		/// live settings as they were. On OK the edited copy replaces them and dataChanged is set.
		/// The drives, plugins and browser lists are rebuilt from current sources, keeping stored
		/// values for matching keys.
		/// </summary>
		private void btnSettings_Click(object sender, EventArgs e)
		{
			try
			{
				Button b = (Button)sender;
				CPtrs_BtnSettings cpbs = (CPtrs_BtnSettings)b.Tag;
				UIPanelOD_EventArgs oargs = new UIPanelOD_EventArgs();
				oargs.settingsOpen = true;
				var _sa = new frmSettings.StartArgs();
				_sa.accountName             = this._accountName;
				_sa.cx                      = this._startArgs.cx;
				_sa.title = "Settings";
				_sa.machineName = this.machineName;
				_sa.about = cpbs.about;
				_sa.dgType = cpbs.odil.settings.type;
				_sa.validationType = cpbs.odil.settings.validationType;
				EventLogger.DeepCopy<CSettings>(cpbs.odil.settings, out _sa.settings);

				//Update drives because they can change on the fly
				string driveInfo = null;
				// Each current drive becomes a pair keyed by threeChars, ticked only if a stored
				// pair with that key holds "True"; stored drives that no longer exist are dropped.
				if (cpbs.odil.token == STokens.GLOBAL_DRIVES.ToString())
				{
					_sa.settings.pairs.Clear();
					foreach (CDrive d in _drives)
					{
						CPair cp = new CPair();
						cp.valueIsBoolString = true;
						cp.k = d.threeChars;
						cp.v = false.ToString();
						foreach (CPair cpt in cpbs.odil.settings.pairs)
						{
							if (cpt.k == cp.k && cpt.v == true.ToString())
							{
								cp.v = true.ToString();
							}
						}
						
						Util.ToString(d, ref driveInfo);
						cp.info = driveInfo;
						_sa.settings.pairs.Add(cp);
					}
				}

				// The plugins offered are those PluginCleanupService knows, each ticked as the option
				// holds it.
				if (cpbs.odil.token == UTokens.PLUGINS.ToString())
				{
					List<CPair> plugins;
					// Keys the service does not return are dropped from the dialog's list, and new
					// plugins keep the value the service gives them.
					new PluginCleanupService(new Version(1, 0, 0, 0)).LoadPairs(out plugins);
					foreach (CPair cp in plugins)
					{
						foreach (CPair cpt in cpbs.odil.settings.pairs)
						{
							if (cp.k == cpt.k)
							{
								cp.v = cpt.v;
								break;
							}
						}
					}
					_sa.settings.pairs = plugins;
				}
				else if (cpbs.odil.token == UTokens.NET_BrowserHives.ToString() && _accountName == Util.GetCurrentWindowsAccountName()) 
				{
					// This list is rebuilt only when the edited account is the current Windows
					// account; otherwise the stored pairs are shown unchanged.
					_sa.settings.pairs.Clear();
					InstalledBrowsers b1 = new InstalledBrowsers();
					foreach (InstalledBrowser wdb in ((IBrowserLookup)b1).LookUpAll())
					{
						CPair cp = new CPair();
						cp.valueIsBoolString = true;
						// The browser's long name is both the key and the info text; browsers with
						// no stored pair start unticked.
						cp.k = cp.info = wdb.longName;
						cp.v = false.ToString();
						foreach (CPair cpt in cpbs.odil.settings.pairs)
						{
							if (cp.k == cpt.k)
							{
								cp.v = cpt.v;
								break;
							}
						}
						
						_sa.settings.pairs.Add(cp);
					}
				}

				bool isBulk = _startArgs.optionsMode == OptionsMode.BULK;
				_settingsForm = new frmSettings(_sa, isBulk);
				// Only OK commits the copy; any other result discards it.
				if (_settingsForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					cpbs.odil.settings = _sa.settings;
					this.dataChanged = true;
				}
				_settingsForm.Dispose();
				_settingsForm = null;
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Runs validation on every enabled, visible child; focus moves to the panel only if all
		/// pass, so a failing field keeps focus and shows its error.
		/// </summary>
		void pnlMain_Click(object sender, EventArgs e)
		{
			try
			{
				if (this.ValidateChildren(ValidationConstraints.Enabled | ValidationConstraints.Visible))
				{
					pnlMain.Focus();
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		#endregion DataGridView to controller functions

		#region UI Overrides

		/// <summary>
		/// In design mode only, outlines the control with a 1 px dashed rectangle.
		/// </summary>
		private void ControlPaint(object sender, PaintEventArgs e)
		{
			try
			{
				if (DesignMode)
				{
					Pen p = new Pen(Color.Black, 1);
					p.DashStyle = DashStyle.Dash;
					Rectangle r = new Rectangle(0, 0, this.Width - 2, this.Height - 2);

					e.Graphics.DrawRectangle(p, r);
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		#endregion UI Overrides

		#region Close Routines

		/// <summary>
		/// Check data changed. 
		/// Prompt for cancel if data changed. 
		/// </summary>
		/// <returns>
		/// OK if data changed and user accepted discard
		/// FailCancel if data changed and user declined to discard
		/// Fail if data has not changed, or on exception
		/// </returns>
		public WelbeTix CloseWithConfirmations()
		{
			WelbeTix rv = WelbeTix.WD_FAILUNK;
			try
			{
				// With skipExitChecks set, changed data is treated like unchanged data and
				// WD_FAILUNK is returned with no prompt.
				if (this.dataChanged && this.skipExitChecks == false)
				{
					if (CMbx.MbxOC("Are you sure you want to discard changes?") == DialogResult.OK)
					{
						rv = WelbeTix.WD_OK;
						//Don't save, return OK
					}
					else
					{
						rv = WelbeTix.WD_FAILCANCEL;
						//Don't close, return FailCancel
					}
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
				rv = WelbeTix.WD_FAILUNK;
			}
			return rv;
		}


		#endregion Close Routines

		#region ToolStrip Menu Stuff

		/// <summary>
		/// Switches the user page under COptionsLock. Other buttons are unchecked; the clicked
		/// ToolStripButton is checked and the page is redrawn, but only if the parent form's
		/// CustomValidateChildren passes. Clicking the Browsers drop-down redraws nothing, since
		/// its menu items go through BrowserInvoker. The lock is released on both the normal and
		/// the exception path, and nothing happens if it cannot be taken.
		/// </summary>
		private void OptionalModeChanged(object sender, ToolStripItemClickedEventArgs e)
		{
			try
			{
				if (COptionsLock.GetLock() == WelbeTix.WD_OK)
				{
					if (e.ClickedItem is ToolStripButton || e.ClickedItem is ToolStripDropDownButton)
					{
						//Uncheck all toolstrip menu items, and check the clicked one
						foreach (ToolStripItem tsi in tsUserPages.Items)
						{
							if (tsi is ToolStripButton || tsi is ToolStripDropDownButton)
							{
								if (tsi != e.ClickedItem)
								{
									if (tsi is ToolStripButton)
									{
										ToolStripButton tsb = (ToolStripButton)tsi;
										tsb.Checked = false;
									}
								}
								else
								{
									if (tsi is ToolStripButton)
									{
										ToolStripButton tsb = (ToolStripButton)tsi;
										if (_startArgs.parent.CustomValidateChildren())
										{
											tsb.Checked = true;
											_seletedToolstripName = tsb.Name;
											// Runs after the selected name is stored, so
											// RedrawPanel filters by the new page and
											// SetTSCheckedToFirst leaves the choice alone.
											RedrawPanel(ToolstripType.User);
										}
									}
								}
							}
						}
					}
					COptionsLock.ReleaseLock();
				}
			}
			catch (Exception ex)
			{
				COptionsLock.ReleaseLock();
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// When nothing is selected, checks the first ToolStripButton and unchecks the rest;
		/// drop-down buttons are not ToolStripButtons and are passed over.
		/// </summary>
		private void SetTSCheckedToFirst(ToolStrip ts)
		{
			try
			{
				if (string.IsNullOrEmpty(_seletedToolstripName))
				{
					bool isFirst = true;
					foreach (ToolStripItem tsi in ts.Items)
					{
						if (tsi is ToolStripButton)
						{
							ToolStripButton tsb = (ToolStripButton)tsi;
							if (isFirst)
							{
								tsb.Checked = true;
								_seletedToolstripName = tsb.Name;
								isFirst = false;
							}
							else
							{
								tsb.Checked = false;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		private void pnlMain_Resize(object sender, EventArgs e)
		{

		}

		private void control_validated(object sender, EventArgs e)
		{

		}

		private void BrowserInvokerFirefox(object sender, EventArgs e)
		{
			this.BrowserInvoker(sender);
		}

		private void BrowserInvokerChrome(object sender, EventArgs e)
		{
			this.BrowserInvoker(sender);
		}

		private void BrowserInvokerOpera(object sender, EventArgs e)
		{
			this.BrowserInvoker(sender);
		}

		private void BrowserInvokerIE(object sender, EventArgs e)
		{
			this.BrowserInvoker(sender);
		}

		private void BrowserInvokerSafari(object sender, EventArgs e)
		{
			this.BrowserInvoker(sender);
		}

		/// <summary>
		/// Shows the items for one browser menu entry: the clicked item's Name becomes the selected
		/// name that items' tsb must match. All toolstrip buttons are unchecked, because no button
		/// stands for a menu selection. It uses the same lock and validation gate as
		/// OptionalModeChanged.
		/// </summary>
		private void BrowserInvoker(object sender)
		{
			try
			{
				if (COptionsLock.GetLock() == WelbeTix.WD_OK)
				{
					if (_startArgs.parent.CustomValidateChildren())
					{
						ClearChecked();
						_seletedToolstripName = ((ToolStripMenuItem)sender).Name;
						RedrawPanel(ToolstripType.User);
					}
					COptionsLock.ReleaseLock();
				}
			}
			catch (Exception ex)
			{
				COptionsLock.ReleaseLock();
				FileLogger.LogException(ex);
			}
		}
		
		/// <summary>
		/// Unchecks every ToolStripButton; drop-down buttons carry no checked state here.
		/// </summary>
		private void ClearChecked()
		{
			try
			{
				foreach (ToolStripItem tsi in tsUserPages.Items)
				{
					if (tsi is ToolStripButton || tsi is ToolStripDropDownButton)
					{
						if (tsi is ToolStripButton)
						{
							ToolStripButton tsb = (ToolStripButton)tsi;
							tsb.Checked = false;
						}
					}
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		#endregion ToolStrip Menu Stuff

		#region ErrorProvider Handling

		/// <summary>
		/// Wraps .Validating which cannot be set in the .Designer for controls generated by CPtrs
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void control_Validating(object sender, CancelEventArgs e)
		{
			// Validates a text box according to its item's validationTypeODI and cancels focus
			// change on error. childIsFocused suppresses empty-field errors while the user is
			// moving to the parent option: a different focused radio under the grandparent, or the
			// mouse over a parent checkbox that is still checked and about to be cleared.
			try
			{
				Control c = (Control)sender;
				CPtrs_ControlActive cpa = (CPtrs_ControlActive)c.Tag;
				// Any earlier error on this control is removed first, so a corrected value clears
				// the icon and, once no errors remain, the status bar.
				ClearError((Control)sender);


				bool childIsFocused = false;
				if (cpa.pc_parent.control.GetType() == typeof(RadioButton))
				{
					foreach (Control child in cpa.pc_parent.pc_parent.children)
					{
						if (child.GetType() == typeof(RadioButton))
						{
							RadioButton rb = (RadioButton)child;
							if (rb != cpa.pc_parent.control && rb.Focused)
							{
								childIsFocused = true;
							}
						}
					}
				}
				else if (cpa.pc_parent.control.GetType() == typeof(CheckBox))
				{
					CheckBox cb = (CheckBox)cpa.pc_parent.control;
					Point p = cb.PointToClient(Control.MousePosition);

					if (cb.ClientRectangle.Contains(p) && cb.Checked)
					{
						childIsFocused = true;
					}
				}
				else if (cpa.pc_parent.control.GetType() == typeof(ucCheckBox))
				{
					ucCheckBox cb = (ucCheckBox)cpa.pc_parent.control;

					Point p = cb.PointToClient(Control.MousePosition);
					if (cb.ClientRectangle.Contains(p) && cb.Checked)
					{
						childIsFocused = true;
					}
				}


				if (sender.GetType() == typeof(TextBox))
				{
					TextBox tb = (TextBox)sender;
					switch (cpa.odi.validationTypeODI)
					{
						case ValidationTypeODI.NONE:
							break;
						case ValidationTypeODI.MULTILINE_USERNAMES:
							//Remove all newlines, and replace with semicolons
							tb.Text = tb.Text.Replace("\r\n", ";");

							//Remove all double semicolons
							while (tb.Text.Contains(";;"))
							{
								// Repeated until no ";;" remains, since one Replace pass turns
								// ";;;" into ";;".
								tb.Text = tb.Text.Replace(";;", ";");
							}

							//Loop through adding semicolons on each line
							List<string> combined;
							// Each entry returned by Util.ToList is trimmed and blanks are
							// skipped; the first invalid or over-long name sets an error and stops
							// the loop.
							Util.ToList(tb.Text, out combined, false);
							StringBuilder sb = new StringBuilder();
							bool addedAtLeastOne = false;
							foreach (string user in combined)
							{
								string strippedUser = user.Trim();
								if (strippedUser.Length > 0)
								{
									if (EventLogger.ReplaceInvalidFileNameCharacters(ref strippedUser, false) != WelbeTix.WD_OK)
									{
										this.SetError((Control)sender, "Invalid characters were found in UserName: " + strippedUser);
										e.Cancel = true;
										break;
									}
									if (strippedUser.Length > cCHARACTER_USERNAME_MAX_LENGTH)
									{
										this.SetError((Control)sender, "Username exceeds maximum length of " + cCHARACTER_USERNAME_MAX_LENGTH + " characters: " + strippedUser);
										e.Cancel = true;
										break;
									}
									addedAtLeastOne = true;
									sb.Append(strippedUser + ";");
								}
							}
							// With no valid names, an error appears unless the parent is being
							// switched off. Otherwise the box is rewritten as the cleaned names
							// each followed by ";", so two names give "name1;name2;".
							if (!addedAtLeastOne && !childIsFocused && !e.Cancel)
							{
								SetError((Control)sender, "You must enter at least one Username");
								e.Cancel = true;
							}
							else if (!e.Cancel)
							{
								tb.Text = sb.ToString();
							}
							break;
						case ValidationTypeODI.NONEMPTY:
							// An empty field is an error unless childIsFocused shows the parent is
							// being switched off.
							if (!childIsFocused || !String.IsNullOrEmpty(tb.Text))
							{
								if (String.IsNullOrEmpty(tb.Text))
								{
									this.SetError((Control)sender, "This field requires data, or switch-off its parent option");
									e.Cancel = true;
								}
							}
							break;
						case ValidationTypeODI.EMAIL_SMTP_IP_ADDRESS:
							// Skipped only when the field is empty while the parent is being
							// switched off; any other text must pass
							// Util.ValidateAndPackageIPV4orIPV6Address.
							if (!childIsFocused || !String.IsNullOrEmpty(tb.Text))
							{
								if (Util.ValidateAndPackageIPV4orIPV6Address(tb.Text) != WelbeTix.WD_OK)
								{
									this.SetError((Control)sender, "You must enter a valid IP Address, or clear this field and switch-off its parent option");
									e.Cancel = true;
								}
							}
							break;
						default:
							// An unknown validation type is logged by the catch below and the
							// value is accepted.
							throw new NotImplementedException("Invalid ValidationTypeODI");
					}
				}
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}

		}

		/// <summary>
		/// Shows an error on the control and reports it in the status bar
		/// </summary>
		/// <param name="control"></param>
		/// <param name="error"></param>
		private void SetError(Control control, string error)
		{
			// Puts the icon at the control's top right, records the control once in
			// _controlsWithError and sends the message to the status bar through
			// Event_SetStatusBarError.
			try
			{
				_epMain.SetIconAlignment(control, ErrorIconAlignment.TopRight);
				_epMain.SetError(control, error);
				if (!_controlsWithError.Contains(control))
				{
					_controlsWithError.Add(control);
				}
				this.Event_SetStatusBarError(error);
				
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		/// <summary>
		/// Clears the icon and forgets the control; the status bar is cleared only if no other
		/// control still has an error.
		/// </summary>
		private void ClearError(Control control)
		{
			try
			{
				_epMain.SetError(control, String.Empty);
				if (_controlsWithError.Contains(control))
				{
					_controlsWithError.Remove(control);
				}
				CheckStatusBarStatus();
			}
			catch (Exception ex)
			{
				FileLogger.LogException(ex);
			}
		}

		private void CheckStatusBarStatus()
		{
			if (_controlsWithError.Count == 0)
			{
				this.Event_ClearStatusBarError();
			}
		}

		#endregion ErrorProvider Handling

		#region Settings Set-Up

		private void tsbBrowsers_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Pumps pending window messages on every layout pass of a group box.
		/// </summary>
		private void gb_Layout(object sender, LayoutEventArgs e)
		{
			Application.DoEvents();
		}
		#endregion Settings Set-Up
	}
	
}
