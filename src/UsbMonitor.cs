/*
 * Incoming text is buffered in a string, and a 100 ms timer copies it into the live text box,
 * scrolling to the end when the text changed and tracking is checked. The hex adder writes each
 * byte as two hex digits and a space, breaking the line every 64 bytes. Both adders trim the
 * buffer once it passes 32000 characters. The buttons copy the live view to the second box or
 * clear it.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace Eval_ADF72xx_USB
{
    public partial class UsbMonitor : Form
    {
        string strUsbText;
        int char_counter;
        public UsbMonitor()
        {
            InitializeComponent();
            
            strUsbText = "";

            timer1.Interval = 100;
            timer1.Start();

        }

        public void AddTextAsHexPairs(string strText)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(strText);
            for (int i = 0; i < strText.Length; i++)
            {
                strUsbText += string.Format("{0:X2} ", bytes[i]);
                // char_counter persists across calls, so a 64-byte line of 192 characters can span
                // several calls until ResetLineFormatting resets it.
                char_counter++;
                if (char_counter == 64)
                {
                    strUsbText += "\r\n";
                    char_counter = 0;
                }
            }

            // Past 32000 characters the oldest 500 are dropped, as often as it takes to come back
            // under, keeping the history bounded.
            while (strUsbText.Length > 32000)
            {
                strUsbText = strUsbText.Substring(500);
            }
          
        }

        public void AddRawText(string strText)
        {
            strUsbText += strText;

            while (strUsbText.Length > 32000)
            {
                strUsbText = strUsbText.Substring(500);
            }
        }
        
        public void ResetLineFormatting()
        {
            char_counter = 0;
        }
        private void Copy_btn_Click(object sender, EventArgs e)
        {
            Usb_Copy_tb.Text = Usb_Live_tb.Text;
           
        }

        private void Clear_btn_Click(object sender, EventArgs e)
        {
            Usb_Live_tb.Text = "";
            // The buffer must be cleared as well, or the next tick would restore the old text.
            strUsbText = "";
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            bool changed = false;
            // The comparison comes before the assignment so the view scrolls only when new text
            // arrived, not on every tick.
            if(Usb_Live_tb.Text != strUsbText)
            {
                changed = true;
            }
            Usb_Live_tb.Text = strUsbText;
           if(changed && TrackcheckBox.Checked)
           {
               Usb_Live_tb.Select(Usb_Live_tb.Text.Length, 0);
               Usb_Live_tb.ScrollToCaret();
           }
        }
    }
}
