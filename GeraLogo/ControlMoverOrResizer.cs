using System.Drawing;
using System.Windows.Forms;

namespace GeraLogo
{
    /// <summary>
    /// Given a control, lets the user drag it to move it and drag its right or bottom edge (or
    /// that corner) to resize it; given a form, lets the user drag the window by its surface.
    /// </summary>
    public class ControlMoverOrResizer
    {
        private const int Borda = 6;
        private Control component;
        private Point inicio;
        private bool arrastando;
        private bool largura;
        private bool altura;

        public Control Component
        {
            get { return component; }
            set
            {
                if (component != null)
                {
                    component.MouseDown -= Pressiona;
                    component.MouseMove -= Move;
                    component.MouseUp -= Solta;
                }
                component = value;
                if (component != null)
                {
                    component.MouseDown += Pressiona;
                    component.MouseMove += Move;
                    component.MouseUp += Solta;
                }
            }
        }

        private bool Redimensiona => !(component is Form);

        private void Pressiona(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            arrastando = true;
            inicio = e.Location;
            largura = Redimensiona && e.X >= component.Width - Borda;
            altura = Redimensiona && e.Y >= component.Height - Borda;
        }

        private void Move(object sender, MouseEventArgs e)
        {
            if (!arrastando)
            {
                bool naBordaX = Redimensiona && e.X >= component.Width - Borda;
                bool naBordaY = Redimensiona && e.Y >= component.Height - Borda;
                component.Cursor = naBordaX && naBordaY ? Cursors.SizeNWSE : naBordaX ? Cursors.SizeWE : naBordaY ? Cursors.SizeNS : Cursors.Default;
                return;
            }
            if (largura || altura)
            {
                if (largura)
                {
                    component.Width = System.Math.Max(Borda * 2, e.X);
                }
                if (altura)
                {
                    component.Height = System.Math.Max(Borda * 2, e.Y);
                }
            }
            else
            {
                component.Location = new Point(component.Left + e.X - inicio.X, component.Top + e.Y - inicio.Y);
            }
        }

        private void Solta(object sender, MouseEventArgs e)
        {
            arrastando = false;
            largura = altura = false;
        }
    }
}
