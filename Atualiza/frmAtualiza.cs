using System;
using System.Drawing;
using System.Windows.Forms;
using Update;

namespace Atualiza
{
    /// <summary>
    /// Says whether the update server holds a newer DaldaLia than the one in caminho; its button
    /// downloads the update into that folder.
    /// </summary>
    public class frmAtualiza : Form
    {
        private readonly string caminho;
        private readonly Label lblSituacao = new Label { Location = new Point(12, 15), Size = new Size(360, 40) };
        private readonly Button btnAtualizar = new Button { Text = "Atualizar", Location = new Point(272, 62), Size = new Size(100, 28) };

        public frmAtualiza(string caminho)
        {
            this.caminho = caminho;
            Text = "Atualiza DaldaLia";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(384, 102);
            Controls.Add(lblSituacao);
            Controls.Add(btnAtualizar);
            btnAtualizar.Click += btnAtualizar_Click;
            Load += (s, e) => Verifica();
        }

        private void Verifica()
        {
            bool nova = Atualizacao.VerificaVersao(caminho);
            lblSituacao.Text = nova ? "Existe uma nova versão do DaldaLia no servidor." : "Não há atualização disponível.";
            btnAtualizar.Enabled = nova;
        }

        private void btnAtualizar_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            Atualizacao.Atualiza(caminho);
            Cursor = Cursors.Default;
            lblSituacao.Text = "Atualização concluída.";
            btnAtualizar.Enabled = false;
        }
    }
}
