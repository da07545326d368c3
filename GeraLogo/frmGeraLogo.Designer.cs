namespace GeraLogo
{
    partial class frmGeraLogo
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGeraLogo));
            this.pnpControl = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.efButtonImg1 = new Util.EFComp.EFButtonImg();
            this.btnNew = new System.Windows.Forms.Button();
            this.btnImage = new System.Windows.Forms.Button();
            this.txtWidth = new System.Windows.Forms.TextBox();
            this.txtHeight = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlProp = new System.Windows.Forms.Panel();
            this.dgwControl = new System.Windows.Forms.DataGridView();
            this.name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.controle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cbbComp = new System.Windows.Forms.ComboBox();
            this.exp = new System.Windows.Forms.Button();
            this.efControlBox1 = new Util.EFComp.EFControlBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.controlMoverOrResizer2 = new ControlMoverOrResizer();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.efButtonImg1)).BeginInit();
            this.pnlProp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgwControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pnpControl
            // 
            this.pnpControl.BackColor = System.Drawing.Color.White;
            this.pnpControl.Location = new System.Drawing.Point(54, 45);
            this.pnpControl.Name = "pnpControl";
            this.pnpControl.Size = new System.Drawing.Size(417, 197);
            this.pnpControl.TabIndex = 0;
            this.pnpControl.SizeChanged += new System.EventHandler(this.pnpControl_SizeChanged);
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panel2.BackColor = System.Drawing.Color.Gray;
            this.panel2.Controls.Add(this.efButtonImg1);
            this.panel2.Controls.Add(this.btnNew);
            this.panel2.Controls.Add(this.btnImage);
            this.panel2.Location = new System.Drawing.Point(2, 22);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(50, 235);
            this.panel2.TabIndex = 1;
            // 
            // efButtonImg1
            // 
            this.efButtonImg1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.efButtonImg1.BackColor = System.Drawing.Color.Orange;
            this.efButtonImg1.Image = ((System.Drawing.Image)(resources.GetObject("efButtonImg1.Image")));
            this.efButtonImg1.ImageActive = null;
            this.efButtonImg1.Location = new System.Drawing.Point(3, 205);
            this.efButtonImg1.Name = "efButtonImg1";
            this.efButtonImg1.Size = new System.Drawing.Size(45, 27);
            this.efButtonImg1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.efButtonImg1.TabIndex = 8;
            this.efButtonImg1.TabStop = false;
            this.efButtonImg1.Zoom = 10;
            this.efButtonImg1.Click += new System.EventHandler(this.efButtonImg1_Click);
            // 
            // btnNew
            // 
            this.btnNew.Location = new System.Drawing.Point(3, 35);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(44, 36);
            this.btnNew.TabIndex = 5;
            this.btnNew.Text = "New Label";
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // btnImage
            // 
            this.btnImage.Location = new System.Drawing.Point(3, 1);
            this.btnImage.Name = "btnImage";
            this.btnImage.Size = new System.Drawing.Size(44, 34);
            this.btnImage.TabIndex = 4;
            this.btnImage.Text = "New Image";
            this.btnImage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnImage.UseVisualStyleBackColor = true;
            this.btnImage.Click += new System.EventHandler(this.btnImage_Click);
            // 
            // txtWidth
            // 
            this.txtWidth.Location = new System.Drawing.Point(211, 22);
            this.txtWidth.Name = "txtWidth";
            this.txtWidth.Size = new System.Drawing.Size(34, 20);
            this.txtWidth.TabIndex = 7;
            this.txtWidth.Text = "140";
            this.txtWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtWidth.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtWidth_KeyPress);
            // 
            // txtHeight
            // 
            this.txtHeight.Location = new System.Drawing.Point(101, 22);
            this.txtHeight.Name = "txtHeight";
            this.txtHeight.Size = new System.Drawing.Size(34, 20);
            this.txtHeight.TabIndex = 6;
            this.txtHeight.Text = "290";
            this.txtHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtHeight.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtWidth_KeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(139, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Comprimento";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(60, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Largura";
            // 
            // pnlProp
            // 
            this.pnlProp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlProp.BackColor = System.Drawing.Color.Gray;
            this.pnlProp.Controls.Add(this.dgwControl);
            this.pnlProp.Controls.Add(this.cbbComp);
            this.pnlProp.Controls.Add(this.exp);
            this.pnlProp.Location = new System.Drawing.Point(394, 20);
            this.pnlProp.Name = "pnlProp";
            this.pnlProp.Size = new System.Drawing.Size(100, 235);
            this.pnlProp.TabIndex = 9;
            this.pnlProp.Click += new System.EventHandler(this.pnlProp_Click);
            // 
            // dgwControl
            // 
            this.dgwControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgwControl.AllowUserToAddRows = false;
            this.dgwControl.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgwControl.ColumnHeadersVisible = false;
            this.dgwControl.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.name,
            this.controle});
            this.dgwControl.EnableHeadersVisualStyles = false;
            this.dgwControl.Location = new System.Drawing.Point(-19, 24);
            this.dgwControl.Name = "dgwControl";
            this.dgwControl.RowHeadersVisible = false;
            this.dgwControl.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.dgwControl.Size = new System.Drawing.Size(117, 210);
            this.dgwControl.TabIndex = 11;
            this.dgwControl.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgwControl_CellClick);
            this.dgwControl.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgwControl_CellFormatting);
            this.dgwControl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dgwControl_KeyPress);
            // 
            // name
            // 
            this.name.HeaderText = "name";
            this.name.Name = "name";
            this.name.ReadOnly = true;
            this.name.Width = 50;
            // 
            // controle
            // 
            this.controle.HeaderText = "controle";
            this.controle.Name = "controle";
            this.controle.Width = 50;
            // 
            // cbbComp
            // 
            this.cbbComp.FormattingEnabled = true;
            this.cbbComp.Location = new System.Drawing.Point(7, 0);
            this.cbbComp.Name = "cbbComp";
            this.cbbComp.Size = new System.Drawing.Size(94, 21);
            this.cbbComp.TabIndex = 10;
            this.cbbComp.SelectedIndexChanged += new System.EventHandler(this.cbbComp_SelectedIndexChanged);
            // 
            // exp
            // 
            this.exp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.exp.Location = new System.Drawing.Point(0, -1);
            this.exp.Name = "exp";
            this.exp.Size = new System.Drawing.Size(8, 235);
            this.exp.TabIndex = 9;
            this.exp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.exp.UseVisualStyleBackColor = true;
            this.exp.MouseEnter += new System.EventHandler(this.exp_MouseEnter);
            this.exp.MouseLeave += new System.EventHandler(this.exp_MouseLeave);
            this.exp.MouseHover += new System.EventHandler(this.exp_MouseHover);
            // 
            // efControlBox1
            // 
            this.efControlBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.efControlBox1.BackColor = System.Drawing.Color.Transparent;
            this.efControlBox1.ColorHover = System.Drawing.Color.Silver;
            this.efControlBox1.Controle = Util.EFComp.EFControlBox.controle.Todos;
            this.efControlBox1.Location = new System.Drawing.Point(437, -1);
            this.efControlBox1.Name = "efControlBox1";
            this.efControlBox1.Size = new System.Drawing.Size(60, 19);
            this.efControlBox1.TabIndex = 11;
            this.efControlBox1.Text = "efControlBox1";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(2, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(21, 17);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 12;
            this.pictureBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Red;
            this.label3.Location = new System.Drawing.Point(68, 245);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(35, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "label3";
            // 
            // controlMoverOrResizer2
            // 
            this.controlMoverOrResizer2.Component = this;
            // 
            // frmGeraLogo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.ClientSize = new System.Drawing.Size(499, 267);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.txtWidth);
            this.Controls.Add(this.efControlBox1);
            this.Controls.Add(this.txtHeight);
            this.Controls.Add(this.pnlProp);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.pnpControl);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmGeraLogo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmGeraLogo";
            this.Activated += new System.EventHandler(this.Form1_Activated);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Form1_KeyPress);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.efButtonImg1)).EndInit();
            this.pnlProp.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgwControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Panel pnpControl;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Button btnImage;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtWidth;
        private System.Windows.Forms.TextBox txtHeight;
        private System.Windows.Forms.Panel pnlProp;
        private System.Windows.Forms.Button exp;
        private System.Windows.Forms.ComboBox cbbComp;
        private System.Windows.Forms.DataGridView dgwControl;
        private System.Windows.Forms.DataGridViewTextBoxColumn name;
        private System.Windows.Forms.DataGridViewTextBoxColumn controle;
        private Util.EFComp.EFButtonImg efButtonImg1;
        private Util.EFComp.EFControlBox efControlBox1;
        private ControlMoverOrResizer controlMoverOrResizer1;
        private ControlMoverOrResizer controlMoverOrResizer2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label3;
    }
}
