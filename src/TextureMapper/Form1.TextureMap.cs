using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;

namespace TextureMapper
{
	/// <summary>
	/// The frame: the object that objectBox names, turned, moved and seen in perspective, drawn
	/// face by face into destImg by the mapper that the check boxes choose.
	/// </summary>
	public partial class Form1
	{
		float spin;
		float[] zbuff;
		Random random = new Random();

		unsafe private void TextureMap()
		{
			Stopwatch watch = Stopwatch.StartNew();
			float[][] faces = Model(objectBox.Text);
			int w = destImg.Width, h = destImg.Height;

			ZenteZa.TextureMapper mapper;
			if(halfBox.Checked) mapper = new ZenteZa.HMapper1();
			else if(fastBox.Checked) mapper = new ZenteZa.FastTextureMapper();
			else {
				ZenteZa.SimpleTextureMapper simple = new ZenteZa.SimpleTextureMapper();
				simple.Outline(outlineBox.Checked, 255, 255, 0);
				simple.CheckCoverage(coverBox.Checked);
				mapper = simple;
			}

			Graphics gr = Graphics.FromImage(destImg);
			gr.Clear(backBox.Checked ? Color.SteelBlue : Color.Black);
			gr.Dispose();

			// The mappers read and write 24-bit BGR.
			BitmapData tex = texImg.LockBits(new Rectangle(0, 0, texImg.Width, texImg.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			BitmapData dest = destImg.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
			mapper.SetTexture((byte*) tex.Scan0, (uint) tex.Stride, (uint) tex.Width, (uint) tex.Height);
			mapper.SetDest((byte*) dest.Scan0, (uint) dest.Stride, (uint) w, (uint) h);

			if(null == zbuff) zbuff = new float[w*h];
			if(depthBox.Checked)
				for(int i = 0; i < zbuff.Length; ++i) zbuff[i] = float.MaxValue;

			// Spin turns the object a degree further about x and y each frame.
			if(spinBox.Checked) spin += 1;
			double ax = (xRot.Value + spin)*Math.PI/180, ay = (yRot.Value + spin)*Math.PI/180, az = zRot.Value*Math.PI/180;
			float sinX = (float) Math.Sin(ax), cosX = (float) Math.Cos(ax), sinY = (float) Math.Sin(ay), cosY = (float) Math.Cos(ay);
			float sinZ = (float) Math.Sin(az), cosZ = (float) Math.Cos(az);
			// At zDepth 0 the eye is 4 from the object's centre and no corner is more than 1.8 from it,
			// so the object fills much of the box without leaving it.
			float dist = 4 + zDepth.Value/10f, f = Math.Min(w, h), cx = w*xOffBar.Value/100f, cy = h*yOffBar.Value/100f;

			int[] order = new int[faces.Length];
			for(int i = 0; i < order.Length; ++i) order[i] = i;
			if(randomBox.Checked)
				for(int i = order.Length - 1; i > 0; --i) {
					int j = random.Next(i + 1), t = order[i];
					order[i] = order[j]; order[j] = t;
				}

			float *coords = stackalloc float[5*8];
			fixed(float *z = zbuff) {
				if(depthBox.Checked) mapper.SetZBuffer(z, (uint) w, (uint) w, (uint) h);
				else mapper.SetZBuffer(null, 0, 0, 0);

				foreach(int i in order) {
					float[] face = faces[i];
					int sides = face.Length/3;
					// The texture lies on the face as seen along the axis that the face looks along most.
					float nx = (face[4] - face[1])*(face[8] - face[2]) - (face[5] - face[2])*(face[7] - face[1]);
					float ny = (face[5] - face[2])*(face[6] - face[0]) - (face[3] - face[0])*(face[8] - face[2]);
					float nz = (face[3] - face[0])*(face[7] - face[1]) - (face[4] - face[1])*(face[6] - face[0]);
					int axis = Math.Abs(nx) >= Math.Max(Math.Abs(ny), Math.Abs(nz)) ? 0 : Math.Abs(ny) >= Math.Abs(nz) ? 1 : 2;

					for(int k = 0; k < sides; ++k) {
						float x = face[k*3], y = face[k*3 + 1], zz = face[k*3 + 2];
						// turned about x, then y, then z
						float y1 = y*cosX - zz*sinX, z1 = y*sinX + zz*cosX;
						float x1 = x*cosY + z1*sinY, z2 = z1*cosY - x*sinY;
						float x2 = x1*cosZ - y1*sinZ, y2 = x1*sinZ + y1*cosZ;
						float d = z2 + dist;
						coords[k*5] = cx + f*x2/d;
						coords[k*5 + 1] = cy + f*y2/d;
						coords[k*5 + 2] = d;
						coords[k*5 + 3] = (face[k*3 + (axis + 1)%3] + 1)*127.5f;
						coords[k*5 + 4] = (face[k*3 + (axis + 2)%3] + 1)*127.5f;
					}
					if(texturedBox.Checked) mapper.DrawPoly(coords, sides);
					else mapper.DrawPoly(coords, sides, (byte) (255 - i*16), (byte) (64 + i*53%192), (byte) (64 + i*97%192));
				}
			}
			texImg.UnlockBits(tex);
			destImg.UnlockBits(dest);

			pictureBox.Image = destImg;
			pictureBox.Refresh();
			ticksText.Text = watch.ElapsedMilliseconds + " ms";
		}

		/// <summary>
		/// The faces of the named object, each a list of x, y, z corners from -1 to 1.
		/// </summary>
		static float[][] Model(string name)
		{
			List<float[]> faces = new List<float[]>();
			switch(name) {
			case "2 Tris":
				return new float[][] { new float[] {-1,-1,0, 1,-1,0, 1,1,0}, new float[] {-1,-1,0, 1,1,0, -1,1,0} };
			case "3 Tris": // a fan about the middle of the lower side
				return new float[][] { new float[] {0,1,0, -1,1,0, -1,-1,0}, new float[] {0,1,0, -1,-1,0, 1,-1,0}, new float[] {0,1,0, 1,-1,0, 1,1,0} };
			case "1 Quad":
				return new float[][] { new float[] {-1,-1,0, 1,-1,0, 1,1,0, -1,1,0} };
			case "2 Quads":
				return new float[][] { new float[] {-1,-.5f,0, 0,-.5f,0, 0,.5f,0, -1,.5f,0}, new float[] {0,-.5f,0, 1,-.5f,0, 1,.5f,0, 0,.5f,0} };
			case "4 Quads":
				for(int x = -1; x < 1; ++x)
					for(int y = -1; y < 1; ++y)
						faces.Add(new float[] {x,y,0, x+1,y,0, x+1,y+1,0, x,y+1,0});
				break;
			case "Octagon":
				float[] octagon = new float[24];
				for(int k = 0; k < 8; ++k) {
					octagon[k*3] = (float) Math.Cos((k + .5)*Math.PI/4);
					octagon[k*3 + 1] = (float) Math.Sin((k + .5)*Math.PI/4);
				}
				faces.Add(octagon);
				break;
			case "Tetrahedron":
				return new float[][] { new float[] {1,1,1, 1,-1,-1, -1,1,-1}, new float[] {1,1,1, -1,1,-1, -1,-1,1},
					new float[] {1,1,1, -1,-1,1, 1,-1,-1}, new float[] {1,-1,-1, -1,-1,1, -1,1,-1} };
			case "Cube":
			case "CubeOcta":
				// a square across each end of each axis, its corners going round it
				float[] ring = "Cube" == name ? new float[] {-1,-1, 1,-1, 1,1, -1,1} : new float[] {1,0, 0,1, -1,0, 0,-1};
				for(int a = 0; a < 3; ++a)
					for(int s = -1; s <= 1; s += 2) {
						float[] face = new float[12];
						for(int k = 0; k < 4; ++k) {
							face[k*3 + a] = s;
							face[k*3 + (a + 1)%3] = ring[k*2];
							face[k*3 + (a + 2)%3] = ring[k*2 + 1];
						}
						faces.Add(face);
					}
				// and the CubeOcta's triangle at each corner
				if("CubeOcta" == name)
					for(int c = 0; c < 8; ++c) {
						float x = (c & 1)*2 - 1, y = (c & 2) - 1, z = (c & 4)/2 - 1;
						faces.Add(new float[] {x,y,0, x,0,z, 0,y,z});
					}
				break;
			default: // 1 Tri
				return new float[][] { new float[] {-1,1,0, 1,1,0, 0,-1,0} };
			}
			return faces.ToArray();
		}
	}
}
