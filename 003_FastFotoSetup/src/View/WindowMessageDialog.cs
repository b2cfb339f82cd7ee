/*
 * Message dialog that shows a caller-supplied text with localized buttons; the Buttons value
 * decides whether Retry or OK appears beside Cancel. Retry and OK share the same position, so the
 * constructor makes only one of them visible. Clicking Retry or OK sets DialogResult to Retry or
 * OK and closes the form, while Cancel returns Cancel through its own DialogResult and as the
 * form's cancel button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FastFotoSetup.Model;
using FastFotoSetup.Properties;
using InstallerWinUi.Model;

namespace FastFotoSetup.View
{
    public class WindowMessageDialog : BaseWindow
    {
        private IContainer components;
        private Button buttonOk;
        private Button buttonCancel;
        private Button buttonRetry;
        private Label labelMessage;

        public WindowMessageDialog(string message, WindowMessageDialog.Buttons buttons)
        {
            InitializeComponent();
            labelMessage.Text = message;
            Text = LocalizationManager.GetLocalizedString("instal_header");

            buttonRetry.Text = LocalizationManager.GetLocalizedString("button_retry");
            buttonOk.Text = LocalizationManager.GetLocalizedString("button_ok");
            buttonCancel.Text = LocalizationManager.GetLocalizedString("button_cancel");

            // Only RetryCancel shows Retry and only OkCancel shows OK; Cancel stays visible in
            // both cases.
            buttonRetry.Visible = buttons == Buttons.RetryCancel;
            buttonOk.Visible = buttons == Buttons.OkCancel;
        }

        private void OnRetryClick(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Retry;
            Close();
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WindowMessageDialog));
            buttonOk = new Button();
            buttonCancel = new Button();
            buttonRetry = new Button();
            labelMessage = new Label();
            SuspendLayout();
            // 
            // buttonOk
            // 
            buttonOk.BackColor = Color.FromArgb(43, 129, 228);
            buttonOk.FlatAppearance.BorderSize = 0;
            buttonOk.FlatStyle = FlatStyle.Flat;
            buttonOk.Font = new Font("Segoe UI", 8F);
            buttonOk.ForeColor = Color.White;
            buttonOk.Location = new Point(17, 115);
            buttonOk.Margin = new Padding(10, 0, 10, 20);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(138, 22);
            buttonOk.TabIndex = 10;
            buttonOk.Text = "Ok";
            buttonOk.UseVisualStyleBackColor = false;
            buttonOk.Click += new EventHandler(OnOkClick);
            // 
            // buttonCancel
            // 
            buttonCancel.BackColor = SystemColors.ControlLight;
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.FlatAppearance.BorderSize = 0;
            buttonCancel.FlatStyle = FlatStyle.Flat;
            buttonCancel.Font = new Font("Segoe UI", 8F);
            buttonCancel.ForeColor = SystemColors.WindowText;
            buttonCancel.Location = new Point(188, 115);
            buttonCancel.Margin = new Padding(10, 0, 10, 20);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(138, 22);
            buttonCancel.TabIndex = 11;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = false;
            // 
            // buttonRetry
            // 
            buttonRetry.BackColor = Color.FromArgb(43, 129, 228);
            buttonRetry.FlatAppearance.BorderSize = 0;
            buttonRetry.FlatStyle = FlatStyle.Flat;
            buttonRetry.Font = new Font("Segoe UI", 8F);
            buttonRetry.ForeColor = Color.White;
            buttonRetry.Location = new Point(17, 115);
            buttonRetry.Margin = new Padding(10, 0, 10, 20);
            buttonRetry.Name = "buttonRetry";
            buttonRetry.Size = new Size(138, 22);
            buttonRetry.TabIndex = 12;
            buttonRetry.Text = "Retry";
            buttonRetry.UseVisualStyleBackColor = false;
            buttonRetry.Click += new EventHandler(OnRetryClick);
            // 
            // labelMessage
            // 
            labelMessage.Location = new Point(41, 9);
            labelMessage.Margin = new Padding(2, 0, 2, 0);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new Size(254, 92);
            labelMessage.TabIndex = 14;
            labelMessage.Text = "Mivolix FastFoto is not compatible with y\r\nour current operating system.\r\nWindows 7,8 or 10 required.";
            labelMessage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // WindowMessageDialog
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = SystemColors.ControlLightLight;
            CancelButton = buttonCancel;
            ClientSize = new Size(334, 157);
            Controls.Add(labelMessage);
            Controls.Add(buttonRetry);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOk);
            Font = new Font("Segoe UI", 10.7F, FontStyle.Regular, GraphicsUnit.Pixel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(2, 4, 2, 4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WindowMessageDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Mivolix FastFoto Setup";
            ResumeLayout(false);
        }
        
        /// <summary>
        /// Picks which action button appears next to Cancel.
        /// </summary>
        public enum Buttons { RetryCancel, OkCancel }
    }
}
