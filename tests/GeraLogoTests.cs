using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GeraLogo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The logo editor as its start builds it: the canvas sized, texts added, a property applied
    /// from the grid, an item deleted with Delete, the canvas saved with the orange button.
    /// </summary>
    public class GeraLogoTestes
    {
        static T Controle<T>(Form form, string nome) where T : Control => (T)form.Controls.Find(nome, true).Single();

        static object Chama(object alvo, string metodo, params object[] argumentos) =>
            alvo.GetType().GetMethod(metodo, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                argumentos.Select(a => a.GetType()).ToArray(), null).Invoke(alvo, argumentos);

        static bool Tecla(Form form, Keys tecla)
        {
            MethodInfo processa = typeof(frmGeraLogo).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic);
            return (bool)processa.Invoke(form, new object[] { new Message(), tecla });
        }

        [Fact]
        public void CompoeAplicaApagaESalvaOLogo()
        {
            string arquivo = Path.Combine(Path.GetTempPath(), "logo_" + Guid.NewGuid().ToString("N") + ".bmp");
            using (var form = new frmGeraLogo())
            {
                form.Show();
                Application.DoEvents();
                Controle<TextBox>(form, "txtHeight").Text = "300";
                Controle<TextBox>(form, "txtWidth").Text = "120";
                Chama(form, "txtWidth_KeyPress", Controle<TextBox>(form, "txtWidth"), new KeyPressEventArgs('\r'));
                Panel tela = Controle<Panel>(form, "pnpControl");
                Assert.Equal(new Size(300, 120), tela.Size);
                // An emptied size box keeps its size.
                Controle<TextBox>(form, "txtWidth").Text = "";
                Chama(form, "txtWidth_KeyPress", Controle<TextBox>(form, "txtWidth"), new KeyPressEventArgs('\r'));
                Assert.Equal(new Size(300, 120), tela.Size);

                Controle<Button>(form, "btnNew").PerformClick();
                Controle<Button>(form, "btnNew").PerformClick();
                var cbbComp = Controle<ComboBox>(form, "cbbComp");
                Assert.Equal(new object[] { "text1", "text2" }, cbbComp.Items.Cast<object>());

                cbbComp.SelectedIndex = 1;
                var grade = Controle<DataGridView>(form, "dgwControl");
                Assert.Equal(100, grade.Rows[0].Cells[1].Value);
                grade.Rows[0].Cells[1].Value = "150";
                grade.Rows[4].Cells[1].Value = Color.Yellow;
                Tecla(form, Keys.Return);
                Control texto2 = tela.Controls["text2"];
                Assert.Equal(150, texto2.Width);
                Assert.Equal(Color.Yellow, texto2.BackColor);

                // Delete typed in a size box leaves the selected item alone.
                Chama(texto2, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Controle<TextBox>(form, "txtWidth").Focus();
                Tecla(form, Keys.Delete);
                Assert.Same(texto2, tela.Controls["text2"]);

                Control texto1 = tela.Controls["text1"];
                Chama(texto1, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Same(texto1, form.Tag);
                Tecla(form, Keys.Delete);
                Assert.Null(tela.Controls["text1"]);
                Assert.Equal(new object[] { "text2" }, cbbComp.Items.Cast<object>());

                string azul = Path.Combine(Path.GetTempPath(), "azul_" + Guid.NewGuid().ToString("N") + ".png");
                using (var imagem = new Bitmap(48, 32))
                {
                    using (Graphics g = Graphics.FromImage(imagem))
                    {
                        g.Clear(Color.Blue);
                    }
                    imagem.Save(azul, System.Drawing.Imaging.ImageFormat.Png);
                }
                Ambiente.FechandoJanelas(() => Chama(form, "btnImage_Click", form, EventArgs.Empty),
                    janela => janela == form || Responde(janela, azul, "Open", "Abrir"));
                Assert.NotNull(tela.Controls["img0"]);

                form.Refresh();
                Application.DoEvents();
                var janelas = Ambiente.FechandoJanelas(() => Chama(form, "efButtonImg1_Click", form, EventArgs.Empty),
                    janela => janela == form || Responde(janela, arquivo, "Save", "Salvar"));
                Assert.Contains(janelas, titulo => titulo != form.Text);
            }
            using (var imagem = new Bitmap(new MemoryStream(File.ReadAllBytes(arquivo))))
            {
                Assert.Equal(new Size(300, 120), imagem.Size);
                Color amarelo = imagem.GetPixel(140, 30);
                Assert.Equal(Color.Yellow.ToArgb(), amarelo.ToArgb());
                Assert.Equal(Color.White.ToArgb(), imagem.GetPixel(250, 100).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), imagem.GetPixel(50, 70).ToArgb());
            }
        }

        /// <summary>
        /// Answers a file dialog with the file name and the button named by botoes; false for any
        /// other window.
        /// </summary>
        static bool Responde(Form dialogo, string arquivo, params string[] botoes)
        {
            var controles = Todos(dialogo).ToList();
            var nome = controles.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            var botao = controles.OfType<Button>().FirstOrDefault(b => botoes.Contains(b.Text.Replace("&", "")));
            if (nome == null || botao == null)
            {
                return false;
            }
            nome.Text = arquivo;
            botao.PerformClick();
            return true;
        }

        static System.Collections.Generic.IEnumerable<Control> Todos(Control pai)
        {
            foreach (Control c in pai.Controls)
            {
                yield return c;
                foreach (Control filho in Todos(c))
                {
                    yield return filho;
                }
            }
        }
    }
}
