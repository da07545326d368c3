using System;
using System.Drawing;
using System.Windows.Forms;

namespace Util.EFComp
{
    /// <summary>
    /// Image button: shows Image, or ImageActive while the pointer is over it when one is set,
    /// and under the pointer draws the image Zoom pixels larger, centred.
    /// </summary>
    public class EFButtonImg : PictureBox
    {
        private bool sobre;

        public Image ImageActive { get; set; }

        public int Zoom { get; set; }

        public EFButtonImg()
        {
            Cursor = Cursors.Hand;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            sobre = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            sobre = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            Image imagem = ImageActive ?? Image;
            if (!sobre || imagem == null)
            {
                base.OnPaint(pe);
                return;
            }
            int largura = imagem.Width + Zoom;
            int altura = imagem.Height + Zoom;
            pe.Graphics.DrawImage(imagem, (Width - largura) / 2, (Height - altura) / 2, largura, altura);
        }
    }
}
