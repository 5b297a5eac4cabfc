using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace eBinderPrinterV3.CustomControls
{
    public class StyledButton : Button
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        public StyledButton()
        {
            InitializeComponent();
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            // Disabled buttons get their text drawn again over the base painting in the control's
            // own ForeColor, so the label stays readable against the lighter disabled back colour.
            if (!DesignMode)
            {
                base.OnPaint(pevent);
                if (!this.Enabled)
                {
                    TextRenderer.DrawText(pevent.Graphics, this.Text, this.Font, this.ClientRectangle, this.ForeColor, this.BackColor);
                }
            }
            else
            {
                base.OnPaint(pevent);
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            // Enabled buttons use the dark blue back colour and disabled ones the pale blue. The
            // colour is set before the base call so handlers of EnabledChanged already see the new
            // colour.
            this.BackColor = this.Enabled ? Color.FromArgb(3, 104, 170) : Color.FromArgb(180, 210, 230);

            base.OnEnabledChanged(e);
        }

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
        }

        #endregion
    }
}
