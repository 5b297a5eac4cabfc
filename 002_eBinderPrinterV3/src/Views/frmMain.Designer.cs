namespace eBinderPrinterV3.Views
{
    partial class frmMain
    {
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.picUser = new System.Windows.Forms.PictureBox();
            this.lblUser = new System.Windows.Forms.Label();
            this.grpDestination = new System.Windows.Forms.GroupBox();
            this.lblTeam = new System.Windows.Forms.Label();
            this.cboTeams = new System.Windows.Forms.ComboBox();
            this.tvContainers = new System.Windows.Forms.TreeView();
            this.lblDestination = new System.Windows.Forms.Label();
            this.grpQueue = new System.Windows.Forms.GroupBox();
            this.lvQueue = new System.Windows.Forms.ListView();
            this.colTitle = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colPHI = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.cboActions = new System.Windows.Forms.ComboBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.picSpinner = new System.Windows.Forms.PictureBox();
            this.btnUpload = new eBinderPrinterV3.CustomControls.StyledButton();
            this.picInfo = new System.Windows.Forms.PictureBox();
            this.lblMessage = new System.Windows.Forms.Label();
            this.tmrSpinner = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.picUser)).BeginInit();
            this.grpDestination.SuspendLayout();
            this.grpQueue.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSpinner)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // picUser
            // 
            this.picUser.Image = global::eBinderPrinterV3.Properties.Resources.user_lock;
            this.picUser.Location = new System.Drawing.Point(12, 12);
            this.picUser.Name = "picUser";
            this.picUser.Size = new System.Drawing.Size(16, 16);
            this.picUser.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picUser.TabIndex = 0;
            this.picUser.TabStop = false;
            // 
            // lblUser
            // 
            this.lblUser.AutoSize = true;
            this.lblUser.Location = new System.Drawing.Point(34, 13);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(70, 13);
            this.lblUser.TabIndex = 1;
            this.lblUser.Text = "Signed in as";
            // 
            // grpDestination
            // 
            this.grpDestination.Controls.Add(this.lblTeam);
            this.grpDestination.Controls.Add(this.cboTeams);
            this.grpDestination.Controls.Add(this.tvContainers);
            this.grpDestination.Controls.Add(this.lblDestination);
            this.grpDestination.Location = new System.Drawing.Point(12, 40);
            this.grpDestination.Name = "grpDestination";
            this.grpDestination.Size = new System.Drawing.Size(596, 225);
            this.grpDestination.TabIndex = 2;
            this.grpDestination.TabStop = false;
            this.grpDestination.Text = "Destination";
            // 
            // lblTeam
            // 
            this.lblTeam.AutoSize = true;
            this.lblTeam.Location = new System.Drawing.Point(10, 24);
            this.lblTeam.Name = "lblTeam";
            this.lblTeam.Size = new System.Drawing.Size(37, 13);
            this.lblTeam.TabIndex = 0;
            this.lblTeam.Text = "Team:";
            // 
            // cboTeams
            // 
            this.cboTeams.DisplayMember = "Name";
            this.cboTeams.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTeams.FormattingEnabled = true;
            this.cboTeams.Location = new System.Drawing.Point(60, 21);
            this.cboTeams.Name = "cboTeams";
            this.cboTeams.Size = new System.Drawing.Size(526, 21);
            this.cboTeams.TabIndex = 1;
            this.cboTeams.SelectedIndexChanged += new System.EventHandler(this.cboTeams_SelectedIndexChanged);
            // 
            // tvContainers
            // 
            this.tvContainers.HideSelection = false;
            this.tvContainers.Location = new System.Drawing.Point(10, 50);
            this.tvContainers.Name = "tvContainers";
            this.tvContainers.PathSeparator = " / ";
            this.tvContainers.Size = new System.Drawing.Size(576, 140);
            this.tvContainers.TabIndex = 2;
            this.tvContainers.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvContainers_BeforeExpand);
            this.tvContainers.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvContainers_AfterSelect);
            // 
            // lblDestination
            // 
            this.lblDestination.AutoEllipsis = true;
            this.lblDestination.Location = new System.Drawing.Point(10, 198);
            this.lblDestination.Name = "lblDestination";
            this.lblDestination.Size = new System.Drawing.Size(576, 16);
            this.lblDestination.TabIndex = 3;
            this.lblDestination.Text = "Destination:";
            // 
            // grpQueue
            // 
            this.grpQueue.Controls.Add(this.lvQueue);
            this.grpQueue.Controls.Add(this.cboActions);
            this.grpQueue.Controls.Add(this.btnRefresh);
            this.grpQueue.Controls.Add(this.picSpinner);
            this.grpQueue.Controls.Add(this.btnUpload);
            this.grpQueue.Location = new System.Drawing.Point(12, 275);
            this.grpQueue.Name = "grpQueue";
            this.grpQueue.Size = new System.Drawing.Size(596, 245);
            this.grpQueue.TabIndex = 3;
            this.grpQueue.TabStop = false;
            this.grpQueue.Text = "Print queue";
            // 
            // lvQueue
            // 
            this.lvQueue.CheckBoxes = true;
            this.lvQueue.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTitle,
            this.colPHI});
            this.lvQueue.FullRowSelect = true;
            this.lvQueue.HideSelection = false;
            this.lvQueue.Location = new System.Drawing.Point(10, 21);
            this.lvQueue.MultiSelect = false;
            this.lvQueue.Name = "lvQueue";
            this.lvQueue.Size = new System.Drawing.Size(576, 175);
            this.lvQueue.TabIndex = 0;
            this.lvQueue.UseCompatibleStateImageBehavior = false;
            this.lvQueue.View = System.Windows.Forms.View.Details;
            this.lvQueue.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lvQueue_AfterLabelEdit);
            this.lvQueue.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvQueue_ItemChecked);
            this.lvQueue.SelectedIndexChanged += new System.EventHandler(this.lvQueue_SelectedIndexChanged);
            // 
            // colTitle
            // 
            this.colTitle.Text = "Document";
            this.colTitle.Width = 480;
            // 
            // colPHI
            // 
            this.colPHI.Text = "PHI";
            this.colPHI.Width = 70;
            // 
            // cboActions
            // 
            this.cboActions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboActions.FormattingEnabled = true;
            this.cboActions.Location = new System.Drawing.Point(10, 207);
            this.cboActions.Name = "cboActions";
            this.cboActions.Size = new System.Drawing.Size(180, 21);
            this.cboActions.TabIndex = 1;
            this.cboActions.SelectedIndexChanged += new System.EventHandler(this.cboActions_SelectedIndexChanged);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Image = global::eBinderPrinterV3.Properties.Resources.refresh;
            this.btnRefresh.Location = new System.Drawing.Point(200, 204);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(30, 28);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // picSpinner
            // 
            this.picSpinner.Image = global::eBinderPrinterV3.Properties.Resources.spinner;
            this.picSpinner.Location = new System.Drawing.Point(240, 206);
            this.picSpinner.Name = "picSpinner";
            this.picSpinner.Size = new System.Drawing.Size(24, 24);
            this.picSpinner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picSpinner.TabIndex = 3;
            this.picSpinner.TabStop = false;
            this.picSpinner.Visible = false;
            // 
            // btnUpload
            // 
            this.btnUpload.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(3)))), ((int)(((byte)(104)))), ((int)(((byte)(170)))));
            this.btnUpload.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUpload.ForeColor = System.Drawing.Color.White;
            this.btnUpload.Location = new System.Drawing.Point(456, 203);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(130, 30);
            this.btnUpload.TabIndex = 4;
            this.btnUpload.Text = "Upload";
            this.btnUpload.UseVisualStyleBackColor = false;
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // picInfo
            // 
            this.picInfo.Image = global::eBinderPrinterV3.Properties.Resources.info_circle;
            this.picInfo.Location = new System.Drawing.Point(12, 531);
            this.picInfo.Name = "picInfo";
            this.picInfo.Size = new System.Drawing.Size(16, 16);
            this.picInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picInfo.TabIndex = 4;
            this.picInfo.TabStop = false;
            // 
            // lblMessage
            // 
            this.lblMessage.AutoEllipsis = true;
            this.lblMessage.Location = new System.Drawing.Point(34, 532);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(574, 16);
            this.lblMessage.TabIndex = 5;
            // 
            // tmrSpinner
            // 
            this.tmrSpinner.Tick += new System.EventHandler(this.tmrSpinner_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(620, 560);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.picInfo);
            this.Controls.Add(this.grpQueue);
            this.Controls.Add(this.grpDestination);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.picUser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = global::eBinderPrinterV3.Properties.Resources.landevio;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Landevio eBinder Printer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmMain_FormClosed);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.VisibleChanged += new System.EventHandler(this.frmMain_VisibleChanged);
            ((System.ComponentModel.ISupportInitialize)(this.picUser)).EndInit();
            this.grpDestination.ResumeLayout(false);
            this.grpDestination.PerformLayout();
            this.grpQueue.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picSpinner)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picInfo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox picUser;
        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.GroupBox grpDestination;
        private System.Windows.Forms.Label lblTeam;
        private System.Windows.Forms.ComboBox cboTeams;
        private System.Windows.Forms.TreeView tvContainers;
        private System.Windows.Forms.Label lblDestination;
        private System.Windows.Forms.GroupBox grpQueue;
        private System.Windows.Forms.ListView lvQueue;
        private System.Windows.Forms.ColumnHeader colTitle;
        private System.Windows.Forms.ColumnHeader colPHI;
        private System.Windows.Forms.ComboBox cboActions;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.PictureBox picSpinner;
        private eBinderPrinterV3.CustomControls.StyledButton btnUpload;
        private System.Windows.Forms.PictureBox picInfo;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Timer tmrSpinner;
    }
}
