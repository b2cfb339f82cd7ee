/*
 * Confirmation dialog that asks whether to cancel setup. The constructor builds the controls and
 * then replaces their placeholder texts with localized strings. Both buttons only close the form,
 * so the caller reads the answer from DialogResult when the form is shown modally: Yes for the yes
 * button, and Cancel for the no button, which is also the form's Escape-key cancel button.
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
    public class WindowCancelSetup : BaseWindow
    {
        private IContainer components;
        private Label labelQuestionHeader;
        private Label labelQuestion;
        private Button buttonNo;
        private Button buttonYes;

        public WindowCancelSetup()
        {
            // This must run first, because the localized texts are assigned to controls that it
            // creates.
            InitializeComponent();
            Text = LocalizationManager.GetLocalizedString("instal_header");
            buttonYes.Text = LocalizationManager.GetLocalizedString("button_yes");
            buttonNo.Text = LocalizationManager.GetLocalizedString("button_no");
            labelQuestionHeader.Text = LocalizationManager.GetLocalizedString("cancel_setup");
            labelQuestion.Text = LocalizationManager.GetLocalizedString("quit_question");
        }

        private void CloseWindow(object sender, EventArgs e)
        {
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WindowCancelSetup));
            labelQuestionHeader = new Label();
            labelQuestion = new Label();
            buttonNo = new Button();
            buttonYes = new Button();
            SuspendLayout();
            // 
            // labelQuestionHeader
            // 
            labelQuestionHeader.AutoSize = true;
            labelQuestionHeader.Font = new Font("Segoe UI", 13F, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            labelQuestionHeader.Location = new Point(22, 25);
            labelQuestionHeader.Name = "labelQuestionHeader";
            labelQuestionHeader.Size = new Size(136, 17);
            labelQuestionHeader.TabIndex = 0;
            labelQuestionHeader.Text = "Cancel FastFoto Setup";
            // 
            // labelQuestion
            // 
            labelQuestion.AutoSize = true;
            labelQuestion.Location = new Point(23, 61);
            labelQuestion.Name = "labelQuestion";
            labelQuestion.Size = new Size(291, 13);
            labelQuestion.TabIndex = 1;
            labelQuestion.Text = "Are you sure you want to cancel Mivolix FastFoto setup?";
            // 
            // buttonNo
            // 
            buttonNo.BackColor = SystemColors.ControlLight;
            buttonNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonNo.FlatAppearance.BorderSize = 0;
            buttonNo.FlatStyle = FlatStyle.Flat;
            buttonNo.Location = new Point(368, 106);
            buttonNo.Name = "buttonNo";
            buttonNo.Size = new Size(100, 25);
            buttonNo.TabIndex = 2;
            buttonNo.Text = "button1";
            buttonNo.UseVisualStyleBackColor = false;
            buttonNo.Click += new EventHandler(CloseWindow);
            // 
            // buttonYes
            // 
            buttonYes.BackColor = SystemColors.Highlight;
            buttonYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            buttonYes.FlatStyle = FlatStyle.Flat;
            buttonYes.ForeColor = SystemColors.ControlLightLight;
            buttonYes.Location = new Point(247, 106);
            buttonYes.Name = "buttonYes";
            buttonYes.Size = new Size(100, 25);
            buttonYes.TabIndex = 3;
            buttonYes.Text = "button2";
            buttonYes.UseVisualStyleBackColor = false;
            buttonYes.Click += new EventHandler(CloseWindow);
            // 
            // WindowCancelSetup
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = SystemColors.ControlLightLight;
            CancelButton = buttonNo;
            ClientSize = new Size(484, 141);
            Controls.Add(buttonYes);
            Controls.Add(buttonNo);
            Controls.Add(labelQuestion);
            Controls.Add(labelQuestionHeader);
            Font = new Font("Segoe UI", 10.7F, FontStyle.Regular, GraphicsUnit.Pixel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "WindowCancelSetup";
            StartPosition = FormStartPosition.CenterParent;
            Text = "WindowCancelSetup";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
