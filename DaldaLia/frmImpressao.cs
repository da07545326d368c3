using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace DaldaLia
{
    /// <summary>
    /// Printer dialog: the printer, the number of copies and collation. FPrinterSettings holds
    /// what the user confirmed, or the system default when the dialog is closed without OK.
    /// </summary>
    public class frmImpressao : Form
    {
        public PrinterSettings FPrinterSettings { get; private set; } = new PrinterSettings();

        private readonly ComboBox cbbImpressora = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 12), Width = 260 };
        private readonly NumericUpDown nudCopias = new NumericUpDown { Minimum = 1, Maximum = 99, Value = 1, Location = new Point(12, 44), Width = 60 };
        private readonly CheckBox chkAgrupar = new CheckBox { Text = "Agrupar", Location = new Point(90, 44), Checked = true };

        public frmImpressao()
        {
            Text = "Impressão";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(284, 112);
            foreach (string impressora in PrinterSettings.InstalledPrinters)
            {
                cbbImpressora.Items.Add(impressora);
            }
            cbbImpressora.SelectedItem = FPrinterSettings.PrinterName;
            Button btnOk = new Button { Text = "Imprimir", Location = new Point(116, 78), DialogResult = DialogResult.OK };
            Button btnCancelar = new Button { Text = "Cancelar", Location = new Point(197, 78), DialogResult = DialogResult.Cancel };
            btnOk.Click += (s, e) =>
            {
                if (cbbImpressora.SelectedItem != null)
                {
                    FPrinterSettings.PrinterName = cbbImpressora.SelectedItem.ToString();
                }
                FPrinterSettings.Copies = (short)nudCopias.Value;
                FPrinterSettings.Collate = chkAgrupar.Checked;
            };
            Controls.AddRange(new Control[] { cbbImpressora, nudCopias, chkAgrupar, btnOk, btnCancelar });
            AcceptButton = btnOk;
            CancelButton = btnCancelar;
        }
    }
}
