/*
 * Borderless form whose only content is a rich text box filling it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GeraLogo
{
  internal class InputText : Form
  {
    private System.Windows.Forms.RichTextBox richTextBox1;

    private void InitializeComponent()
    {
      this.richTextBox1 = new RichTextBox();
      this.SuspendLayout();
      // 
      // richTextBox1
      // 
      this.richTextBox1.Dock = DockStyle.Fill;
      this.richTextBox1.Location = new Point(0, 0);
      this.richTextBox1.Name = "richTextBox1";
      this.richTextBox1.Size = new Size(313, 75);
      this.richTextBox1.TabIndex = 0;
      this.richTextBox1.Text = "";
      // 
      // InputText
      // 
      this.ClientSize = new Size(313, 75);
      this.Controls.Add(this.richTextBox1);
      this.FormBorderStyle = FormBorderStyle.None;
      this.Name = "InputText";
      this.ResumeLayout(false);
    }
  }
}
