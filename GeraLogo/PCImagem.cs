/*
 * Picture box attached to a ControlMoverOrResizer that shows a copy of its layout-time image
 * stretched to fit the box. InitLayout keeps the original in imgLoc, and each resize scales imgLoc
 * again and frees the old copy. A click stores the box in its grandparent's Tag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace GeraLogo
{
  public class PCImagem : PictureBox
  {
    private ControlMoverOrResizer comp = new ControlMoverOrResizer();

    private Image imgLoc;

    protected override void InitLayout()
    {
      // Attach the control mover to our 'this' object which
      // is automatically provided by the PictureBox class
      this.comp.Component = this;

      base.InitLayout();
      // Later scaling starts from this original, so repeated resizes never scale an already scaled
      // copy and lose quality.
      imgLoc = this.Image;
      if (imgLoc != null)
      {
        this.Image = EscalaTamanho(imgLoc, this.Height, this.Width);
      }
      this.BringToFront();
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
      base.OnLayout(levent);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      if (imgLoc != null)
      {
        // Each size change rebuilds the bitmap from imgLoc at the new height and width, and frees
        // the one it replaces.
        Image anterior = this.Image;
        this.Image = EscalaTamanho(imgLoc, this.Height, this.Width);
        if (anterior != imgLoc) anterior?.Dispose();
      }
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
      // Controls.Owner is the parent itself, so this Tag belongs to the parent's parent.
      this.Parent.Controls.Owner.Parent.Tag = this;
      this.Focus();
      base.OnMouseClick(e);
      this.BringToFront();
    }

    internal System.Drawing.Image EscalaTamanho(Image imgFoto, int altura, int largura)
    {
      int sourceWidth = imgFoto.Width;
      int sourceHeight = imgFoto.Height;
      int sourceX = 0;
      int sourceY = 0;
      int destX = 0;
      int destY = 0;

      // Bitmap takes width first, so EscalaTamanho(img, 75, 313) gives a 313x75 bitmap, stretched
      // without keeping the aspect ratio.
      Bitmap bmPhoto = new Bitmap(largura, altura);
      bmPhoto.SetResolution(imgFoto.HorizontalResolution, imgFoto.VerticalResolution);

      Graphics grPhoto = Graphics.FromImage(bmPhoto);
      grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;

      grPhoto.DrawImage(imgFoto,
          new Rectangle(destX, destY, largura, altura),
          new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
          GraphicsUnit.Pixel);

      grPhoto.Dispose();
      return bmPhoto;
    }
  }
}
