namespace LorroTo
{
  using System.Drawing;
  using System.Windows.Forms;

  partial class IhmProgressPopup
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
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IhmProgressPopup));
			this.IhmProgressPopupBar = new System.Windows.Forms.ProgressBar();
			this.IhmProgressPopupLabel2 = new System.Windows.Forms.Label();
			this.IhmProgressPopupLabel1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// IhmProgressPopupBar
			// 
			this.IhmProgressPopupBar.Location = new System.Drawing.Point(12, 53);
			this.IhmProgressPopupBar.Name = "IhmProgressPopupBar";
			this.IhmProgressPopupBar.Size = new System.Drawing.Size(495, 23);
			this.IhmProgressPopupBar.TabIndex = 0;
			this.IhmProgressPopupBar.Value = 10;
			// 
			// IhmProgressPopupLabel2
			// 
			this.IhmProgressPopupLabel2.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmProgressPopupLabel2.ForeColor = System.Drawing.Color.Red;
			this.IhmProgressPopupLabel2.Location = new System.Drawing.Point(12, 99);
			this.IhmProgressPopupLabel2.Name = "IhmProgressPopupLabel2";
			this.IhmProgressPopupLabel2.Size = new System.Drawing.Size(495, 46);
			this.IhmProgressPopupLabel2.TabIndex = 1;
			this.IhmProgressPopupLabel2.Text = "label2";
			// 
			// IhmProgressPopupLabel1
			// 
			this.IhmProgressPopupLabel1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.IhmProgressPopupLabel1.Location = new System.Drawing.Point(12, 21);
			this.IhmProgressPopupLabel1.Name = "IhmProgressPopupLabel1";
			this.IhmProgressPopupLabel1.Size = new System.Drawing.Size(495, 20);
			this.IhmProgressPopupLabel1.TabIndex = 2;
			this.IhmProgressPopupLabel1.Text = "label1";
			// 
			// IhmProgressPopup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(519, 154);
			this.ControlBox = false;
			this.Controls.Add(this.IhmProgressPopupLabel1);
			this.Controls.Add(this.IhmProgressPopupLabel2);
			this.Controls.Add(this.IhmProgressPopupBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IhmProgressPopup";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Upgrade en cours";
			this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.ProgressBar IhmProgressPopupBar;
    private System.Windows.Forms.Label IhmProgressPopupLabel1;
    private System.Windows.Forms.Label IhmProgressPopupLabel2;
  }
}
