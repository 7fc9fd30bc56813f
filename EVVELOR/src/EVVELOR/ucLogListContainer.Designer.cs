namespace EVVELOR
{
    partial class ucLogListContainer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private tlpLogList tlpListToday;
        private tlpLogList tlpListLastWeek;
        private tlpLogList tlpListTwoWeeks;
        private tlpLogList tlpListThreeWeeks;
        private tlpLogList tlpListFourWeeks;
        private tlpLogList tlpListLastMonth;
        private tlpLogList tlpListTwoMonths;
        private tlpLogList tlpListThreeMonths;
        private tlpLogList tlpListOlder;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucLogListContainer));
            this.ilBtnArrows = new System.Windows.Forms.ImageList(this.components);
            this.tlpLogListings = new EVVELOR.DerivedTLP();
            this.tlpSortingBtns = new EVVELOR.DerivedTLP();
            this.lblSortingType = new System.Windows.Forms.Label();
            this.lblSorting = new System.Windows.Forms.Label();
            this.tlpSortingBtns.SuspendLayout();
            this.SuspendLayout();
            // 
            // ilBtnArrows
            // 
            // Mono can neither read nor write an ImageListStreamer, so the images come as one strip.
            this.ilBtnArrows.Images.AddStrip((System.Drawing.Image)(resources.GetObject("ilBtnArrows.ImageStream")));
            this.ilBtnArrows.TransparentColor = System.Drawing.Color.Transparent;
            this.ilBtnArrows.Images.SetKeyName(0, "Sorting_DownArrow_2.png");
            this.ilBtnArrows.Images.SetKeyName(1, "Sorting_UpArrow_2.png");
            // 
            // tlpLogListings
            // 
            this.tlpLogListings.AutoScroll = true;
            this.tlpLogListings.BackColor = System.Drawing.Color.White;
            this.tlpLogListings.ColumnCount = 1;
            this.tlpLogListings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpLogListings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpLogListings.Location = new System.Drawing.Point(0, 21);
            this.tlpLogListings.Margin = new System.Windows.Forms.Padding(0);
            this.tlpLogListings.Name = "tlpLogListings";
            this.tlpLogListings.RowCount = 9;
            this.tlpLogListings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpLogListings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpLogListings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpLogListings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpLogListings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpLogListings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpLogListings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpLogListings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpLogListings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpLogListings.Size = new System.Drawing.Size(257, 291);
            this.tlpLogListings.TabIndex = 2;
            // 
            // tlpSortingBtns
            // 
            this.tlpSortingBtns.BackColor = System.Drawing.SystemColors.Control;
            this.tlpSortingBtns.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
            this.tlpSortingBtns.ColumnCount = 2;
            this.tlpSortingBtns.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpSortingBtns.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpSortingBtns.Controls.Add(this.lblSortingType, 0, 0);
            this.tlpSortingBtns.Controls.Add(this.lblSorting, 1, 0);
            this.tlpSortingBtns.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlpSortingBtns.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
            this.tlpSortingBtns.Location = new System.Drawing.Point(0, 0);
            this.tlpSortingBtns.Margin = new System.Windows.Forms.Padding(0);
            this.tlpSortingBtns.Name = "tlpSortingBtns";
            this.tlpSortingBtns.RowCount = 1;
            this.tlpSortingBtns.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpSortingBtns.Size = new System.Drawing.Size(257, 21);
            this.tlpSortingBtns.TabIndex = 1;
            // 
            // lblSortingType
            // 
            this.lblSortingType.AutoSize = true;
            this.lblSortingType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSortingType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSortingType.Location = new System.Drawing.Point(4, 4);
            this.lblSortingType.Margin = new System.Windows.Forms.Padding(3);
            this.lblSortingType.Name = "lblSortingType";
            this.lblSortingType.Size = new System.Drawing.Size(111, 13);
            this.lblSortingType.TabIndex = 2;
            this.lblSortingType.Text = "Arranged By: Date";
            this.lblSortingType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblSorting
            // 
            this.lblSorting.AutoSize = true;
            this.lblSorting.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblSorting.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSorting.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblSorting.ImageIndex = 0;
            this.lblSorting.ImageList = this.ilBtnArrows;
            this.lblSorting.Location = new System.Drawing.Point(122, 1);
            this.lblSorting.Name = "lblSorting";
            this.lblSorting.Size = new System.Drawing.Size(131, 19);
            this.lblSorting.TabIndex = 3;
            this.lblSorting.Text = "Newest on top";
            this.lblSorting.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblSorting.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lblSorting_MouseDown);
            // 
            // ucLogListContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tlpLogListings);
            this.Controls.Add(this.tlpSortingBtns);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ucLogListContainer";
            this.Size = new System.Drawing.Size(257, 312);
            this.Resize += new System.EventHandler(this.ucLogListContainer_Resize);
            this.tlpSortingBtns.ResumeLayout(false);
            this.tlpSortingBtns.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ImageList ilBtnArrows;
        private DerivedTLP tlpLogListings;
        private DerivedTLP tlpSortingBtns;
        private System.Windows.Forms.Label lblSortingType;
        private System.Windows.Forms.Label lblSorting;
    }
}
