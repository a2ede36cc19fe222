/*
 * Shows a help text in a label inside a panel and sets the owning main form's right panel title to
 * match, both looked up from the main form's resources by one key suffix.
 */
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace LorroTo
{
	public class HelpForm : System.Windows.Forms.UserControl
	{
        MainForm mainForm;
        private Label IhmHelp;
        private Panel IhmHelpPanel;

        public void HidePanel()
        {
            IhmHelpPanel.Hide();
        }

        /// Resize la fenetre
        /// Width
        /// Height
        public  void FormResize(int width, int height)
        {
            this.Width  = width;
            this.Height = height;
            IhmHelpPanel.Width  = width;
            IhmHelpPanel.Height = height;
            IhmHelp.Width = width - 20;
            // Label height runs from its top down to 10 pixels above the bottom; with the default
            // top of 70 and a height of 468 it becomes 388.
            IhmHelp.Height = height - IhmHelp.Location.Y - 10;
        }

        public void SetLabels()
        {
        }

        /// <summary>
        /// The title key is "Menu.Help.Aide." plus the suffix, and the text key is "Help.Aide."
        /// plus the suffix.
        /// </summary>
        public void ShowAide(string _aide)
        {
            // Affichage standard du Titre
            mainForm.IhmRightPanelTitle.Text = mainForm.RM.GetString("Menu.Help.Aide." + _aide);
            // Affichage du text de l'aide
            IhmHelp.Text = mainForm.RM.GetString("Help.Aide." + _aide);
        }

		/// Variable nécessaire du concepteur.
		private System.ComponentModel.IContainer components = null;

        public HelpForm(MainForm _mainForm)
        {
            mainForm = _mainForm;
            InitializeComponent();
        }

		/// Nettoyage des ressources utilisées.
		protected override void Dispose(bool disposing)
		{
			// Designer components are disposed only on explicit disposal.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur de composants

        private void InitializeComponent()
		{
            this.IhmHelpPanel = new System.Windows.Forms.Panel();
            this.IhmHelp = new System.Windows.Forms.Label();
            this.IhmHelpPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // IhmHelpPanel
            // 
            this.IhmHelpPanel.BackColor = System.Drawing.Color.Transparent;
            this.IhmHelpPanel.Controls.Add(this.IhmHelp);
            this.IhmHelpPanel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IhmHelpPanel.Location = new System.Drawing.Point(0, 0);
            this.IhmHelpPanel.Name = "IhmHelpPanel";
            this.IhmHelpPanel.Size = new System.Drawing.Size(620, 468);
            this.IhmHelpPanel.TabIndex = 0;
            // 
            // IhmHelp
            // 
            this.IhmHelp.AutoEllipsis = true;
            this.IhmHelp.Location = new System.Drawing.Point(10, 70);
            this.IhmHelp.Name = "IhmHelp";
            this.IhmHelp.Size = new System.Drawing.Size(597, 389);
            this.IhmHelp.TabIndex = 0;
            // 
            // HelpForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.IhmHelpPanel);
            this.Name = "HelpForm";
            this.Size = new System.Drawing.Size(620, 468);
            this.IhmHelpPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
	}
}
