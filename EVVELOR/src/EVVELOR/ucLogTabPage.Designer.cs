using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Data;
using EVVELOR;

namespace EVVELOR
{
    partial class ucLogTabPage
    {
        public delegate void CloseWDTabPageHandler(object sender, EventArgs e);
        public delegate void TP_RefreshTodaysLogHandler(ucLogTabPage sender, long tdlogOffset);

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucLogTabPage));
            this.ilLogLevelIcons = new System.Windows.Forms.ImageList(this.components);
            this.tsMain = new DerivedToolStrip();
            this.btnClose = new System.Windows.Forms.ToolStripButton();
            this.btnSaveGridFormat = new System.Windows.Forms.ToolStripButton();
            this.btnRestoreGridFormat = new System.Windows.Forms.ToolStripButton();
            this.btnTextWrap = new System.Windows.Forms.ToolStripButton();
            this.tsSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.lblSearch = new System.Windows.Forms.ToolStripLabel();
            this.btnSearchPrevious = new System.Windows.Forms.ToolStripButton();
            this.cbSearchFilter = new System.Windows.Forms.ToolStripComboBox();
            this.btnSearchNext = new System.Windows.Forms.ToolStripButton();
            this.tsSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnLookupError = new System.Windows.Forms.ToolStripButton();
            this.tsSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRefresh = new System.Windows.Forms.ToolStripButton();
            this.dgvLogControl = new DevExpress.XtraGrid.GridControl();
            this.dgvLogView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.clmCounter = new DevExpress.XtraGrid.Columns.GridColumn();
            this.clmIcon = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repPicture = new DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit();
            this.clmLevel = new DevExpress.XtraGrid.Columns.GridColumn();
            this.clmDateTime = new DevExpress.XtraGrid.Columns.GridColumn();
            this.clmThreadID = new DevExpress.XtraGrid.Columns.GridColumn();
            this.clmMessage = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repText = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.clmButton = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repCheck = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.repMemo = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
            this.ilTextWrap = new System.Windows.Forms.ImageList(this.components);
            this.cmGridRowMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miCopyLine = new System.Windows.Forms.ToolStripMenuItem();
            this.miCopyMsg = new System.Windows.Forms.ToolStripMenuItem();
            this.miLookup = new System.Windows.Forms.ToolStripMenuItem();
            this.clearAllLogsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvLogControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvLogView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repText)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repCheck)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repMemo)).BeginInit();
            this.cmGridRowMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // ilLogLevelIcons
            // 
            // Mono can neither read nor write an ImageListStreamer, so the images come as one strip.
            this.ilLogLevelIcons.Images.AddStrip((System.Drawing.Image)(resources.GetObject("ilLogLevelIcons.ImageStream")));
            this.ilLogLevelIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.ilLogLevelIcons.Images.SetKeyName(0, "Unknown");
            this.ilLogLevelIcons.Images.SetKeyName(1, "ExSpecial");
            this.ilLogLevelIcons.Images.SetKeyName(2, "ExKnown");
            this.ilLogLevelIcons.Images.SetKeyName(3, "Error");
            this.ilLogLevelIcons.Images.SetKeyName(4, "Info");
            this.ilLogLevelIcons.Images.SetKeyName(5, "Detail");
            this.ilLogLevelIcons.Images.SetKeyName(6, "Diagnostic");
            // 
            // tsMain
            // 
            this.tsMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsMain.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnClose,
            this.btnSaveGridFormat,
            this.btnRestoreGridFormat,
            this.btnTextWrap,
            this.tsSeparator1,
            this.lblSearch,
            this.btnSearchPrevious,
            this.cbSearchFilter,
            this.btnSearchNext,
            this.tsSeparator2,
            this.btnLookupError,
            this.tsSeparator3,
            this.btnRefresh});
            this.tsMain.Location = new System.Drawing.Point(1, 1);
            this.tsMain.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.tsMain.Name = "tsMain";
            this.tsMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.tsMain.Size = new System.Drawing.Size(618, 31);
            this.tsMain.TabIndex = 0;
            this.tsMain.Text = "toolStrip1";
            // 
            // btnClose
            // 
            this.btnClose.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClose.Image = ((System.Drawing.Image)(resources.GetObject("btnClose.Image")));
            this.btnClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(28, 28);
            this.btnClose.ToolTipText = "Close Tab";
            this.btnClose.Click += new System.EventHandler(this.Tab_CloseClick);
            // 
            // btnSaveGridFormat
            // 
            this.btnSaveGridFormat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSaveGridFormat.Image = ((System.Drawing.Image)(resources.GetObject("btnSaveGridFormat.Image")));
            this.btnSaveGridFormat.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSaveGridFormat.Name = "btnSaveGridFormat";
            this.btnSaveGridFormat.Size = new System.Drawing.Size(28, 28);
            this.btnSaveGridFormat.ToolTipText = "Save Log Layout";
            this.btnSaveGridFormat.Click += new System.EventHandler(this.btnSaveGridFormat_Click);
            // 
            // btnRestoreGridFormat
            // 
            this.btnRestoreGridFormat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRestoreGridFormat.Image = ((System.Drawing.Image)(resources.GetObject("btnRestoreGridFormat.Image")));
            this.btnRestoreGridFormat.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRestoreGridFormat.Name = "btnRestoreGridFormat";
            this.btnRestoreGridFormat.Size = new System.Drawing.Size(28, 28);
            this.btnRestoreGridFormat.ToolTipText = "Restore Log Layout";
            this.btnRestoreGridFormat.Click += new System.EventHandler(this.btnRestoreGridFormat_Click);
            // 
            // btnTextWrap
            // 
            this.btnTextWrap.CheckOnClick = true;
            this.btnTextWrap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnTextWrap.Image = ((System.Drawing.Image)(resources.GetObject("btnTextWrap.Image")));
            this.btnTextWrap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTextWrap.Name = "btnTextWrap";
            this.btnTextWrap.Size = new System.Drawing.Size(28, 28);
            this.btnTextWrap.ToolTipText = "Text Wrap";
            this.btnTextWrap.CheckedChanged += new System.EventHandler(this.btnTextWrap_CheckedChanged);
            // 
            // tsSeparator1
            // 
            this.tsSeparator1.Name = "tsSeparator1";
            this.tsSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // lblSearch
            // 
            this.lblSearch.Name = "lblSearch";
            this.lblSearch.Size = new System.Drawing.Size(63, 28);
            this.lblSearch.Text = "Search for:";
            this.lblSearch.ToolTipText = "Search for Errors";
            // 
            // btnSearchPrevious
            // 
            this.btnSearchPrevious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSearchPrevious.Image = ((System.Drawing.Image)(resources.GetObject("btnSearchPrevious.Image")));
            this.btnSearchPrevious.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnSearchPrevious.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSearchPrevious.Name = "btnSearchPrevious";
            this.btnSearchPrevious.Size = new System.Drawing.Size(23, 28);
            this.btnSearchPrevious.Text = "toolStripButton1";
            this.btnSearchPrevious.ToolTipText = "Search Previous";
            this.btnSearchPrevious.Click += new System.EventHandler(this.btnSearchPrevious_Click);
            // 
            // cbSearchFilter
            // 
            this.cbSearchFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSearchFilter.Name = "cbSearchFilter";
            this.cbSearchFilter.Size = new System.Drawing.Size(75, 31);
            // 
            // btnSearchNext
            // 
            this.btnSearchNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSearchNext.Image = ((System.Drawing.Image)(resources.GetObject("btnSearchNext.Image")));
            this.btnSearchNext.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnSearchNext.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSearchNext.Name = "btnSearchNext";
            this.btnSearchNext.Size = new System.Drawing.Size(23, 28);
            this.btnSearchNext.Text = "toolStripButton1";
            this.btnSearchNext.ToolTipText = "Search Next";
            this.btnSearchNext.Click += new System.EventHandler(this.btnSearchNext_Click);
            // 
            // tsSeparator2
            // 
            this.tsSeparator2.Name = "tsSeparator2";
            this.tsSeparator2.Size = new System.Drawing.Size(6, 31);
            // 
            // btnLookupError
            // 
            this.btnLookupError.Image = ((System.Drawing.Image)(resources.GetObject("btnLookupError.Image")));
            this.btnLookupError.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLookupError.Name = "btnLookupError";
            this.btnLookupError.Size = new System.Drawing.Size(141, 28);
            this.btnLookupError.Text = "Lookup Error Online";
            this.btnLookupError.Click += new System.EventHandler(this.btnLookupError_Click);
            // 
            // tsSeparator3
            // 
            this.tsSeparator3.Name = "tsSeparator3";
            this.tsSeparator3.Size = new System.Drawing.Size(6, 31);
            this.tsSeparator3.Visible = false;
            // 
            // btnRefresh
            // 
            this.btnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btnRefresh.Image")));
            this.btnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(28, 28);
            this.btnRefresh.Text = "toolStripButton1";
            this.btnRefresh.ToolTipText = "Refresh Display";
            this.btnRefresh.Visible = false;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // dgvLogControl
            // 
            this.dgvLogControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvLogControl.Location = new System.Drawing.Point(1, 32);
            this.dgvLogControl.MainView = this.dgvLogView;
            this.dgvLogControl.Name = "dgvLogControl";
            this.dgvLogControl.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repText,
            this.repMemo,
            this.repPicture,
            this.repCheck});
            this.dgvLogControl.Size = new System.Drawing.Size(618, 331);
            this.dgvLogControl.TabIndex = 1;
            this.dgvLogControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.dgvLogView});
            // 
            // dgvLogView
            // 
            this.dgvLogView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.clmCounter,
            this.clmIcon,
            this.clmLevel,
            this.clmDateTime,
            this.clmThreadID,
            this.clmMessage,
            this.clmButton});
            this.dgvLogView.GridControl = this.dgvLogControl;
            this.dgvLogView.Name = "dgvLogView";
            this.dgvLogView.OptionsCustomization.AllowColumnMoving = false;
            this.dgvLogView.OptionsCustomization.AllowGroup = false;
            this.dgvLogView.OptionsCustomization.AllowSort = false;
            this.dgvLogView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.dgvLogView.OptionsView.RowAutoHeight = true;
            this.dgvLogView.OptionsView.ShowGroupPanel = false;
            this.dgvLogView.OptionsView.ShowIndicator = false;
            this.dgvLogView.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(this.dgvLogView_CustomUnboundColumnData);
            this.dgvLogView.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.dgvLogView_FocusedRowChanged);
            this.dgvLogView.CustomRowCellEdit += new DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventHandler(this.dgvLogView_CustomRowCellEdit);
            this.dgvLogView.ShowGridMenu += new DevExpress.XtraGrid.Views.Grid.GridMenuEventHandler(this.dgvLogView_ShowGridMenu);
            this.dgvLogView.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.dgvLogView_RowStyle);
            // 
            // clmCounter
            // 
            this.clmCounter.AppearanceCell.Options.UseTextOptions = true;
            this.clmCounter.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmCounter.AppearanceHeader.Options.UseTextOptions = true;
            this.clmCounter.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmCounter.Caption = "#";
            this.clmCounter.FieldName = "LogLineCntr";
            this.clmCounter.Name = "clmCounter";
            this.clmCounter.OptionsColumn.AllowEdit = false;
            this.clmCounter.OptionsColumn.AllowFocus = false;
            this.clmCounter.OptionsColumn.FixedWidth = true;
            this.clmCounter.OptionsFilter.AllowAutoFilter = false;
            this.clmCounter.OptionsFilter.AllowFilter = false;
            this.clmCounter.Visible = true;
            this.clmCounter.VisibleIndex = 0;
            this.clmCounter.Width = 38;
            // 
            // clmIcon
            // 
            this.clmIcon.AppearanceCell.Options.UseTextOptions = true;
            this.clmIcon.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmIcon.AppearanceHeader.Options.UseTextOptions = true;
            this.clmIcon.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmIcon.Caption = "!";
            this.clmIcon.ColumnEdit = this.repPicture;
            this.clmIcon.FieldName = "clmIcon";
            this.clmIcon.Name = "clmIcon";
            this.clmIcon.OptionsColumn.AllowEdit = false;
            this.clmIcon.OptionsColumn.AllowFocus = false;
            this.clmIcon.OptionsColumn.AllowSize = false;
            this.clmIcon.OptionsColumn.FixedWidth = true;
            this.clmIcon.OptionsFilter.AllowAutoFilter = false;
            this.clmIcon.OptionsFilter.AllowFilter = false;
            this.clmIcon.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.clmIcon.Visible = true;
            this.clmIcon.VisibleIndex = 1;
            this.clmIcon.Width = 22;
            // 
            // repPicture
            // 
            this.repPicture.Name = "repPicture";
            // 
            // clmLevel
            // 
            this.clmLevel.AppearanceCell.Options.UseTextOptions = true;
            this.clmLevel.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmLevel.AppearanceHeader.Options.UseTextOptions = true;
            this.clmLevel.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmLevel.Caption = "Level";
            this.clmLevel.FieldName = "LogLevel";
            this.clmLevel.Name = "clmLevel";
            this.clmLevel.OptionsColumn.AllowEdit = false;
            this.clmLevel.OptionsColumn.AllowFocus = false;
            this.clmLevel.OptionsColumn.FixedWidth = true;
            this.clmLevel.Visible = true;
            this.clmLevel.VisibleIndex = 2;
            this.clmLevel.Width = 57;
            // 
            // clmDateTime
            // 
            this.clmDateTime.AppearanceCell.Options.UseTextOptions = true;
            this.clmDateTime.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmDateTime.AppearanceHeader.Options.UseTextOptions = true;
            this.clmDateTime.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmDateTime.Caption = "Date/Time";
            this.clmDateTime.FieldName = "LogDateTime";
            this.clmDateTime.Name = "clmDateTime";
            this.clmDateTime.OptionsColumn.AllowEdit = false;
            this.clmDateTime.OptionsColumn.AllowFocus = false;
            this.clmDateTime.OptionsColumn.FixedWidth = true;
            this.clmDateTime.OptionsFilter.AllowAutoFilter = false;
            this.clmDateTime.OptionsFilter.AllowFilter = false;
            this.clmDateTime.Visible = true;
            this.clmDateTime.VisibleIndex = 3;
            this.clmDateTime.Width = 136;
            // 
            // clmThreadID
            // 
            this.clmThreadID.AppearanceCell.Options.UseTextOptions = true;
            this.clmThreadID.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmThreadID.AppearanceHeader.Options.UseTextOptions = true;
            this.clmThreadID.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmThreadID.Caption = "TID";
            this.clmThreadID.FieldName = "LogTID";
            this.clmThreadID.Name = "clmThreadID";
            this.clmThreadID.OptionsColumn.AllowEdit = false;
            this.clmThreadID.OptionsColumn.AllowFocus = false;
            this.clmThreadID.OptionsColumn.FixedWidth = true;
            this.clmThreadID.Visible = true;
            this.clmThreadID.VisibleIndex = 4;
            this.clmThreadID.Width = 55;
            // 
            // clmMessage
            // 
            this.clmMessage.AppearanceHeader.Options.UseTextOptions = true;
            this.clmMessage.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.clmMessage.Caption = "Message";
            this.clmMessage.ColumnEdit = this.repText;
            this.clmMessage.FieldName = "LogMsg";
            this.clmMessage.Name = "clmMessage";
            this.clmMessage.OptionsColumn.AllowEdit = false;
            this.clmMessage.OptionsColumn.AllowFocus = false;
            this.clmMessage.OptionsColumn.AllowSize = false;
            this.clmMessage.OptionsFilter.AllowAutoFilter = false;
            this.clmMessage.OptionsFilter.AllowFilter = false;
            this.clmMessage.Visible = true;
            this.clmMessage.VisibleIndex = 5;
            this.clmMessage.Width = 274;
            // 
            // repText
            // 
            this.repText.AutoHeight = false;
            this.repText.Name = "repText";
            // 
            // clmButton
            // 
            this.clmButton.ColumnEdit = this.repCheck;
            this.clmButton.FieldName = "clmButton";
            this.clmButton.Name = "clmButton";
            this.clmButton.OptionsColumn.AllowSize = false;
            this.clmButton.OptionsColumn.FixedWidth = true;
            this.clmButton.OptionsColumn.ShowCaption = false;
            this.clmButton.OptionsColumn.TabStop = false;
            this.clmButton.OptionsFilter.AllowAutoFilter = false;
            this.clmButton.OptionsFilter.AllowFilter = false;
            this.clmButton.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.clmButton.Visible = true;
            this.clmButton.VisibleIndex = 6;
            this.clmButton.Width = 22;
            // 
            // repCheck
            // 
            this.repCheck.AutoWidth = true;
            this.repCheck.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Style16;
            this.repCheck.Name = "repCheck";
            this.repCheck.PictureChecked = global::EVVELOR.Properties.Resources.view_collapse;
            this.repCheck.PictureGrayed = ((System.Drawing.Image)(resources.GetObject("repCheck.PictureGrayed")));
            this.repCheck.PictureUnchecked = global::EVVELOR.Properties.Resources.view_expand;
            this.repCheck.EditValueChanged += new System.EventHandler(this.repositoryItemCheckEdit1_EditValueChanged);
            // 
            // repMemo
            // 
            this.repMemo.Name = "repMemo";
            // 
            // ilTextWrap
            // 
            // Mono can neither read nor write an ImageListStreamer, so the images come as one strip.
            this.ilTextWrap.Images.AddStrip((System.Drawing.Image)(resources.GetObject("ilTextWrap.ImageStream")));
            this.ilTextWrap.TransparentColor = System.Drawing.Color.Transparent;
            this.ilTextWrap.Images.SetKeyName(0, "TextWrap");
            this.ilTextWrap.Images.SetKeyName(1, "TextUnwrap");
            // 
            // cmGridRowMenu
            // 
            this.cmGridRowMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miCopyLine,
            this.miCopyMsg,
            this.miLookup,
            this.clearAllLogsToolStripMenuItem});
            this.cmGridRowMenu.Name = "cmGridRowMenu";
            this.cmGridRowMenu.Size = new System.Drawing.Size(181, 92);
            this.cmGridRowMenu.Opening += new System.ComponentModel.CancelEventHandler(this.cmGridRowMenu_Opening);
            // 
            // miCopyLine
            // 
            this.miCopyLine.Image = ((System.Drawing.Image)(resources.GetObject("miCopyLine.Image")));
            this.miCopyLine.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.miCopyLine.Name = "miCopyLine";
            this.miCopyLine.Size = new System.Drawing.Size(180, 22);
            this.miCopyLine.Text = "Copy Line";
            this.miCopyLine.Click += new System.EventHandler(this.miCopyLine_Click);
            // 
            // miCopyMsg
            // 
            this.miCopyMsg.Image = ((System.Drawing.Image)(resources.GetObject("miCopyMsg.Image")));
            this.miCopyMsg.Name = "miCopyMsg";
            this.miCopyMsg.Size = new System.Drawing.Size(180, 22);
            this.miCopyMsg.Text = "Copy Message";
            this.miCopyMsg.Click += new System.EventHandler(this.miCopyMsg_Click);
            // 
            // miLookup
            // 
            this.miLookup.Image = ((System.Drawing.Image)(resources.GetObject("miLookup.Image")));
            this.miLookup.Name = "miLookup";
            this.miLookup.Size = new System.Drawing.Size(180, 22);
            this.miLookup.Text = "Lookup Error Online";
            this.miLookup.Click += new System.EventHandler(this.miLookup_Click);
            // 
            // clearAllLogsToolStripMenuItem
            // 
            this.clearAllLogsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("clearAllLogsToolStripMenuItem.Image")));
            this.clearAllLogsToolStripMenuItem.Name = "clearAllLogsToolStripMenuItem";
            this.clearAllLogsToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.clearAllLogsToolStripMenuItem.Text = "Clear All Logs";
            this.clearAllLogsToolStripMenuItem.Click += new System.EventHandler(this.clearAllLogsToolStripMenuItem_Click);
            // 
            // ucLogTabPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.dgvLogControl);
            this.Controls.Add(this.tsMain);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ucLogTabPage";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(620, 364);
            this.tsMain.ResumeLayout(false);
            this.tsMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvLogControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvLogView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repText)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repCheck)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repMemo)).EndInit();
            this.cmGridRowMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public ucLogTabPage()
        {
        }

        public ucLogTabPage(StartArgs_LogWrapper startArgs)
        {
            InitializeComponent();

            m_startArgs = startArgs;
            mIsTextWrapChecked = true;
            m_CurrTdLogOffset = 0;
            m_listBrws = new List<CLogBrowserDS>();
            m_oRegistry = new RegistryHashStore(Constants.RegistryPaths.CurrentUserRoot, @"Software\Jalmerix\Log Browser", true);

            LoadFormatInfo();
        }

        [Browsable(true),
         Category("Configuration"),
         Description("Event raised to Close Tab Page")]
        public event CloseWDTabPageHandler Event_WDTabPageClose;

        [Browsable(true),
         Category("Configuration"),
         Description("Event raised to get Refreshed data of Todays Log")]
        public event TP_RefreshTodaysLogHandler Event_TP_RefreshTodaysLog;

        public event MethodInvoker Event_ClearAllLogs;

        public void SetCloseTab(bool closeTab)
        {
            btnClose.Enabled = closeTab;
            btnClose.ToolTipText = (closeTab) ? "Close Tab" : "";
        }

        public void ShowRefreshBtn()
        {
            btnRefresh.Visible = true;
            tsSeparator3.Visible = true;
        }

        public WelbeTix SetData(string inputData)
        {
            WelbeTix retVal = WelbeTix.WD_FAIL; 
            try
            {
                string[] SearchFilters = null;
                if (cbSearchFilter.Items.Count > 0)
                {
                    SearchFilters = new string[cbSearchFilter.Items.Count];
                    cbSearchFilter.Items.CopyTo(SearchFilters, 0);
                }

                //Process Log File
                frmWorkerThread workerThread = new frmWorkerThread(WorkType.ANALYZE_LOG_FILE, inputData, m_listBrws, SearchFilters);

                DialogResult dres = workerThread.ShowDialog();
                if (dres == DialogResult.OK)
                {
                    m_listBrws.Clear();
                    m_listBrws.AddRange(workerThread.AnalyzeLogBuffer);
                    dgvLogControl.BeginUpdate();
                    dgvLogControl.DataSource = m_listBrws;

                    foreach (CLogBrowserDS logRow in m_listBrws)
                    {
                        if (logRow.Multiline)
                        {
                            mIsTextWrapChecked = false;
                            break;
                        }
                    }

                    if (mIsTextWrapChecked)
                    {
                        dgvLogView.Columns[clmButton.FieldName].Visible = false;
                    }
                
                    dgvLogControl.EndUpdate();

                    //Update Tab Page size
                    m_CurrTdLogOffset = m_CurrTdLogOffset + workerThread.LogFileSz;

                    //Update Search Filters
                    cbSearchFilter.BeginUpdate();
                    cbSearchFilter.Items.Clear();
                    if (workerThread.SearchErrorOptions.Length > 0)
                    {
                        foreach (string filter in workerThread.SearchErrorOptions)
                        {
                            cbSearchFilter.Items.Add(filter);
                        }
                        cbSearchFilter.SelectedIndex = 0;
                        cbSearchFilter.Enabled = true;
                        btnSearchNext.Enabled = true;
                        btnSearchPrevious.Enabled = true;
                    }
                    else
                    {
                        cbSearchFilter.Enabled = false;
                        btnSearchNext.Enabled = false;
                        btnSearchPrevious.Enabled = false;
                    }
                    cbSearchFilter.EndUpdate();
                    retVal = WelbeTix.S_OK;
                }
                else if (dres == DialogResult.Abort)
                {
                    retVal = WelbeTix.EVVELOR_LOG_PARSE_FAIL; 
                    CMbx.MbxErr("Error occured while processing the Log File." + 
                        "\n\rLog file might be of an invalid format.");
                }
                else
                {
                    retVal = WelbeTix.EVVELOR_LOG_PARSE_FAIL;
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
                retVal = WelbeTix.EVVELOR_LOG_PARSE_FAIL;
            }

            return retVal;
        }

        private void Tab_CloseClick(object sender, EventArgs e)
        {
            Event_WDTabPageClose(this, e);
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            Event_TP_RefreshTodaysLog(this, m_CurrTdLogOffset);
        }

        bool isValidLogLevel(string LogLevel)
        {
            bool retVal = false;
            try
            {
                if (LogLevel.Equals(WDLogLevel.Terminate.ToString()) ||
                    LogLevel.Equals(WDLogLevel.ExKnown.ToString()) ||
                    LogLevel.Equals(WDLogLevel.ExSpecial.ToString()))
                {
                    retVal = true;
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
                retVal = false;
            }
            return retVal;
        }

        private void btnLookupError_Click(object sender, EventArgs e)
        {
            SendErrorToServer();
        }

        private void SendErrorToServer()
        {
            try
            {
                StringBuilder strbErr = new StringBuilder();
                int rowBeginHandle = 0;
                int rowEndHandle = 0;


                int[] selrows = dgvLogView.GetSelectedRows();
                
                //1. First find the data from currently selected row
                int selIndex = dgvLogView.GetDataSourceRowIndex(selrows[0]);
                rowBeginHandle = selIndex;

                for (int i = selIndex; i > 0; i--)
                {
                    if (isValidLogLevel(m_listBrws[i].LogLevel))
                        rowBeginHandle = i;
                    else
                        break;
                }

                rowEndHandle = selIndex;
                for (int i = selIndex; i < m_listBrws.Count; i++)
                {
                    if (isValidLogLevel(m_listBrws[i].LogLevel))
                        rowEndHandle = i;
                    else
                        break;
                }


                for (int i = rowBeginHandle; i <= rowEndHandle; i++)
                {
                    strbErr.Append(m_listBrws[i].LogMsg);
                    strbErr.Append("\r\n----------##########----------\r\n");
                }


                if (strbErr.Length > 0)
                {
                    CUIUtils.SendErrorReportToServer(strbErr.ToString(),
                                                m_startArgs.proxy,
                                                m_startArgs.proxyOrNull,
                                                m_startArgs.proxyPort);
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void btnSearchNext_Click(object sender, EventArgs e)
        {
            SearchError(true);
        }

        private void btnSearchPrevious_Click(object sender, EventArgs e)
        {
            SearchError(false);
        }

        private void SearchError(bool isNext)
        {
            try
            {
                int rowHandle = -1;
                int[] selrows = dgvLogView.GetSelectedRows();
                if (selrows.Length == 1)
                {
                    rowHandle = dgvLogView.GetRowHandle(selrows[0]);
                }
                else
                {
                    return;
                }


                frmWorkerThread workerThread = new frmWorkerThread(WorkType.SEARCH_FOR_KEYWORD, m_listBrws,
                                 cbSearchFilter.Items[cbSearchFilter.SelectedIndex].ToString(), rowHandle, isNext);

                DialogResult dres = workerThread.ShowDialog();
                if (dres == DialogResult.OK)
                {
                    dgvLogView.SelectRow(workerThread.GotoLogLine);
                    dgvLogView.FocusedRowHandle = workerThread.GotoLogLine;
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void dgvLogView_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            try
            {
                if (e.Column == clmIcon && e.IsGetData)
                {
                    GridView view = sender as GridView;
                    string fieldValue = (string)view.GetRowCellValue(e.RowHandle, clmLevel.FieldName);
                    if (ilLogLevelIcons.Images.ContainsKey(fieldValue))
                    {
                        e.Value = ilLogLevelIcons.Images[fieldValue];
                    }
                }
                else if (e.Column == clmButton)
                {
                    GridView view = dgvLogControl.MainView as GridView;
                    if (m_listBrws[e.ListSourceRowIndex].Multiline)
                    {
                        if (e.IsGetData)
                        {
                            //Show current expanded status
                            e.Value = m_listBrws[e.ListSourceRowIndex].Expanded;
                        }
                        else if (e.IsSetData)
                        {
                            //Change expanded state to the state set by checkbutton
                            m_listBrws[e.ListSourceRowIndex].Expanded = (bool)e.Value;
                        }
                    }
                    else
                    {
                        e.Value = null;
                    }
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void dgvLogView_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            try
            {
                //Change editor for a specific column based on TextWrap enable/disable
                if (e.Column.FieldName.Equals(clmCounter.FieldName) ||
                    e.Column.FieldName.Equals(clmLevel.FieldName) ||
                    e.Column.FieldName.Equals(clmDateTime.FieldName) ||
                    e.Column.FieldName.Equals(clmThreadID.FieldName) ||
                    e.Column.FieldName.Equals(clmMessage.FieldName))
                {
                    if (btnTextWrap.Checked)
                    {
                        e.RepositoryItem = repMemo;
                    }
                    else
                    {
                        e.RepositoryItem = repText;
                    }
                }

                //Set Editor for message column based on the expanded state of the row
                if (e.Column.FieldName.Equals(clmMessage.FieldName))
                {
                    if (btnTextWrap.Checked)
                    {
                        e.RepositoryItem = repMemo;
                    }
                    else if (m_listBrws[e.RowHandle].Multiline)
                    {
                        if (m_listBrws[e.RowHandle].Expanded)
                        {
                            e.RepositoryItem = repMemo;
                        }
                        else
                        {
                            e.RepositoryItem = repText;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void repositoryItemCheckEdit1_EditValueChanged(object sender, System.EventArgs e)
        {
            //Post the changes to grid so that changes are sent to event handler OnCustomUnboundData
            dgvLogView.PostEditor();
        }

        private void dgvLogView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            try
            {
                if (isErrorLogEntry())
                {
                    btnLookupError.Enabled = true;
                }
                else
                {
                    btnLookupError.Enabled = false;
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private bool isErrorLogEntry()
        {
            bool retVal = false;
            try
            {
                int[] selrows = dgvLogView.GetSelectedRows();
                if (selrows.Length > 0)
                {
                    string LogLevel = (string)dgvLogView.GetRowCellValue(selrows[0], clmLevel);
                    retVal = isValidLogLevel(LogLevel);
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
                retVal = false;
            }
            return retVal;
        }

        private void dgvLogView_RowStyle(object sender, RowStyleEventArgs e)
        {
            try
            {
                if (e.RowHandle > -1)
                {
                    GridView view = sender as GridView;
                    string fieldValue = (string)view.GetRowCellValue(e.RowHandle, clmLevel.FieldName);
                    if (fieldValue.Equals(WDLogLevel.Terminate.ToString()))
                    {
                        e.Appearance.BackColor = ErrorBG;
                        e.Appearance.ForeColor = ErrorFG;
                    }
                    else if (fieldValue.Equals(WDLogLevel.ExKnown.ToString()))
                    {
                        e.Appearance.BackColor = ExKnownBG;
                        e.Appearance.ForeColor = ExKnownFG;
                    }
                    else if (fieldValue.Equals(WDLogLevel.ExSpecial.ToString()))
                    {
                        e.Appearance.BackColor = ExSpecialBG;
                        e.Appearance.ForeColor = ExSpecialFG;
                    }
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void LoadFormatInfo()
        {
            try
            {
                m_oRegistry.GetHashInts(out formatinfo);
                if (formatinfo != null && formatinfo.Count > 0)
                {
                    RestoreGridLayout();
                }
                else
                {
                    SaveGridLayout();
                }

            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void SaveGridLayout()
        {
            try
            {
                if (formatinfo != null)
                {
                    formatinfo.Clear();
                }
                else
                {
                    formatinfo = new WD_HASH_SI();
                }
                 formatinfo.Add(clmCounter.FieldName, clmCounter.Width);
                 formatinfo.Add(clmLevel.FieldName, clmLevel.Width);
                 formatinfo.Add(clmDateTime.FieldName, clmDateTime.Width);
                 formatinfo.Add(clmThreadID.FieldName, clmThreadID.Width);

                m_oRegistry.SetHashInts(formatinfo);
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void RestoreGridLayout()
        {
            try
            {
                m_oRegistry.GetHashInts(out formatinfo);
                if (formatinfo != null && formatinfo.Count > 0)
                {
                    dgvLogControl.SuspendLayout();
                    clmCounter.Width = formatinfo[clmCounter.FieldName];
                    clmLevel.Width = formatinfo[clmLevel.FieldName];
                    clmDateTime.Width = formatinfo[clmDateTime.FieldName];
                    clmThreadID.Width = formatinfo[clmThreadID.FieldName];
                    dgvLogControl.ResumeLayout(true);
                    dgvLogControl.MainView.LayoutChanged();
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void btnSaveGridFormat_Click(object sender, EventArgs e)
        {
            SaveGridLayout();
        }

        private void btnRestoreGridFormat_Click(object sender, EventArgs e)
        {
            RestoreGridLayout();
        }

        private void btnTextWrap_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                btnTextWrap.Image = (btnTextWrap.Checked) ? ilTextWrap.Images[1] : ilTextWrap.Images[0];

                clmButton.Visible = (mIsTextWrapChecked) ? false : (btnTextWrap.Checked) ? false : true;
                dgvLogControl.MainView.LayoutChanged();
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void dgvLogView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            try
            {
                GridView view = sender as GridView;
                GridHitInfo hitInfo = view.CalcHitInfo(e.Point);
                if (hitInfo.InRow)
                {
                    view.FocusedRowHandle = hitInfo.RowHandle;
                    cmGridRowMenu.Show(view.GridControl, e.Point);
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void cmGridRowMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Clearing is offered where the options or administrator rights allow it, on the
                // tab that passes the request on (today's log).
                clearAllLogsToolStripMenuItem.Visible = m_startArgs.allowClear && Event_ClearAllLogs != null;
                if (isErrorLogEntry())
                {
                    miLookup.Enabled = true;
                }
                else
                {
                    miLookup.Enabled = false;
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void miCopyLine_Click(object sender, EventArgs e)
        {
            CopyToClipboard(false);
        }

        private void miCopyMsg_Click(object sender, EventArgs e)
        {
            CopyToClipboard(true);
        }

        private void CopyToClipboard(bool isCopyMsgOnly)
        {
            try
            {
                int[] selrows = dgvLogView.GetSelectedRows();
                if (selrows.Length > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    int rowBeginHandle = dgvLogView.GetDataSourceRowIndex(selrows[0]);
                    if (isCopyMsgOnly)
                    {
                        sb.Append(m_listBrws[rowBeginHandle].LogMsg);
                    }
                    else
                    {
                        sb.AppendFormat("Level:\r\n{0}\r\nDate Time:\r\n{1}\r\nTID:\r\n{2}\r\nMessage:\r\n{3}\r\n",
                        m_listBrws[rowBeginHandle].LogLevel,
                        m_listBrws[rowBeginHandle].LogDateTime,
                        m_listBrws[rowBeginHandle].LogTID,
                        m_listBrws[rowBeginHandle].LogMsg
                        );
                    }
                    Clipboard.SetDataObject(sb.ToString(), true);
                }
            }
            catch (Exception exc)
            {
                FileLogger.LogException(exc);
            }
        }

        private void miLookup_Click(object sender, EventArgs e)
        {
            SendErrorToServer();
        }

        private void clearAllLogsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Event_ClearAllLogs.Invoke();
        }

        private DerivedToolStrip tsMain;
        private System.Windows.Forms.ToolStripComboBox cbSearchFilter;
        private System.Windows.Forms.ToolStripButton btnClose;
        private System.Windows.Forms.ToolStripButton btnLookupError;
        private System.Windows.Forms.ToolStripButton btnRefresh;
        private System.Windows.Forms.ToolStripSeparator tsSeparator2;
        private System.Windows.Forms.ImageList ilLogLevelIcons;
        private System.Windows.Forms.ToolStripSeparator tsSeparator1;
        private System.Windows.Forms.ToolStripLabel lblSearch;
        private System.Windows.Forms.ToolStripButton btnSearchPrevious;
        private System.Windows.Forms.ToolStripButton btnSearchNext;
        private DevExpress.XtraGrid.GridControl dgvLogControl;
        private DevExpress.XtraGrid.Views.Grid.GridView dgvLogView;
        private DevExpress.XtraGrid.Columns.GridColumn clmCounter;
        private DevExpress.XtraGrid.Columns.GridColumn clmIcon;
        private DevExpress.XtraGrid.Columns.GridColumn clmLevel;
        private DevExpress.XtraGrid.Columns.GridColumn clmDateTime;
        private DevExpress.XtraGrid.Columns.GridColumn clmThreadID;
        private DevExpress.XtraGrid.Columns.GridColumn clmMessage;
        private DevExpress.XtraEditors.Repository.RepositoryItemPictureEdit repPicture;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repText;
        private DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit repMemo;
        private DevExpress.XtraGrid.Columns.GridColumn clmButton;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repCheck;
        private System.Windows.Forms.ToolStripButton btnRestoreGridFormat;
        private System.Windows.Forms.ToolStripButton btnSaveGridFormat;
        private System.Windows.Forms.ToolStripSeparator tsSeparator3;
        private System.Windows.Forms.ToolStripButton btnTextWrap;
        private System.Windows.Forms.ImageList ilTextWrap;
        private System.Windows.Forms.ContextMenuStrip cmGridRowMenu;
        private System.Windows.Forms.ToolStripMenuItem miCopyMsg;
        private System.Windows.Forms.ToolStripMenuItem miLookup;
        private System.Windows.Forms.ToolStripMenuItem miCopyLine;
        private System.Windows.Forms.ToolStripMenuItem clearAllLogsToolStripMenuItem;
    }
}
