using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GeraLogo
{
  public class LBTexto : RichTextBox
  {
    private ControlMoverOrResizer comp = new ControlMoverOrResizer();

    public bool Ativo;

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      // The border only shows while the pointer is over the box; it is removed again on leave.
      this.BorderStyle = BorderStyle.None;
      base.OnMouseLeave(e);
    }

    protected override void OnMouseEnter(EventArgs e)
    {
      this.BorderStyle = BorderStyle.FixedSingle;
      base.OnMouseEnter(e);
    }


    protected override void InitLayout()
    {
      // Attach the control mover to our 'this' object
      this.comp.Component = this;

      // Mono's text boxes raise no click events unless StandardClick is on, and a click is
      // what selects the box.
      this.SetStyle(ControlStyles.StandardClick, true);
      this.ScrollBars = RichTextBoxScrollBars.None;
      this.BorderStyle = BorderStyle.None;
      base.InitLayout();
      this.BringToFront();
    }
    protected override void OnMouseClick(MouseEventArgs e)
    {
      // Stores this box in the Tag of its container's parent, so the surrounding editor can find
      // the selected element.
      this.Parent.Controls.Owner.Parent.Tag = this;
      this.Focus();
      base.OnMouseClick(e);
      this.BringToFront();
    }

    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
    }


  }
}
