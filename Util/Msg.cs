using System;
using System.Windows.Forms;

namespace Util
{
    /// <summary>
    /// Buttons offered by Msg.Show.
    /// </summary>
    public enum Botao
    {
        ok
    }

    /// <summary>
    /// Icon shown by Msg.Show: OK and check for success, Aviso for a warning.
    /// </summary>
    public enum Icone
    {
        OK, check, Aviso
    }

    /// <summary>
    /// The program's message box.
    /// </summary>
    public static class Msg
    {
        /// <summary>
        /// Shows texto under titulo with an OK button; topo keeps the box above every other
        /// window.
        /// </summary>
        public static void Show(string texto, string titulo, Botao botao = Botao.ok, Icone icone = Icone.Aviso, bool topo = false)
        {
            MessageBox.Show(texto, titulo, MessageBoxButtons.OK,
                icone == Icone.Aviso ? MessageBoxIcon.Warning : MessageBoxIcon.Information,
                MessageBoxDefaultButton.Button1, topo ? MessageBoxOptions.DefaultDesktopOnly : 0);
        }
    }

    /// <summary>
    /// The program's error box.
    /// </summary>
    public static class Erro
    {
        /// <summary>
        /// Shows texto, the error's message and where it happened, under titulo.
        /// </summary>
        public static void Show(Exception erro, string titulo, string texto)
        {
            MessageBox.Show(texto + Environment.NewLine + erro.Message + Environment.NewLine + erro.TargetSite, titulo,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Facts about the running process.
    /// </summary>
    public static class Interop
    {
        /// <summary>
        /// True when the process runs 64-bit, which picks the x64 native libraries.
        /// </summary>
        public static bool Is64Bit()
        {
            return Environment.Is64BitProcess;
        }
    }
}
