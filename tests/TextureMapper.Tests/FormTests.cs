/*
 * Drives the real window through its named controls and reads back what it draws. Each test gets a
 * new shown Form1 with spin off, changes controls as a user would, and forces a frame by toggling
 * fastBox twice. The picture box's bitmap is then copied out as ARGB ints and judged by counting
 * non-black pixels, by grey tests, or pixel for pixel against another frame. The assembly
 * attribute makes the tests run one after another.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TextureMapper.Tests
{
    // The real window under Xvfb, its controls found by name; frames are drawn by the form's own code.
    public class FormTests : IDisposable
    {
        /// <summary>
        /// Opaque black as a signed ARGB int, the background when backBox is off; -1 is opaque
        /// white.
        /// </summary>
        const int Black = unchecked((int) 0xFF000000);
        readonly Form1 form = new Form1();

        public FormTests()
        {
            form.Show();
            // Spin off from the start, so a frame depends only on the controls a test sets and two
            // frames in a row can be compared.
            Check("spinBox", false);
        }

        public void Dispose()
        {
            form.Dispose();
        }

        T Get<T>(string name) where T : Control
        {
            // Searches child controls too; a name that matches nothing throws, since [0] of an
            // empty array is out of range.
            return (T) form.Controls.Find(name, true)[0];
        }

        void Check(string name, bool on)
        {
            Get<CheckBox>(name).Checked = on;
        }

        // As a user's scroll does: the bar's value, then its Scroll event.
        void Scroll(string name, int value)
        {
            HScrollBar bar = Get<HScrollBar>(name);
            // Setting Value alone raises no Scroll event, so OnScroll is called through reflection
            // to run the form's scroll handler, which the tests expect to update the bar's label
            // and draw.
            bar.Value = value;
            typeof(ScrollBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(bar, new object[] { new ScrollEventArgs(ScrollEventType.ThumbPosition, value) });
        }

        static void Pump(int ms)
        {
            // Runs queued window messages for about ms milliseconds, sleeping 5 ms between passes.
            for(Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < ms; System.Threading.Thread.Sleep(5))
                Application.DoEvents();
        }

        // ARGB pixels of the picture box's image, or of a given one.
        int[] Picture(Image image = null)
        {
            Bitmap bmp = (Bitmap) (image ?? Get<PictureBox>("pictureBox").Image);
            // Locking as 32bpp ARGB gives one int per pixel whatever the bitmap's own format; with
            // 4-byte pixels the stride is width*4, so one flat copy takes every row.
            BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] pixels = new int[bmp.Width*bmp.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            bmp.UnlockBits(data);
            return pixels;
        }

        // Toggling fastBox runs its handler, which draws a frame; the second toggle draws one with the
        // form's own choice of mapper.
        int[] Frame()
        {
            CheckBox fast = Get<CheckBox>("fastBox");
            // Two toggles leave fastBox as it was, so the frame after them uses the mapper the
            // other boxes choose.
            fast.Checked = !fast.Checked;
            fast.Checked = !fast.Checked;
            return Picture();
        }

        static int Drawn(int[] pixels)
        {
            return pixels.Count(p => p != Black);
        }

        static bool Grey(int p)
        {
            // True when blue, green and red bytes are equal, as for the texture's black, white and
            // any blend of them.
            return (p & 0xFF) == (p >> 8 & 0xFF) && (p & 0xFF) == (p >> 16 & 0xFF);
        }

        [Fact]
        public void StartShowsTheCheckerboardAndATurningObject()
        {
            using(Form1 started = new Form1()) {
                started.Show();
                Assert.Equal("Texture mapper", started.Text);
                int[] tex = Picture(((PictureBox) started.Controls.Find("texBox", false)[0]).Image);
                // texBox holds a 256-pixel-wide checkerboard of 32-pixel squares: index 8224 gives
                // x = 32 and y = 32, so (1 + 1) % 2 is 0 and that pixel is black.
                for(int i = 0; i < tex.Length; ++i)
                    Assert.Equal((i%256/32 + i/256/32)%2 == 0 ? Black : -1, tex[i]);
                PictureBox box = (PictureBox) started.Controls.Find("pictureBox", false)[0];
                // Nothing forces a frame here, so the form must draw one itself within 300 ms of
                // being shown.
                Pump(300);
                Assert.NotNull(box.Image);
                Assert.NotEqual(0, Drawn(Picture(box.Image)));
            }
        }

        [Fact]
        public void ObjectBoxChoosesTheShape()
        {
            int tri = Drawn(Frame());
            Get<ComboBox>("objectBox").Text = "1 Quad";
            // A quad has twice the 1 Tri's area, 4 against 2 in model units, so from the same view
            // it should cover about twice the pixels if the window starts on that triangle.
            Assert.InRange(Drawn(Frame()), 1.8*tri, 2.2*tri);
        }

        [Theory]
        [InlineData("xRot", "xText"), InlineData("yRot", "yText"), InlineData("zRot", "zText")]
        public void RotationBarsTurnTheObject(string bar, string label)
        {
            int[] before = Frame();
            Scroll(bar, 60);
            Assert.Equal("60", Get<Label>(label).Text);
            // The scroll handler alone must redraw: the picture is read without another Frame.
            Assert.NotEqual(before, Picture());
        }

        [Fact]
        public void DepthPushesTheObjectAway()
        {
            int near = Drawn(Frame());
            Scroll("zDepth", 50);
            Assert.Equal("50", Get<Label>("zDepthText").Text);
            // zDepth 50 puts the eye 9 from the centre instead of 4 when the bar starts at 0,
            // shrinking the object to about 4/9 across, a fifth in area.
            Assert.InRange(Drawn(Picture()), 1, near/2);
        }

        [Fact]
        public void OffsetBarsMoveTheObject()
        {
            int w = Get<PictureBox>("pictureBox").ClientSize.Width;
            // Mean column and row of non-black pixels, the object's centre on screen; the row
            // range below also uses w, so the box is taken as square.
            Func<int[], double> midX = p => Enumerable.Range(0, p.Length).Where(i => p[i] != Black).Average(i => i%w);
            Func<int[], double> midY = p => Enumerable.Range(0, p.Length).Where(i => p[i] != Black).Average(i => i/w);
            int[] before = Frame();
            Scroll("xOffBar", 70);
            Assert.Equal("70", Get<Label>("xOffText").Text);
            // cx is w*value/100, so going from 50 to 70 moves the centre 0.2*w right; the range
            // leaves room for perspective.
            Assert.InRange(midX(Picture()) - midX(before), 0.15*w, 0.25*w);
            Scroll("yOffBar", 30);
            Assert.Equal("30", Get<Label>("yOffText").Text);
            // From 50 to 30 moves the centre up by 0.2 of the height; the x shift leaves rows
            // alone, so the first frame is still the reference.
            Assert.InRange(midY(Picture()) - midY(before), -0.25*w, -0.15*w);
        }

        [Fact]
        public void SpinKeepsTurningOnlyWhileTicked()
        {
            Check("spinBox", true);
            int[] first = Frame();
            Pump(200);
            // While spinBox is ticked, pumped messages must bring new frames, each turned further.
            Assert.NotEqual(first, Picture());
            Check("spinBox", false);
            int[] still = Picture();
            Pump(200);
            // Once unticked, pumping again must leave the image unchanged.
            Assert.Equal(still, Picture());
        }

        [Fact]
        public void TexturedBoxChoosesTextureOrFlatColor()
        {
            Get<ComboBox>("objectBox").Text = "1 Quad";
            int[] textured = Frame();
            Assert.Contains(-1, textured);
            // The textured quad shows white squares and only greys; the flat frame must have no
            // white and some non-grey pixel.
            Assert.All(textured, p => Assert.True(Grey(p)));
            Check("texturedBox", false);
            int[] flat = Frame();
            Assert.DoesNotContain(-1, flat);
            Assert.Contains(flat, p => !Grey(p));
        }

        [Fact]
        public void OutlinesDrawTheEdges()
        {
            const int yellow = unchecked((int) 0xFFFFFF00);
            // 0xFFFFFF00 is red and green full, blue zero, the colour TextureMap passes to
            // Outline.
            Assert.DoesNotContain(yellow, Frame());
            Check("outlineBox", true);
            Assert.Contains(yellow, Frame());
        }

        [Fact]
        public void CoverageShowsEachPixelWrittenOnce()
        {
            Get<ComboBox>("objectBox").Text = "2 Tris";
            Check("depthBox", false);
            Check("coverBox", true);
            int[] frame = Frame();
            // 0xFF4F4F4F is 79 in each channel, what coverage checking leaves on a pixel written
            // once; the two triangles share a diagonal, and no pixel may show anything else.
            Assert.All(frame, p => Assert.True(p == Black || p == unchecked((int) 0xFF4F4F4F)));
            Assert.NotEqual(0, Drawn(frame));
        }

        void TurnedCube()
        {
            Get<ComboBox>("objectBox").Text = "Cube";
            Check("texturedBox", false);
            Scroll("xRot", 30);
            Scroll("yRot", 40);
        }

        [Fact]
        public void ZBufferHidesFartherFacesInAnyOrder()
        {
            TurnedCube();
            // With the depth buffer on, the image must not depend on the order faces are drawn in;
            // without it, the last face drawn wins where faces overlap, so the listed order gives
            // a different image.
            int[] listed = Frame();
            Check("randomBox", true);
            for(int i = 0; i < 5; ++i)
                Assert.Equal(listed, Frame());
            Check("randomBox", false);
            Check("depthBox", false);
            Assert.NotEqual(listed, Frame());
        }

        [Fact]
        public void HalfPlaneMapperCoversTheSamePixels()
        {
            Get<ComboBox>("objectBox").Text = "4 Quads";
            Check("texturedBox", false);
            Check("coverBox", true);
            int[] simple = Frame();
            Check("halfBox", true);
            int[] half = Frame();
            // Equal black masks mean the half-plane mapper fills exactly the simple mapper's
            // pixels; its pixels are not grey because TextureMap sets coverage only on the simple
            // mapper, so it draws flat colours.
            Assert.Equal(simple.Select(p => p == Black), half.Select(p => p == Black));
            Assert.Contains(half, p => !Grey(p));
        }

        [Fact]
        public void BackgroundBoxChoosesThePlainColor()
        {
            // Pixel 0 is the top-left corner, background in the frame: black, then SteelBlue,
            // which is neither black nor white.
            Assert.Equal(Black, Frame()[0]);
            Check("backBox", true);
            int back = Frame()[0];
            Assert.NotEqual(Black, back);
            Assert.NotEqual(-1, back);
        }

        [Fact]
        public void RandomOrderChangesTheDrawingOrderEachFrame()
        {
            TurnedCube();
            Check("depthBox", false);
            int[] listed = Frame();
            Assert.Equal(listed, Frame());
            Check("randomBox", true);
            // One shuffle may draw overlapping faces in an order that gives the listed image, so
            // ten frames are tried and one that differs is enough.
            Assert.Contains(Enumerable.Range(0, 10).Select(i => Frame()), f => !f.SequenceEqual(listed));
        }

        [Fact]
        public void FastBoxDrawsWithTheFastMapperAtOnce()
        {
            Check("coverBox", true);
            // Coverage colouring replaces the texture, so no white shows; ticking fastBox redraws
            // at once with the fast mapper, which gets no coverage setting, so white texels
            // appear.
            Assert.DoesNotContain(-1, Frame());
            Check("fastBox", true);
            Assert.Contains(-1, Picture());
        }

        [Fact]
        public void TicksTextShowsTheFrameTime()
        {
            // Cleared first, so the match proves this frame wrote it.
            Get<Label>("ticksText").Text = "";
            Frame();
            Assert.Matches("^[0-9]+ ms$", Get<Label>("ticksText").Text);
        }
    }
}
