using System.Drawing;
using System.Windows.Forms;

namespace DaldaLia.Configs
{
    /// <summary>
    /// Start-up notice shown while the settings and licences load; Config closes it when
    /// carregaCongIni ends.
    /// </summary>
    public class frmConfInicio : Form
    {
        public frmConfInicio()
        {
            Text = "DaldaLia";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 60);
            Controls.Add(new Label { Text = "Carregando configurações...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
