using System;
using System.Drawing;
using System.Windows.Forms;

namespace Util.EFComp
{
    /// <summary>
    /// The minimise, maximise and close buttons of a borderless window, side by side; the one
    /// under the pointer takes ColorHover.
    /// </summary>
    public class EFControlBox : Control
    {
        public enum controle
        {
            Todos
        }

        private int sobre = -1;

        public Color ColorHover { get; set; } = Color.Silver;

        public controle Controle { get; set; } = controle.Todos;

        public EFControlBox()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            DoubleBuffered = true;
        }

        private Rectangle Botao(int indice)
        {
            int largura = Width / 3;
            return new Rectangle(indice * largura, 0, largura, Height);
        }

        private int Indice(Point ponto)
        {
            for (int i = 0; i < 3; i++)
            {
                if (Botao(i).Contains(ponto))
                {
                    return i;
                }
            }
            return -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Indice(e.Location) != sobre)
            {
                sobre = Indice(e.Location);
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            sobre = -1;
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            Form janela = FindForm();
            if (janela == null)
            {
                return;
            }
            switch (Indice(e.Location))
            {
                case 0:
                    janela.WindowState = FormWindowState.Minimized;
                    break;
                case 1:
                    janela.WindowState = janela.WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
                    break;
                case 2:
                    janela.Close();
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var caneta = new Pen(ForeColor.IsEmpty ? Color.Black : ForeColor, 1.5f))
            {
                for (int i = 0; i < 3; i++)
                {
                    Rectangle r = Botao(i);
                    if (i == sobre)
                    {
                        using (var fundo = new SolidBrush(ColorHover))
                        {
                            e.Graphics.FillRectangle(fundo, r);
                        }
                    }
                    int m = Math.Min(r.Width, r.Height) / 4;
                    Rectangle s = Rectangle.Inflate(new Rectangle(r.X + (r.Width - r.Height) / 2, r.Y, r.Height, r.Height), -m, -m);
                    if (i == 0)
                    {
                        e.Graphics.DrawLine(caneta, s.Left, s.Bottom, s.Right, s.Bottom);
                    }
                    else if (i == 1)
                    {
                        e.Graphics.DrawRectangle(caneta, s);
                    }
                    else
                    {
                        e.Graphics.DrawLine(caneta, s.Left, s.Top, s.Right, s.Bottom);
                        e.Graphics.DrawLine(caneta, s.Left, s.Bottom, s.Right, s.Top);
                    }
                }
            }
        }
    }
}
