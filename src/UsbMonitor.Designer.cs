namespace Eval_ADF72xx_USB
{
    partial class UsbMonitor
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Usb_Live_tb = new System.Windows.Forms.TextBox();
            this.Usb_Copy_tb = new System.Windows.Forms.TextBox();
            this.Copy_btn = new System.Windows.Forms.Button();
            this.Clear_btn = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.TrackcheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // Usb_Live_tb
            // 
            this.Usb_Live_tb.Location = new System.Drawing.Point(12, 12);
            this.Usb_Live_tb.Multiline = true;
            this.Usb_Live_tb.Name = "Usb_Live_tb";
            this.Usb_Live_tb.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.Usb_Live_tb.Size = new System.Drawing.Size(330, 326);
            this.Usb_Live_tb.TabIndex = 0;
            this.Usb_Live_tb.WordWrap = false;
            // 
            // Usb_Copy_tb
            // 
            this.Usb_Copy_tb.Location = new System.Drawing.Point(409, 12);
            this.Usb_Copy_tb.Multiline = true;
            this.Usb_Copy_tb.Name = "Usb_Copy_tb";
            this.Usb_Copy_tb.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.Usb_Copy_tb.Size = new System.Drawing.Size(330, 326);
            this.Usb_Copy_tb.TabIndex = 1;
            this.Usb_Copy_tb.WordWrap = false;
            // 
            // Copy_btn
            // 
            this.Copy_btn.Location = new System.Drawing.Point(348, 22);
            this.Copy_btn.Name = "Copy_btn";
            this.Copy_btn.Size = new System.Drawing.Size(55, 23);
            this.Copy_btn.TabIndex = 2;
            this.Copy_btn.Text = "Copy->";
            this.Copy_btn.UseVisualStyleBackColor = true;
            this.Copy_btn.Click += new System.EventHandler(this.Copy_btn_Click);
            // 
            // Clear_btn
            // 
            this.Clear_btn.Location = new System.Drawing.Point(348, 74);
            this.Clear_btn.Name = "Clear_btn";
            this.Clear_btn.Size = new System.Drawing.Size(55, 23);
            this.Clear_btn.TabIndex = 3;
            this.Clear_btn.Text = "<- Clear";
            this.Clear_btn.UseVisualStyleBackColor = true;
            this.Clear_btn.Click += new System.EventHandler(this.Clear_btn_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // TrackcheckBox
            // 
            this.TrackcheckBox.AutoSize = true;
            this.TrackcheckBox.Checked = true;
            this.TrackcheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.TrackcheckBox.Location = new System.Drawing.Point(348, 321);
            this.TrackcheckBox.Name = "TrackcheckBox";
            this.TrackcheckBox.Size = new System.Drawing.Size(60, 17);
            this.TrackcheckBox.TabIndex = 4;
            this.TrackcheckBox.Text = "Track?";
            this.TrackcheckBox.UseVisualStyleBackColor = true;
            // 
            // UsbMonitor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(751, 350);
            this.Controls.Add(this.TrackcheckBox);
            this.Controls.Add(this.Clear_btn);
            this.Controls.Add(this.Copy_btn);
            this.Controls.Add(this.Usb_Copy_tb);
            this.Controls.Add(this.Usb_Live_tb);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "UsbMonitor";
            this.Text = "Usb Monitor";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox Usb_Live_tb;
        private System.Windows.Forms.TextBox Usb_Copy_tb;
        private System.Windows.Forms.Button Copy_btn;
        private System.Windows.Forms.Button Clear_btn;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.CheckBox TrackcheckBox;
    }
}
