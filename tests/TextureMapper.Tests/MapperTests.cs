/*
 * Draws small polygons with each mapper straight into a byte buffer and checks single pixels. The
 * 8×8 BGR target sits between guard rows of zeros, and the 2×2 texture's distinct texels show
 * which one a pixel sampled. A depth buffer is passed only when a test fills one. The mappers are
 * checked against known colours and against each other.
 */
using System.Linq;
using Xunit;
using ZenteZa;

namespace TextureMapper.Tests
{
    public unsafe class MapperTests
    {
        /// <summary>
        /// Target width and height in pixels; Guard counts rows, not bytes.
        /// </summary>
        const int W = 8, H = 8, Guard = 8;
        // 2×2 BGR texels: texel (u, v) is B = 100*u + 1, G = 100*v + 1, R = 7.
        static readonly byte[] Texture = { 1,1,7, 101,1,7, 1,101,7, 101,101,7 };

        // An 8×8 target with Guard rows on either side, to catch writes off it.
        byte[] buffer = new byte[(H + 2*Guard)*W*3];
        /// <summary>
        /// Null unless a test fills it, in which case Draw hands it to the mapper as an 8-wide,
        /// 8-high z-buffer.
        /// </summary>
        float[] depth;

        static ZenteZa.TextureMapper Make(string name)
        {
            // Any name other than simple or fast gives HMapper1.
            return "simple" == name ? new SimpleTextureMapper() : "fast" == name ? (ZenteZa.TextureMapper) new FastTextureMapper() : new HMapper1();
        }

        // coords: x, y, z, u, v per vertex; drawn flat in color when one is given.
        void Draw(ZenteZa.TextureMapper m, float[] coords, params byte[] color)
        {
            fixed(byte* b = buffer, t = Texture) fixed(float* c = coords, z = depth) {
                // Texture stride is 6 bytes: two 3-byte texels, no padding.
                m.SetTexture(t, 6, 2, 2);
                // The target starts Guard rows into the buffer, so rows -8 to -1 and 8 to 15 catch
                // writes outside it.
                m.SetDest(b + Guard*W*3, W*3, W, H);
                if(null != depth) m.SetZBuffer(z, W, W, H);
                // Five floats a vertex, so 15 floats make a triangle.
                if(0 == color.Length) m.DrawPoly(c, coords.Length/5);
                else m.DrawPoly(c, coords.Length/5, color[0], color[1], color[2]);
            }
        }

        // B, G, R of the target's pixel; y may lie in the guard rows.
        byte[] At(int x, int y)
        {
            return buffer.Skip(((y + Guard)*W + x)*3).Take(3).ToArray();
        }

        /// <summary>
        /// Upper is the triangle where x + y &lt; 8, with u = x/4 and v = y/4, so each texel spans
        /// a 4×4 block; Lower fills the rest.
        /// </summary>
        static readonly float[] Upper = { 0,0,1,0,0, 8,0,1,2,0, 0,8,1,0,2 };
        static readonly float[] Lower = { 8,0,1,0,0, 8,8,1,0,0, 0,8,1,0,0 };

        [Theory]
        [InlineData("simple"), InlineData("fast"), InlineData("half")]
        public void DrawsTexturedAndFlatTriangles(string name)
        {
            ZenteZa.TextureMapper m = Make(name);
            Draw(m, Upper);
            Draw(m, Lower, 200, 150, 50);
            Assert.Equal(new byte[] { 1, 1, 7 }, At(1, 1));
            // Pixel (5, 1) has centre (5.5, 1.5): u = 1.375, v = 0.375, texel (1, 0), so B = 101.
            Assert.Equal(new byte[] { 101, 1, 7 }, At(5, 1));
            Assert.Equal(new byte[] { 1, 101, 7 }, At(1, 5));
            // The flat colour is given R, G, B and stored B, G, R.
            Assert.Equal(new byte[] { 50, 150, 200 }, At(6, 6));
            Assert.Equal(new byte[] { 50, 150, 200 }, At(4, 4));
        }

        // The square from (0.5, 0.5) to (6.5, 6.5) split along its diagonal, in either winding: pixel
        // centres lie on every edge, so the fill rule alone decides them.
        static readonly float[] First = { .5f,.5f,1,0,0, 6.5f,.5f,1,0,0, 6.5f,6.5f,1,0,0 };
        static readonly float[] Second = { .5f,.5f,1,0,0, .5f,6.5f,1,0,0, 6.5f,6.5f,1,0,0 };

        [Fact]
        public void SharedDiagonalIsCoveredOnce()
        {
            SimpleTextureMapper m = new SimpleTextureMapper();
            m.CheckCoverage(true);
            Draw(m, First, 1, 1, 1);
            Draw(m, Second);
            for(int y = 0; y < H; ++y)
                for(int x = 0; x < W; ++x)
                    Assert.Equal(Enumerable.Repeat((byte) (x < 6 && y < 6 ? 79 : 0), 3), At(x, y));
        }

        [Theory]
        [InlineData("simple"), InlineData("fast")]
        public void NearerPolygonWinsInEitherOrder(string name)
        {
            float[] near = { 0,0,1,0,0, 8,0,1,0,0, 8,8,1,0,0, 0,8,1,0,0 }, far = { 0,0,2,0,0, 8,0,2,0,0, 8,8,2,0,0, 0,8,2,0,0 };
            for(int order = 0; order < 2; ++order) {
                // A fresh depth buffer and mapper for each order, so the first order leaves
                // nothing behind.
                depth = Enumerable.Repeat(float.MaxValue, W*H).ToArray();
                ZenteZa.TextureMapper m = Make(name);
                Draw(m, order == 0 ? near : far, (byte) (order == 0 ? 10 : 90), 0, 0);
                Draw(m, order == 0 ? far : near, (byte) (order == 0 ? 90 : 10), 0, 0);
                // Red 10 is the near quad at z 1; it must win whether drawn first or second.
                Assert.Equal(new byte[] { 0, 0, 10 }, At(3, 3));
            }
        }

        [Fact]
        public void OutlineColorLandsOnTheEdges()
        {
            SimpleTextureMapper m = new SimpleTextureMapper();
            m.Outline(true, 255, 255, 0);
            Draw(m, Upper, 200, 150, 50);
            byte[] yellow = { 0, 255, 255 };
            Assert.Equal(yellow, At(0, 0));
            Assert.Equal(yellow, At(5, 0));
            Assert.Equal(yellow, At(0, 5));
            // (4, 3) has centre (4.5, 3.5) on the long edge x + y = 8; row 0 and column 0 lie
            // along the other two edges.
            Assert.Equal(yellow, At(4, 3));
            Assert.Equal(new byte[] { 50, 150, 200 }, At(2, 2));
        }

        [Theory]
        [InlineData("simple"), InlineData("fast"), InlineData("half")]
        public void PolygonOffTheTargetIsClipped(string name)
        {
            // The quad spans -4 to 12 across and 3 to 13 down, so only rows 3 to 7 of the target
            // lie inside; guard rows and rows 0 to 2 must keep red 0.
            Draw(Make(name), new float[] { -4,3,1,0,0, 12,3,1,0,0, 12,13,1,0,0, -4,13,1,0,0 }, 200, 150, 50);
            for(int y = -Guard; y < H + Guard; ++y)
                for(int x = 0; x < W; ++x)
                    Assert.Equal(y >= 3 && y < H ? 200 : 0, At(x, y)[2]);
        }

        [Theory]
        [InlineData("fast"), InlineData("half")]
        public void FillsTheSamePixelsAsTheSimpleMapper(string name)
        {
            float[] pentagon = { 0.2f,3.7f,1,0,0, 3.5f,0.4f,1,0,0, 7.9f,2.5f,1,0,0, 6.5f,7.5f,1,0,0, 1.5f,6.1f,1,0,0 };
            ZenteZa.TextureMapper[] mappers = { new SimpleTextureMapper(), Make(name) };
            byte[][] drawn = new byte[2][];
            for(int i = 0; i < 2; ++i) {
                // A fresh buffer per mapper, compared whole, so guard rows count too.
                buffer = new byte[buffer.Length];
                Draw(mappers[i], First, 10, 10, 10);
                Draw(mappers[i], Second, 20, 20, 20);
                // The pentagon's vertices lie off pixel centres, testing edges at odd slopes after
                // the shared diagonal.
                Draw(mappers[i], pentagon, 30, 30, 30);
                drawn[i] = buffer;
            }
            Assert.Equal(drawn[0], drawn[1]);
        }
    }
}
