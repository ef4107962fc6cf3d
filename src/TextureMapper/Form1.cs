/*
 * A Windows Forms window that builds a 256 by 256 black and white checkerboard texture when it
 * loads, shows it in texBox, and allocates destImg at the size of pictureBox's client area.
 * Rotation, depth and offset scroll bars each copy their value into a label and call TextureMap. A
 * 10 ms timer, running from startup because Spin starts checked, calls TextureMap and then forces
 * both picture boxes to repaint. The Spin check box starts and stops that timer, and the Fast
 * mapper check box calls TextureMap and repaints pictureBox.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TextureMapper
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Checkerboard texture, null until Form1_Load fills it and then assigned to texBox.Image.
		/// </summary>
		Bitmap texImg;
		/// <summary>
		/// Bitmap sized in Form1_Load to pictureBox's client area, so its size is fixed at load
		/// time.
		/// </summary>
		Bitmap destImg;
		private System.Windows.Forms.HScrollBar xRot;
		private System.Windows.Forms.HScrollBar yRot;
		private System.Windows.Forms.HScrollBar zRot;
		private System.Windows.Forms.HScrollBar zDepth;
		private System.Windows.Forms.Label xText;
		private System.Windows.Forms.Label yText;
		private System.Windows.Forms.Label zText;
		private System.Windows.Forms.CheckBox coverBox;
		private System.Windows.Forms.CheckBox spinBox;
		private System.Windows.Forms.CheckBox texturedBox;
		private System.Windows.Forms.CheckBox outlineBox;
		private System.Windows.Forms.ComboBox objectBox;
		private System.Windows.Forms.CheckBox depthBox;
		private System.Windows.Forms.CheckBox halfBox;
		private System.Windows.Forms.CheckBox backBox;
		private System.Windows.Forms.CheckBox randomBox;
		/// <summary>
		/// Created with the components container, so Dispose releases it along with that container.
		/// </summary>
		private System.Windows.Forms.Timer spinTimer;
		private System.Windows.Forms.HScrollBar xOffBar;
		private System.Windows.Forms.Label xOffText;
		private System.Windows.Forms.HScrollBar yOffBar;
		private System.Windows.Forms.Label yOffText;
		private System.Windows.Forms.Label ticksText;
		private System.Windows.Forms.CheckBox fastBox;
		private System.Windows.Forms.Label zDepthText;
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.PictureBox texBox;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components, including the timer, are released only on an explicit dispose
			// and not from a finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.texBox = new System.Windows.Forms.PictureBox();
            this.xRot = new System.Windows.Forms.HScrollBar();
            this.yRot = new System.Windows.Forms.HScrollBar();
            this.zRot = new System.Windows.Forms.HScrollBar();
            this.zDepth = new System.Windows.Forms.HScrollBar();
            this.xText = new System.Windows.Forms.Label();
            this.yText = new System.Windows.Forms.Label();
            this.zText = new System.Windows.Forms.Label();
            this.zDepthText = new System.Windows.Forms.Label();
            this.spinBox = new System.Windows.Forms.CheckBox();
            this.coverBox = new System.Windows.Forms.CheckBox();
            this.texturedBox = new System.Windows.Forms.CheckBox();
            this.outlineBox = new System.Windows.Forms.CheckBox();
            this.objectBox = new System.Windows.Forms.ComboBox();
            this.depthBox = new System.Windows.Forms.CheckBox();
            this.halfBox = new System.Windows.Forms.CheckBox();
            this.backBox = new System.Windows.Forms.CheckBox();
            this.randomBox = new System.Windows.Forms.CheckBox();
            this.spinTimer = new System.Windows.Forms.Timer(this.components);
            this.xOffBar = new System.Windows.Forms.HScrollBar();
            this.xOffText = new System.Windows.Forms.Label();
            this.yOffBar = new System.Windows.Forms.HScrollBar();
            this.yOffText = new System.Windows.Forms.Label();
            this.ticksText = new System.Windows.Forms.Label();
            this.fastBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBox.Location = new System.Drawing.Point(32, 24);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(328, 344);
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;
            // 
            // texBox
            // 
            this.texBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.texBox.Location = new System.Drawing.Point(376, 24);
            this.texBox.Name = "texBox";
            this.texBox.Size = new System.Drawing.Size(360, 344);
            this.texBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.texBox.TabIndex = 0;
            this.texBox.TabStop = false;
            // 
            // xRot
            // 
            this.xRot.Location = new System.Drawing.Point(32, 528);
            this.xRot.Maximum = 360;
            this.xRot.Name = "xRot";
            this.xRot.Size = new System.Drawing.Size(336, 21);
            this.xRot.TabIndex = 4;
            this.xRot.Scroll += new System.Windows.Forms.ScrollEventHandler(this.xRot_Scroll);
            // 
            // yRot
            // 
            this.yRot.Location = new System.Drawing.Point(32, 552);
            this.yRot.Maximum = 360;
            this.yRot.Name = "yRot";
            this.yRot.Size = new System.Drawing.Size(336, 21);
            this.yRot.TabIndex = 5;
            this.yRot.Scroll += new System.Windows.Forms.ScrollEventHandler(this.yRot_Scroll);
            // 
            // zRot
            // 
            this.zRot.Location = new System.Drawing.Point(32, 576);
            this.zRot.Maximum = 360;
            this.zRot.Name = "zRot";
            this.zRot.Size = new System.Drawing.Size(336, 21);
            this.zRot.TabIndex = 6;
            this.zRot.Scroll += new System.Windows.Forms.ScrollEventHandler(this.zRot_Scroll);
            // 
            // zDepth
            // 
            this.zDepth.Location = new System.Drawing.Point(32, 600);
            this.zDepth.Name = "zDepth";
            this.zDepth.Size = new System.Drawing.Size(336, 21);
            this.zDepth.TabIndex = 7;
            this.zDepth.Scroll += new System.Windows.Forms.ScrollEventHandler(this.zDepth_Scroll);
            // 
            // xText
            // 
            this.xText.Location = new System.Drawing.Point(400, 528);
            this.xText.Name = "xText";
            this.xText.TabIndex = 2;
            this.xText.Text = "0";
            // 
            // yText
            // 
            this.yText.Location = new System.Drawing.Point(400, 552);
            this.yText.Name = "yText";
            this.yText.TabIndex = 2;
            this.yText.Text = "0";
            // 
            // zText
            // 
            this.zText.Location = new System.Drawing.Point(400, 576);
            this.zText.Name = "zText";
            this.zText.TabIndex = 2;
            this.zText.Text = "0";
            // 
            // zDepthText
            // 
            this.zDepthText.Location = new System.Drawing.Point(400, 600);
            this.zDepthText.Name = "zDepthText";
            this.zDepthText.TabIndex = 2;
            this.zDepthText.Text = "0";
            // 
            // spinBox
            // 
            this.spinBox.Checked = true;
            this.spinBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.spinBox.Location = new System.Drawing.Point(40, 392);
            this.spinBox.Name = "spinBox";
            this.spinBox.Size = new System.Drawing.Size(64, 24);
            this.spinBox.TabIndex = 0;
            this.spinBox.Text = "Spin";
            this.spinBox.CheckedChanged += new System.EventHandler(this.spinBox_CheckedChanged);
            // 
            // coverBox
            // 
            this.coverBox.Location = new System.Drawing.Point(40, 464);
            this.coverBox.Name = "coverBox";
            this.coverBox.Size = new System.Drawing.Size(136, 24);
            this.coverBox.TabIndex = 3;
            this.coverBox.Text = "Check coverage";
            // 
            // texturedBox
            // 
            this.texturedBox.Checked = true;
            this.texturedBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.texturedBox.Location = new System.Drawing.Point(40, 416);
            this.texturedBox.Name = "texturedBox";
            this.texturedBox.TabIndex = 1;
            this.texturedBox.Text = "Textured";
            // 
            // outlineBox
            // 
            this.outlineBox.Location = new System.Drawing.Point(40, 440);
            this.outlineBox.Name = "outlineBox";
            this.outlineBox.TabIndex = 2;
            this.outlineBox.Text = "Outlines";
            // 
            // objectBox
            // 
            this.objectBox.Items.AddRange(new object[] {
                                                           "1 Tri",
                                                           "2 Tris",
                                                           "3 Tris",
                                                           "1 Quad",
                                                           "2 Quads",
                                                           "4 Quads",
                                                           "Octagon",
                                                           "Tetrahedron",
                                                           "Cube",
                                                           "CubeOcta"});
            this.objectBox.Location = new System.Drawing.Point(576, 472);
            this.objectBox.Name = "objectBox";
            this.objectBox.Size = new System.Drawing.Size(121, 24);
            this.objectBox.TabIndex = 8;
            this.objectBox.Text = "1 Tri";
            // 
            // depthBox
            // 
            this.depthBox.Checked = true;
            this.depthBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.depthBox.Location = new System.Drawing.Point(40, 488);
            this.depthBox.Name = "depthBox";
            this.depthBox.Size = new System.Drawing.Size(136, 24);
            this.depthBox.TabIndex = 3;
            this.depthBox.Text = "Use z-buffer";
            // 
            // halfBox
            // 
            this.halfBox.Location = new System.Drawing.Point(208, 392);
            this.halfBox.Name = "halfBox";
            this.halfBox.Size = new System.Drawing.Size(96, 24);
            this.halfBox.TabIndex = 0;
            this.halfBox.Text = "Half plane";
            // 
            // backBox
            // 
            this.backBox.Location = new System.Drawing.Point(208, 424);
            this.backBox.Name = "backBox";
            this.backBox.Size = new System.Drawing.Size(96, 24);
            this.backBox.TabIndex = 0;
            this.backBox.Text = "Background";
            // 
            // randomBox
            // 
            this.randomBox.Location = new System.Drawing.Point(208, 456);
            this.randomBox.Name = "randomBox";
            this.randomBox.Size = new System.Drawing.Size(120, 24);
            this.randomBox.TabIndex = 0;
            this.randomBox.Text = "Random order";
            // 
            // spinTimer
            // 
            this.spinTimer.Enabled = true;
            this.spinTimer.Interval = 10;
            this.spinTimer.Tick += new System.EventHandler(this.spinTimer_Tick);
            // 
            // xOffBar
            // 
            this.xOffBar.Location = new System.Drawing.Point(400, 400);
            this.xOffBar.Name = "xOffBar";
            this.xOffBar.Size = new System.Drawing.Size(224, 21);
            this.xOffBar.TabIndex = 4;
            this.xOffBar.Value = 50;
            this.xOffBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.xOffBar_Scroll);
            // 
            // xOffText
            // 
            this.xOffText.Location = new System.Drawing.Point(640, 400);
            this.xOffText.Name = "xOffText";
            this.xOffText.Size = new System.Drawing.Size(64, 23);
            this.xOffText.TabIndex = 2;
            this.xOffText.Text = "0";
            // 
            // yOffBar
            // 
            this.yOffBar.Location = new System.Drawing.Point(400, 432);
            this.yOffBar.Name = "yOffBar";
            this.yOffBar.Size = new System.Drawing.Size(224, 21);
            this.yOffBar.TabIndex = 10;
            this.yOffBar.Value = 50;
            this.yOffBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.yOffBar_Scroll);
            // 
            // yOffText
            // 
            this.yOffText.Location = new System.Drawing.Point(640, 432);
            this.yOffText.Name = "yOffText";
            this.yOffText.Size = new System.Drawing.Size(64, 23);
            this.yOffText.TabIndex = 9;
            this.yOffText.Text = "0";
            // 
            // ticksText
            // 
            this.ticksText.Location = new System.Drawing.Point(208, 488);
            this.ticksText.Name = "ticksText";
            this.ticksText.Size = new System.Drawing.Size(136, 23);
            this.ticksText.TabIndex = 11;
            this.ticksText.Text = "10 ms";
            // 
            // fastBox
            // 
            this.fastBox.Location = new System.Drawing.Point(600, 544);
            this.fastBox.Name = "fastBox";
            this.fastBox.TabIndex = 12;
            this.fastBox.Text = "Fast mapper";
            this.fastBox.CheckedChanged += new System.EventHandler(this.fastBox_CheckedChanged);
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.ClientSize = new System.Drawing.Size(760, 640);
            this.Controls.Add(this.fastBox);
            this.Controls.Add(this.ticksText);
            this.Controls.Add(this.yOffBar);
            this.Controls.Add(this.yOffText);
            this.Controls.Add(this.objectBox);
            this.Controls.Add(this.texturedBox);
            this.Controls.Add(this.coverBox);
            this.Controls.Add(this.spinBox);
            this.Controls.Add(this.xText);
            this.Controls.Add(this.xRot);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.texBox);
            this.Controls.Add(this.yRot);
            this.Controls.Add(this.zRot);
            this.Controls.Add(this.zDepth);
            this.Controls.Add(this.yText);
            this.Controls.Add(this.zText);
            this.Controls.Add(this.zDepthText);
            this.Controls.Add(this.outlineBox);
            this.Controls.Add(this.depthBox);
            this.Controls.Add(this.halfBox);
            this.Controls.Add(this.backBox);
            this.Controls.Add(this.randomBox);
            this.Controls.Add(this.xOffBar);
            this.Controls.Add(this.xOffText);
            this.Name = "Form1";
            this.Text = "Texture mapper";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

		}
		#endregion

		private void Form1_Load(object sender, System.EventArgs e)
		{
			Graphics texgr;
			SolidBrush brush;
			Color color;

			texImg = new Bitmap(256,256);
			// ClientSize leaves out the Fixed3D border, so the bitmap matches the drawable
			// interior of pictureBox.
			destImg = new Bitmap(pictureBox.ClientSize.Width, pictureBox.ClientSize.Height);

			int top, cellWidth;
			int ht, wd;
			int cellHeight;
			int row, left, column;

			// All cells are drawn through this one Graphics, which is disposed once the loops
			// finish.
			texgr = Graphics.FromImage(texImg);
			ht = texImg.Height;
			wd = texImg.Width;
			
			// With a 256 by 256 texture this gives an 8 by 8 board of 32 pixel cells.
			cellWidth = wd/8;
			cellHeight = ht/8;

			// top restarts at 0 for every column.
			for(column=0, left = 0 ;column<8;++column) 
			{
				for(row=0, top=0; row<8;++row) 
				{
					// Adjacent cells differ by one in row+column, so the low bit alternates and scaling
					// by 255 gives black or white, e.g. row=2, column=3 is 5, so c is 255.
					int c = (row+column)&1;
					c *= 255;
					color = Color.FromArgb(c,c,c);
					// A new brush is made for each cell and disposed right after FillRectangle, so
					// 64 brushes are created and freed in turn.
					brush = new SolidBrush(color);
					texgr.FillRectangle(brush,left,top,cellWidth,cellHeight);
					brush.Dispose();
					top += cellHeight;
				}
				left += cellWidth;
			}
			texgr.Dispose();
			// Invalidate followed by Update repaints texBox at once instead of waiting for the
			// next paint message.
			texBox.Image = texImg;
			texBox.Invalidate();
			texBox.Update();
	}

		/// <summary>
		/// The rotation bars run from 0 to 360, and the value shown in the label is the raw scroll
		/// position.
		/// </summary>
		private void xRot_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			xText.Text = xRot.Value.ToString();
			
			TextureMap();
		}

		private void yRot_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			yText.Text = yRot.Value.ToString();
			
			TextureMap();
		}

		private void zRot_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			zText.Text = zRot.Value.ToString();
			
			TextureMap();
		}

		private void zDepth_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			zDepthText.Text = zDepth.Value.ToString();
			
			TextureMap();
		}

		private void xOffBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			xOffText.Text = xOffBar.Value.ToString();
			
			TextureMap();
		}

		private void yOffBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			yOffText.Text = yOffBar.Value.ToString();
			
			TextureMap();
		}

		/// <summary>
		/// TextureMap runs before the repaint, so each tick displays the result of that tick's
		/// call.
		/// </summary>
		private void spinTimer_Tick(object sender, System.EventArgs e)
		{
			TextureMap();
			pictureBox.Invalidate();
			pictureBox.Update();
			texBox.Invalidate();
			texBox.Update();
		}

		/// <summary>
		/// Unchecking stops the ticks, after which only scroll and Fast mapper events call
		/// TextureMap.
		/// </summary>
		private void spinBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if(spinBox.Checked) {
				spinTimer.Start();
			} else {
				spinTimer.Stop();
				}
		}

		/// <summary>
		/// Only pictureBox is repainted here, because the checkerboard in texBox is never redrawn
		/// after load.
		/// </summary>
		private void fastBox_CheckedChanged(object sender, System.EventArgs e)
		{
			TextureMap();
			pictureBox.Invalidate();
			pictureBox.Update();
		}

	}
}
