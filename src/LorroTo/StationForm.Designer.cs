namespace LorroTo {
    partial class StationForm {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.IhmStationPanel = new System.Windows.Forms.Panel();
            this.IhmStationCancel = new System.Windows.Forms.Button();
            this.IhmStationStatus = new System.Windows.Forms.Label();
            this.IhmStationStatusLabel = new System.Windows.Forms.Label();
            this.IhmStationSpecificPanel = new System.Windows.Forms.Panel();
            this.IhmStationTypeListBox = new System.Windows.Forms.ListBox();
            this.IhmStationLinkLabel = new System.Windows.Forms.Label();
            this.IhmStationMacTextBox = new System.Windows.Forms.TextBox();
            this.IhmStationType = new System.Windows.Forms.Label();
            this.IhmStationTypeLabel = new System.Windows.Forms.Label();
            this.IhmStationLink = new System.Windows.Forms.LinkLabel();
            this.IhmStationIpDyn = new System.Windows.Forms.Label();
            this.IhmStationIpDynLabel = new System.Windows.Forms.Label();
            this.IhmStationNameTextBox = new System.Windows.Forms.TextBox();
            this.IhmStationMac = new System.Windows.Forms.Label();
            this.IhmStationName = new System.Windows.Forms.Label();
            this.IhmStationNetPlugName = new System.Windows.Forms.Label();
            this.IhmStationSegmentName = new System.Windows.Forms.Label();
            this.IhmStationMacLabel = new System.Windows.Forms.Label();
            this.IhmStationOK = new System.Windows.Forms.Button();
            this.IhmStationNameLabel = new System.Windows.Forms.Label();
            this.IhmStationNetPlugNameLabel = new System.Windows.Forms.Label();
            this.IhmStationSegmentNameLabel = new System.Windows.Forms.Label();
            this.IhmStationAide1 = new System.Windows.Forms.Label();
            this.IhmStationToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.IhmStationPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // IhmStationPanel
            // 
            this.IhmStationPanel.BackColor = System.Drawing.Color.Transparent;
            this.IhmStationPanel.Controls.Add(this.IhmStationCancel);
            this.IhmStationPanel.Controls.Add(this.IhmStationStatus);
            this.IhmStationPanel.Controls.Add(this.IhmStationStatusLabel);
            this.IhmStationPanel.Controls.Add(this.IhmStationSpecificPanel);
            this.IhmStationPanel.Controls.Add(this.IhmStationTypeListBox);
            this.IhmStationPanel.Controls.Add(this.IhmStationLinkLabel);
            this.IhmStationPanel.Controls.Add(this.IhmStationMacTextBox);
            this.IhmStationPanel.Controls.Add(this.IhmStationType);
            this.IhmStationPanel.Controls.Add(this.IhmStationTypeLabel);
            this.IhmStationPanel.Controls.Add(this.IhmStationLink);
            this.IhmStationPanel.Controls.Add(this.IhmStationIpDyn);
            this.IhmStationPanel.Controls.Add(this.IhmStationIpDynLabel);
            this.IhmStationPanel.Controls.Add(this.IhmStationNameTextBox);
            this.IhmStationPanel.Controls.Add(this.IhmStationMac);
            this.IhmStationPanel.Controls.Add(this.IhmStationName);
            this.IhmStationPanel.Controls.Add(this.IhmStationNetPlugName);
            this.IhmStationPanel.Controls.Add(this.IhmStationSegmentName);
            this.IhmStationPanel.Controls.Add(this.IhmStationMacLabel);
            this.IhmStationPanel.Controls.Add(this.IhmStationOK);
            this.IhmStationPanel.Controls.Add(this.IhmStationNameLabel);
            this.IhmStationPanel.Controls.Add(this.IhmStationNetPlugNameLabel);
            this.IhmStationPanel.Controls.Add(this.IhmStationSegmentNameLabel);
            this.IhmStationPanel.Controls.Add(this.IhmStationAide1);
            this.IhmStationPanel.Location = new System.Drawing.Point(0, 0);
            this.IhmStationPanel.Name = "IhmStationPanel";
            this.IhmStationPanel.Size = new System.Drawing.Size(620, 468);
            this.IhmStationPanel.TabIndex = 5;
            this.IhmStationPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.IhmStationPanelPaint);
            // 
            // IhmStationCancel
            // 
            this.IhmStationCancel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationCancel.Location = new System.Drawing.Point(166, 335);
            this.IhmStationCancel.Name = "IhmStationCancel";
            this.IhmStationCancel.Size = new System.Drawing.Size(75, 23);
            this.IhmStationCancel.TabIndex = 104;
            this.IhmStationCancel.Text = "Annuler";
            this.IhmStationCancel.UseVisualStyleBackColor = true;
            this.IhmStationCancel.Click += new System.EventHandler(this.IhmStationCancelClick);
            // 
            // IhmStationStatus
            // 
            this.IhmStationStatus.AutoEllipsis = true;
            this.IhmStationStatus.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationStatus.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.IhmStationStatus.Location = new System.Drawing.Point(152, 176);
            this.IhmStationStatus.Name = "IhmStationStatus";
            this.IhmStationStatus.Size = new System.Drawing.Size(403, 18);
            this.IhmStationStatus.TabIndex = 103;
            // 
            // IhmStationStatusLabel
            // 
            this.IhmStationStatusLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationStatusLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.IhmStationStatusLabel.Location = new System.Drawing.Point(0, 176);
            this.IhmStationStatusLabel.Name = "IhmStationStatusLabel";
            this.IhmStationStatusLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmStationStatusLabel.TabIndex = 102;
            this.IhmStationStatusLabel.Text = "Status :";
            this.IhmStationStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmStationSpecificPanel
            // 
            this.IhmStationSpecificPanel.BackColor = System.Drawing.Color.Transparent;
            this.IhmStationSpecificPanel.Location = new System.Drawing.Point(0, 242);
            this.IhmStationSpecificPanel.Name = "IhmStationSpecificPanel";
            this.IhmStationSpecificPanel.Size = new System.Drawing.Size(620, 90);
            this.IhmStationSpecificPanel.TabIndex = 101;
            // 
            // IhmStationTypeListBox
            // 
            this.IhmStationTypeListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.IhmStationTypeListBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationTypeListBox.FormattingEnabled = true;
            this.IhmStationTypeListBox.IntegralHeight = false;
            this.IhmStationTypeListBox.ItemHeight = 16;
            this.IhmStationTypeListBox.Location = new System.Drawing.Point(152, 132);
            this.IhmStationTypeListBox.Name = "IhmStationTypeListBox";
            this.IhmStationTypeListBox.Size = new System.Drawing.Size(300, 22);
            this.IhmStationTypeListBox.TabIndex = 2;
            // 
            // IhmStationLinkLabel
            // 
            this.IhmStationLinkLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationLinkLabel.Location = new System.Drawing.Point(0, 220);
            this.IhmStationLinkLabel.Name = "IhmStationLinkLabel";
            this.IhmStationLinkLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmStationLinkLabel.TabIndex = 23;
            this.IhmStationLinkLabel.Text = "Lien vers la ressource :";
            this.IhmStationLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmStationMacTextBox
            // 
            this.IhmStationMacTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.IhmStationMacTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationMacTextBox.Location = new System.Drawing.Point(152, 154);
            this.IhmStationMacTextBox.MaxLength = 12;
            this.IhmStationMacTextBox.Name = "IhmStationMacTextBox";
            this.IhmStationMacTextBox.Size = new System.Drawing.Size(300, 22);
            this.IhmStationMacTextBox.TabIndex = 3;
            // 
            // IhmStationType
            // 
            this.IhmStationType.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationType.Location = new System.Drawing.Point(152, 132);
            this.IhmStationType.Name = "IhmStationType";
            this.IhmStationType.Size = new System.Drawing.Size(300, 18);
            this.IhmStationType.TabIndex = 21;
            this.IhmStationType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // IhmStationTypeLabel
            // 
            this.IhmStationTypeLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationTypeLabel.Location = new System.Drawing.Point(0, 132);
            this.IhmStationTypeLabel.Name = "IhmStationTypeLabel";
            this.IhmStationTypeLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmStationTypeLabel.TabIndex = 20;
            this.IhmStationTypeLabel.Text = "Type de ressource :";
            this.IhmStationTypeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmStationLink
            // 
            this.IhmStationLink.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationLink.Location = new System.Drawing.Point(152, 220);
            this.IhmStationLink.Name = "IhmStationLink";
            this.IhmStationLink.Size = new System.Drawing.Size(300, 18);
            this.IhmStationLink.TabIndex = 19;
            this.IhmStationLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.IhmStationLinkClicked);
            // 
            // IhmStationIpDyn
            // 
            this.IhmStationIpDyn.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationIpDyn.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.IhmStationIpDyn.Location = new System.Drawing.Point(152, 198);
            this.IhmStationIpDyn.Name = "IhmStationIpDyn";
            this.IhmStationIpDyn.Size = new System.Drawing.Size(300, 18);
            this.IhmStationIpDyn.TabIndex = 18;
            // 
            // IhmStationIpDynLabel
            // 
            this.IhmStationIpDynLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationIpDynLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.IhmStationIpDynLabel.Location = new System.Drawing.Point(0, 198);
            this.IhmStationIpDynLabel.Name = "IhmStationIpDynLabel";
            this.IhmStationIpDynLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmStationIpDynLabel.TabIndex = 17;
            this.IhmStationIpDynLabel.Text = "Adresse IP détectée :";
            this.IhmStationIpDynLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmStationNameTextBox
            // 
            this.IhmStationNameTextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.IhmStationNameTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.IhmStationNameTextBox.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationNameTextBox.Location = new System.Drawing.Point(152, 110);
            this.IhmStationNameTextBox.Name = "IhmStationNameTextBox";
            this.IhmStationNameTextBox.Size = new System.Drawing.Size(300, 22);
            this.IhmStationNameTextBox.TabIndex = 1;
            // 
            // IhmStationMac
            // 
            this.IhmStationMac.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationMac.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.IhmStationMac.Location = new System.Drawing.Point(152, 154);
            this.IhmStationMac.Name = "IhmStationMac";
            this.IhmStationMac.Size = new System.Drawing.Size(110, 18);
            this.IhmStationMac.TabIndex = 15;
            // 
            // IhmStationName
            // 
            this.IhmStationName.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationName.Location = new System.Drawing.Point(152, 110);
            this.IhmStationName.Name = "IhmStationName";
            this.IhmStationName.Size = new System.Drawing.Size(300, 18);
            this.IhmStationName.TabIndex = 14;
            // 
            // IhmStationNetPlugName
            // 
            this.IhmStationNetPlugName.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationNetPlugName.Location = new System.Drawing.Point(152, 88);
            this.IhmStationNetPlugName.Name = "IhmStationNetPlugName";
            this.IhmStationNetPlugName.Size = new System.Drawing.Size(300, 18);
            this.IhmStationNetPlugName.TabIndex = 13;
            // 
            // IhmStationSegmentName
            // 
            this.IhmStationSegmentName.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationSegmentName.Location = new System.Drawing.Point(152, 66);
            this.IhmStationSegmentName.Name = "IhmStationSegmentName";
            this.IhmStationSegmentName.Size = new System.Drawing.Size(300, 18);
            this.IhmStationSegmentName.TabIndex = 12;
            // 
            // IhmStationMacLabel
            // 
            this.IhmStationMacLabel.BackColor = System.Drawing.Color.Transparent;
            this.IhmStationMacLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationMacLabel.Location = new System.Drawing.Point(0, 154);
            this.IhmStationMacLabel.Name = "IhmStationMacLabel";
            this.IhmStationMacLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmStationMacLabel.TabIndex = 9;
            this.IhmStationMacLabel.Text = "Adresse MAC :";
            this.IhmStationMacLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.IhmStationMacLabel.Click += new System.EventHandler(this.IhmStationMacLabelClick);
            // 
            // IhmStationOK
            // 
            this.IhmStationOK.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationOK.Location = new System.Drawing.Point(260, 335);
            this.IhmStationOK.Name = "IhmStationOK";
            this.IhmStationOK.Size = new System.Drawing.Size(75, 23);
            this.IhmStationOK.TabIndex = 99;
            this.IhmStationOK.Text = "OK";
            this.IhmStationOK.UseVisualStyleBackColor = true;
            this.IhmStationOK.Click += new System.EventHandler(this.IhmStationOKClick);
            // 
            // IhmStationNameLabel
            // 
            this.IhmStationNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.IhmStationNameLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationNameLabel.Location = new System.Drawing.Point(0, 110);
            this.IhmStationNameLabel.Name = "IhmStationNameLabel";
            this.IhmStationNameLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmStationNameLabel.TabIndex = 3;
            this.IhmStationNameLabel.Text = "Nom de la ressource :";
            this.IhmStationNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmStationNetPlugNameLabel
            // 
            this.IhmStationNetPlugNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.IhmStationNetPlugNameLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationNetPlugNameLabel.Location = new System.Drawing.Point(0, 88);
            this.IhmStationNetPlugNameLabel.Name = "IhmStationNetPlugNameLabel";
            this.IhmStationNetPlugNameLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmStationNetPlugNameLabel.TabIndex = 2;
            this.IhmStationNetPlugNameLabel.Text = "Nom de la NetPlug :";
            this.IhmStationNetPlugNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // IhmStationSegmentNameLabel
            // 
            this.IhmStationSegmentNameLabel.BackColor = System.Drawing.Color.Transparent;
            this.IhmStationSegmentNameLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationSegmentNameLabel.Location = new System.Drawing.Point(0, 66);
            this.IhmStationSegmentNameLabel.Name = "IhmStationSegmentNameLabel";
            this.IhmStationSegmentNameLabel.Size = new System.Drawing.Size(150, 18);
            this.IhmStationSegmentNameLabel.TabIndex = 1;
            this.IhmStationSegmentNameLabel.Text = "Nom du réseau :";
            this.IhmStationSegmentNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.IhmStationSegmentNameLabel.Click += new System.EventHandler(this.IhmStationSegmentNameLabelClick);
            // 
            // IhmStationAide1
            // 
            this.IhmStationAide1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.IhmStationAide1.AutoEllipsis = true;
            this.IhmStationAide1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmStationAide1.Location = new System.Drawing.Point(5, 337);
            this.IhmStationAide1.Name = "IhmStationAide1";
            this.IhmStationAide1.Size = new System.Drawing.Size(611, 141);
            this.IhmStationAide1.TabIndex = 11;
            // 
            // IhmStationToolTip
            // 
            this.IhmStationToolTip.AutoPopDelay = 30000;
            this.IhmStationToolTip.InitialDelay = 500;
            this.IhmStationToolTip.IsBalloon = true;
            this.IhmStationToolTip.ReshowDelay = 100;
            // 
            // StationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.IhmStationPanel);
            this.Name = "StationForm";
            this.Size = new System.Drawing.Size(620, 468);
            this.Load += new System.EventHandler(this.StationFormLoad);
            this.IhmStationPanel.ResumeLayout(false);
            this.IhmStationPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Button IhmStationCancel;
        private System.Windows.Forms.ToolTip IhmStationToolTip;
        private System.Windows.Forms.Label IhmStationStatusLabel;
        private System.Windows.Forms.Label IhmStationStatus;
        private System.Windows.Forms.Panel IhmStationSpecificPanel;
        private System.Windows.Forms.ListBox IhmStationTypeListBox;
        private System.Windows.Forms.LinkLabel IhmStationLink;
        private System.Windows.Forms.Label IhmStationTypeLabel;
        private System.Windows.Forms.Label IhmStationType;
        private System.Windows.Forms.TextBox IhmStationMacTextBox;
        private System.Windows.Forms.Label IhmStationLinkLabel;
        private System.Windows.Forms.Label IhmStationIpDynLabel;
        private System.Windows.Forms.Label IhmStationIpDyn;
        private System.Windows.Forms.TextBox IhmStationNameTextBox;
        private System.Windows.Forms.Label IhmStationName;
        private System.Windows.Forms.Label IhmStationAide1;
        private System.Windows.Forms.Label IhmStationMacLabel;
        private System.Windows.Forms.Label IhmStationMac;
        private System.Windows.Forms.Label IhmStationSegmentNameLabel;
        private System.Windows.Forms.Panel IhmStationPanel;
        private System.Windows.Forms.Button IhmStationOK;
                private System.Windows.Forms.Label IhmStationNetPlugName;
        private System.Windows.Forms.Label IhmStationSegmentName;
        private System.Windows.Forms.Label IhmStationNetPlugNameLabel;
        private System.Windows.Forms.Label IhmStationNameLabel;
    }
}
