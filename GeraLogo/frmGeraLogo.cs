/*
 * Lays out a logo on a white canvas panel. Buttons add pictures and text boxes to the canvas, a
 * collapsible panel on the right edits one element through a five-row grid, and a button copies
 * the canvas pixels to an image file. Each element gets a unique name that is also added to the
 * combo box, and the grid, combo box and canvas are linked only by that name. Grid values reach
 * the element when Enter is pressed or the panel collapses. They are reloaded from the element
 * held in the form's Tag whenever the form is activated, unless the panel is open for editing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace GeraLogo
{
    public partial class frmGeraLogo : Form
    {
        /// <summary>
        /// Starts at zero, so images are named img0, img1 and so on, while texts start at text1.
        /// </summary>
        private int contadorImagem;
        /// <summary>
        /// True while the property panel is expanded, which stops carregaControle from overwriting
        /// grid values the user has not applied yet.
        /// </summary>
        private bool edita;
        private int contadorTexto = 1;
        /// <summary>
        /// One dialog is kept for the form's lifetime, so each time it opens it starts from the
        /// font last picked.
        /// </summary>
        private FontDialog dialogoFonte = new FontDialog();
        public frmGeraLogo()
        {
            InitializeComponent();
            // txtWidth sets the height and txtHeight the width, so the defaults 140 and 290 give a
            // canvas 290 wide and 140 high.
            pnpControl.Height = int.Parse(txtWidth.Text);
            pnpControl.Width = int.Parse(txtHeight.Text);
            // The canvas has no children yet, so DimProp's write-back loop does nothing; this
            // matters because the grid rows are only created in Form1_Load.
            DimProp();

        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern long BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        private void txtWidth_KeyPress(object sender, KeyPressEventArgs e)
        {

            // Both size boxes share this handler, so Enter in either one reapplies both values; a
            // box that holds no number keeps its size.
            if (e.KeyChar == 13)
            {
                pnpControl.Height = int.TryParse(txtWidth.Text, out int altura) ? altura : pnpControl.Height;
                pnpControl.Width = int.TryParse(txtHeight.Text, out int largura) ? largura : pnpControl.Width;
            }
        }


        private void pnlProp_Click(object sender, EventArgs e)
        {
            // The panel is 10 wide when collapsed and 100 when open, so a click toggles between
            // the two.
            if (pnlProp.Width < 11)
                ExpandProp();
            else
                DimProp();
        }

        private void exp_MouseHover(object sender, EventArgs e)
        {
            // Resting the pointer on the narrow strip opens the panel.
            if (pnlProp.Width < 15)
                ExpandProp();

        }

        private void exp_MouseLeave(object sender, EventArgs e)
        {
            exp.BackColor = Color.Gray;
        }

        private void exp_MouseEnter(object sender, EventArgs e)
        {
            // Entering the strip while the panel is open closes it, which also applies the grid to
            // the selected element.
            if (pnlProp.Width > 15)
                DimProp();
            exp.BackColor = Color.Green;

        }
        private void ExpandProp()
        {
            edita = true;
            pnlProp.Width = 100;
            // Pins the panel to the form's right edge at y 28: with the form 499 wide, it sits at
            // x 399 when open and at 489 when collapsed.
            pnlProp.Location = new System.Drawing.Point(this.Width - pnlProp.Width, 28);
        }
        private void DimProp()
        {
            pnlProp.Width = 10;
            pnlProp.Location = new System.Drawing.Point(this.Width - pnlProp.Width, 28);
            edita = false;
            // Writes the grid back to every canvas child whose Name equals the combo text. Width
            // and height are parsed from text, so typed numbers work, while the font and color
            // cells must hold the objects stored by the grid's click handler,
            // cbbComp_SelectedIndexChanged or carregaControle.
            for (int i = 0; i < pnpControl.Controls.Count; i++)
            {
                if (pnpControl.Controls[i].Name == cbbComp.Text)
                {
                    pnpControl.Controls[i].Width = int.Parse(dgwControl.Rows[0].Cells[1].Value.ToString());
                    pnpControl.Controls[i].Height = int.Parse(dgwControl.Rows[1].Cells[1].Value.ToString());
                    pnpControl.Controls[i].Font = (Font)dgwControl.Rows[2].Cells[1].Value;
                    pnpControl.Controls[i].ForeColor = (Color)dgwControl.Rows[3].Cells[1].Value;
                    pnpControl.Controls[i].BackColor = (Color)dgwControl.Rows[4].Cells[1].Value;
                }
            }
        }

        private void btnImage_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Imagem |*.PNG; *.JPG; *.BMP";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // The name matches the combo entry added below, which is how later edits find this
                // element.
                PCImagem pc = new PCImagem
                {
                    Height = 100,
                    Width = 100,
                    BackColor = System.Drawing.Color.AliceBlue,
                    Name = "img" + contadorImagem.ToString(),
                    Image = System.Drawing.Image.FromFile(ofd.FileName)
                };
                pnpControl.Controls.Add(pc);
                cbbComp.Items.Add("img" + contadorImagem.ToString());
                contadorImagem = contadorImagem + 1;
            }
            // Runs even when the dialog was cancelled.
            this.Refresh();
        }

        private void cbbComp_SelectedIndexChanged(object sender, EventArgs e)
        {
            Control.ControlCollection cc = pnpControl.Controls;

            for (int i = 0; i < cc.Count; i++)
            {
                if (cc[i].Name == cbbComp.Text)
                {
                    dgwControl.Rows[0].Cells[1].Value = cc[i].Width;
                    dgwControl.Rows[1].Cells[1].Value = cc[i].Height;
                    dgwControl.Rows[2].Cells[1].Value = cc[i].Font;
                    dgwControl.Rows[3].Cells[1].Value = cc[i].ForeColor;
                    dgwControl.Rows[4].Cells[1].Value = cc[i].BackColor;
                }
            }
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            LBTexto lb = new LBTexto
            {
                Height = 40,
                Width = 100,
                Text = "New Text",
                Name = "text" + contadorTexto
            };
            lb.BringToFront();
            pnpControl.Controls.Add(lb);
            // Same name as the label, so the grid and Delete can find it.
            cbbComp.Items.Add("text" + contadorTexto);
            contadorTexto = contadorTexto + 1;
            this.Refresh();
        }

        private void btnFonte_Click(object sender, EventArgs e)
        {

        }
        private void Form1_Load(object sender, EventArgs e)
        {
            // The row order here is the index contract for every read and write of column 1: 0
            // width, 1 height, 2 font, 3 fore color, 4 back color.
            dgwControl.RowCount = 5;
            dgwControl.Rows[0].Cells[0].Value = "Width";
            dgwControl.Rows[1].Cells[0].Value = "Height";
            dgwControl.Rows[2].Cells[0].Value = "Font";
            dgwControl.Rows[3].Cells[0].Value = "ForeColor";
            dgwControl.Rows[4].Cells[0].Value = "BackColor";
        }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Delete typed in a size box or the grid stays there.
            if (keyData == Keys.Delete && !txtWidth.Focused && !txtHeight.Focused && !dgwControl.ContainsFocus)
            {
                // The form's Tag is read as the element to act on; it is removed both from the
                // canvas and, by name, from the combo box.
                if (Tag is PCImagem)
                {
                    pnpControl.Controls.Remove((PCImagem)Tag);
                    cbbComp.Items.Remove(((PCImagem)Tag).Name);
                }
                else if (Tag is LBTexto)
                {
                    // A text element with selected text is kept, so Delete works on the selection
                    // instead.
                    if (((LBTexto)Tag).SelectedText.Length < 1)
                    {
                        pnpControl.Controls.Remove((LBTexto)Tag);
                        cbbComp.Items.Remove(((LBTexto)Tag).Name);
                    }
                }
                this.Refresh();
            }
            // Applies the grid just as DimProp does, but leaves the panel open.
            if (keyData == Keys.Return)
            {
                Control.ControlCollection cc = pnpControl.Controls;
                for (int i = 0; i < cc.Count; i++)
                {
                    if (cc[i].Name == cbbComp.Text)
                    {
                        cc[i].Width = int.Parse(dgwControl.Rows[0].Cells[1].Value.ToString());
                        cc[i].Height = int.Parse(dgwControl.Rows[1].Cells[1].Value.ToString());
                        cc[i].Font = (Font)dgwControl.Rows[2].Cells[1].Value;
                        cc[i].ForeColor = (Color)dgwControl.Rows[3].Cells[1].Value;
                        cc[i].BackColor = (Color)dgwControl.Rows[4].Cells[1].Value;
                    }

                }
            }
            // The key is still passed on, so Enter and Delete also reach the focused control.
            return base.ProcessCmdKey(ref msg, keyData);
        }


        private void dgwControl_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only column 1 of rows 2 to 4 opens a dialog; width and height are typed into the
            // cell.
            if (e.RowIndex == 2 && e.ColumnIndex == 1)
            {
                if (dialogoFonte.ShowDialog() == DialogResult.OK)
                {
                    dgwControl.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = dialogoFonte.Font;
                }
            }
            if (e.RowIndex == 3 && e.ColumnIndex == 1)
            {
                // Cancelling the color dialog stores White, replacing the color shown before.
                dgwControl.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = CanvasColor();
            }
            if (e.RowIndex == 4 && e.ColumnIndex == 1)
            {
                dgwControl.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = CanvasColor();
            }
        }

        private void dgwControl_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Mono's FontConverter fails when the grid gives it no culture, so the font is
            // shown here by its name and size.
            if (e.Value is Font fonte)
            {
                e.Value = fonte.Name + ", " + fonte.SizeInPoints + "pt";
                e.FormattingApplied = true;
            }
        }

        private void Form1_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        private void Form1_Activated(object sender, EventArgs e)
        {
            // Activation happens again after each dialog closes, so the grid is refreshed from the
            // element in Tag.
            carregaControle();
        }
        private void carregaControle()
        {
            // Skipped while the panel is open, so pending edits in the grid survive.
            if (!edita)
            {
                if (Tag is PCImagem)
                {
                    PCImagem pCImagem = (PCImagem)Tag;
                    cbbComp.Text = pCImagem.Name;
                    dgwControl.Rows[0].Cells[1].Value = pCImagem.Width;
                    dgwControl.Rows[1].Cells[1].Value = pCImagem.Height;
                    dgwControl.Rows[2].Cells[1].Value = pCImagem.Font;
                    dgwControl.Rows[3].Cells[1].Value = pCImagem.ForeColor;
                    dgwControl.Rows[4].Cells[1].Value = pCImagem.BackColor;
                }
                else if (Tag is LBTexto)
                {
                    LBTexto lbTexto = (LBTexto)Tag;
                    cbbComp.Text = lbTexto.Name;
                    dgwControl.Rows[0].Cells[1].Value = lbTexto.Width;
                    dgwControl.Rows[1].Cells[1].Value = lbTexto.Height;
                    dgwControl.Rows[2].Cells[1].Value = lbTexto.Font;
                    dgwControl.Rows[3].Cells[1].Value = lbTexto.ForeColor;
                    dgwControl.Rows[4].Cells[1].Value = lbTexto.BackColor;
                }
            }
            this.Refresh();
        }

        private void dgwControl_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        private void efButtonImg1_Click(object sender, EventArgs e)
        {
            GetImage();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        private void GetImage()
        {
            Bitmap bmp = null;
            using Graphics source = this.CreateGraphics();
            Size size = pnpControl.Size;
            // The bitmap has the canvas size and is created from the form's Graphics.
            bmp = new Bitmap(size.Width, size.Height, source);
            using Graphics dest = Graphics.FromImage(bmp);
            IntPtr hdc = source.GetHdc();
            IntPtr hdc2 = dest.GetHdc();
            // Copies from the form's own device context at the canvas position, so whatever is on
            // screen over the canvas at that moment, such as the expanded property panel, ends up
            // in the image.
            BitBlt(hdc2, 0, 0, pnpControl.Width, pnpControl.Height, hdc, pnpControl.Left, pnpControl.Top, 13369376);
            // Both device contexts are released before the bitmap is saved and the Graphics
            // objects are disposed.
            source.ReleaseHdc(hdc);
            dest.ReleaseHdc(hdc2);
            SaveFileDialog sfd = new SaveFileDialog();
            // FilterIndex is 1-based: picking the PNG entry gives 4, which selects Png, and
            // entries 2 and 3 both give Jpeg.
            sfd.Filter = "Imagem BMP (.bmp)|*.bmp|Imagem JPEG (.jpeg)|*.jpeg|Imagem JPG (.jpg)|*.jpg  |Imagem PNG (.png)|*.png ";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // The format follows the type chosen in the dialog.
                bmp.Save(sfd.FileName, new[] { System.Drawing.Imaging.ImageFormat.Bmp, System.Drawing.Imaging.ImageFormat.Jpeg, System.Drawing.Imaging.ImageFormat.Jpeg, System.Drawing.Imaging.ImageFormat.Png }[sfd.FilterIndex - 1]);
            }
            // Disposed whether or not a file was saved.
            bmp.Dispose();
        }

        private void pnpControl_SizeChanged(object sender, EventArgs e)
        {
            // For the starting canvas this shows "W:290 H140".
            label3.Text = "W:" + pnpControl.Width.ToString() + " H" + pnpControl.Height.ToString();
        }
        private Color CanvasColor()
        {
            // A new dialog on each call, so it does not keep the last color picked; White is
            // returned on cancel.
            ColorDialog colorDialog1 = new ColorDialog();
            if (colorDialog1.ShowDialog() == DialogResult.OK)
            {
                return colorDialog1.Color;
            }
            return Color.White;
        }
    }
}
