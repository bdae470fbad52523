/*
 * Checks the camera's direct line drawing and the test scenes that use it. Items are stored by
 * layer and key, layers are drawn lowest first with a per-layer pixel displacement, and the engine
 * host records each drawn line strip with its viewport vertices and color. The helpers turn world
 * points into expected viewport vertices, so vertex checks compare against the camera's own
 * projection. Other tests follow the test-mode brackets and their fading shadows, the test
 * animation's flights within the camera bounds, and how the player's bound drawing splits a box
 * into arms, a centre cross and offset shadow layers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TestToolsTests
    {
        private static CameraDirectDraw.LineStripWC Strip(params Vector3[] Points)
        {
            // Every strip built here uses the camera's default material and white, so color
            // assertions start from white.
            return new CameraDirectDraw.LineStripWC(Camera.main.GetComponent<CameraDirectDraw>().DefaultMaterial, Color.white, Points);
        }

        /// <summary>
        /// Projects each world point to screen pixels, adds the displacement in pixels, and
        /// converts back to viewport, matching to four decimals; drawn vertices are therefore in
        /// viewport units and displacements in pixels.
        /// </summary>
        private static void AssertVertices(GL.LineStrip Drawn, Vector2 Displacement, params Vector3[] WorldPoints)
        {
            Assert.Equal(WorldPoints.Length, Drawn.Vertices.Count);
            for (int Index = 0; Index < WorldPoints.Length; Index++)
            {
                Vector3 Screen = Camera.main.WorldToScreenPoint(WorldPoints[Index]);
                Vector3 Expected = Camera.main.ScreenToViewportPoint(new Vector3(Screen.x + Displacement.x, Screen.y + Displacement.y, 0f));
                Assert.Equal(Expected.x, Drawn.Vertices[Index].x, 4);
                Assert.Equal(Expected.y, Drawn.Vertices[Index].y, 4);
            }
        }

        [Fact]
        public void TestModeDrawsTheSpotBracketsWithShadowsThenFadesAndRemovesThem()
        {
            Kiosk.Load("TestMode");
            Kiosk.StepUntil(() => EngineHost.DrawnLineStrips.Count > 0, 5f);
            Assert.Contains("Controller Test Mode has send Play", EngineHost.Logs);
            // Four brackets and a centre cross, on the visible layer and two shadow layers.
            Assert.Equal(18, EngineHost.DrawnLineStrips.Count);
            // The first strip drawn is a half-transparent black shadow and the last is white,
            // which fits lower layers being drawn first.
            Assert.Equal(new Color(0f, 0f, 0f, 0.5f).ToString(), EngineHost.DrawnLineStrips[0].Color.ToString());
            Assert.Equal(Color.white.ToString(), EngineHost.DrawnLineStrips[17].Color.ToString());
            Vector3 Start = Camera.main.transform.position;
            Kiosk.StepUntil(() => EngineHost.DrawnLineStrips.Count == 12, 10f);
            // A larger z means the camera has moved in towards the picture.
            Assert.True(Camera.main.transform.position.z > Start.z);
            float Alpha = EngineHost.DrawnLineStrips[11].Color.a;
            Kiosk.Do("wait 0.5");
            Assert.True(EngineHost.DrawnLineStrips[11].Color.a < Alpha);
            // While fading, the first strip's alpha stays at half the alpha of the twelfth.
            Assert.Equal(EngineHost.DrawnLineStrips[11].Color.a * 0.5f, EngineHost.DrawnLineStrips[0].Color.a, 3);
            Kiosk.StepUntil(() => EngineHost.DrawnLineStrips.Count == 0, 2f);
            // The next brackets show after the two-second break and the half-second zoom out.
            Kiosk.StepUntil(() => EngineHost.DrawnLineStrips.Count > 0, 4.5f);
        }

        [Fact]
        public void TestModeStopsOnAResizeWithAQueryPendingAndCanPlayAgain()
        {
            Kiosk.Load("TestMode");
            Kiosk.Do("wait 3");
            TestModeController TestMode = Kiosk.Mode<TestModeController>();
            // The pause is queried before the resize, so the resize arrives with that query
            // pending.
            Assert.True(TestMode.QueryPause());
            Kiosk.Do("resize 1280 1024");
            Kiosk.StepUntil(() => EngineHost.Logs.Contains("Controller Test Mode has send Stop"), 10f);
            Assert.True(TestMode.QueryPlay());
        }

        [Fact]
        public void TestAnimationFliesInsideTheCameraBoundsAndRestartsOnResize()
        {
            Kiosk.Load("TestAnimation");
            Kiosk.Do("wait 1");
            PictureCameraController Controller = Kiosk.Player.CameraController;
            Vector3 Whole = Controller.transform.position;
            Assert.Equal(-1f / Mathf.Tan(30f * Mathf.Deg2Rad), Whole.z, 3);
            Kiosk.Do("wait 4");
            Vector3 Position = Controller.transform.position;
            Assert.NotEqual(Whole, Position);
            Assert.InRange(Position.x, Controller.CameraBounds.min.x, Controller.CameraBounds.max.x);
            Assert.InRange(Position.y, Controller.CameraBounds.min.y, Controller.CameraBounds.max.y);
            // Camera distance is -z, so it is checked against the minimum and maximum distances.
            Assert.InRange(-Position.z, Controller.MinimumDistance, Controller.MaximumDistance);
            // After its two-second rest the camera zooms out, for half a second, then flies on.
            Kiosk.StepUntil(() => Controller.transform.position.z < Position.z - 0.01f, 10f);
            Vector3 Rest = Controller.transform.position;
            Kiosk.StepUntil(() => Controller.transform.position.x != Rest.x, 2.5f);
            Kiosk.Do("resize 1280 1024");
            // The resize puts the camera straight back at the centre and the maximum distance,
            // with no animation.
            Assert.Equal(new Vector3(0f, 0f, -Controller.MaximumDistance), Controller.transform.position);
            Kiosk.Do("wait 4");
            Assert.NotEqual(new Vector3(0f, 0f, -Controller.MaximumDistance), Controller.transform.position);
        }

        [Fact]
        public void DirectDrawingDrawsLayersLowestFirstWithTheirDisplacement()
        {
            Kiosk.Load("TestAnimation");
            Kiosk.Do("wait 0.1");
            CameraDirectDraw Draw = Camera.main.GetComponent<CameraDirectDraw>();
            Vector3 A = new Vector3(-1f, 0f, 0f), B = new Vector3(1f, 1f, 0f), C = new Vector3(0f, -1f, 0f);
            Assert.True(Draw.AddDraw(5, "high", Strip(A, B)));
            // Without a layer the item goes to the default layer, which is drawn before layer 5.
            Assert.True(Draw.AddDraw("low", Strip(B, C)));
            // The displacement belongs to the layer, so it applies to both strips under "high".
            Assert.True(Draw.UpdateLayerDisplacement(5, new Vector2(10f, -20f)));
            // Upgrading adds to the key's items instead of replacing them, giving three strips in
            // all.
            Assert.True(Draw.UpgradeDraw(5, "high", Strip(C, A)));
            Assert.True(Draw.UpdateDrawColor(5, "high", Color.black));
            // An alpha of 1.4 comes out as 1 in the drawn color, which still prints as plain
            // black.
            Assert.True(Draw.UpdateDrawColorAlpha(5, "high", 1.4f));
            Assert.True(Draw.UpdateDrawColorAlpha("low", 0.25f));
            EngineHost.Step();
            Assert.Equal(3, EngineHost.DrawnLineStrips.Count);
            AssertVertices(EngineHost.DrawnLineStrips[0], Vector2.zero, B, C);
            AssertVertices(EngineHost.DrawnLineStrips[1], new Vector2(10f, -20f), A, B);
            AssertVertices(EngineHost.DrawnLineStrips[2], new Vector2(10f, -20f), C, A);
            // The "low" strip keeps its white with alpha 0.25.
            Assert.Equal(new Color(1f, 1f, 1f, 0.25f).ToString(), EngineHost.DrawnLineStrips[0].Color.ToString());
            Assert.Equal(Color.black.ToString(), EngineHost.DrawnLineStrips[2].Color.ToString());
            // Removing by key alone also reaches layer 5.
            Assert.True(Draw.RemoveDraw("high"));
            EngineHost.Step();
            Assert.Single(EngineHost.DrawnLineStrips);
        }

        [Fact]
        public void DirectDrawingKeepsAKeyWithoutResetSkipsNullItemsAndRemovesFromEveryLayer()
        {
            Kiosk.Load("TestAnimation");
            CameraDirectDraw Draw = Camera.main.GetComponent<CameraDirectDraw>();
            // Upgrading a key that does not exist fails.
            Assert.False(Draw.UpgradeDraw("k", Strip(Vector3.zero)));
            CameraDirectDraw.IToDraw First = Strip(Vector3.zero), Second = Strip(Vector3.one);
            Assert.True(Draw.AddDraw(1, "k", false, First));
            // With reset off, adding to an existing key is refused and the first item stays.
            Assert.False(Draw.AddDraw(1, "k", false, Second));
            Assert.Same(First, Draw.GetDrawItems(1, "k").Single());
            // With the default reset, the key's items are replaced by the new one.
            Assert.True(Draw.AddDraw(1, "k", Second));
            Assert.Same(Second, Draw.GetDrawItems(1, "k").Single());
            // Null items are skipped, so only the non-null one is stored.
            Assert.True(Draw.AddDraw(2, "k", null, First, null));
            Assert.Same(First, Draw.GetDrawItems(2, "k").Single());
            Assert.False(Draw.UpgradeDraw(2, "k", null, null));
            // An empty key is rejected.
            Assert.False(Draw.AddDraw(2, "", First));
            // Removing by key alone clears it from layers 1 and 2; a second removal finds nothing.
            Assert.True(Draw.RemoveDraw("k"));
            Assert.Empty(Draw.GetDrawItems(1, "k"));
            Assert.Empty(Draw.GetDrawItems(2, "k"));
            Assert.False(Draw.RemoveDraw("k"));
            Assert.False(Draw.UpdateDrawColor(1, "k", Color.black));
        }

        [Fact]
        public void SetDrawBoundsDrawsArmsOfAFifthWithShadowLayersOffsetDownRight()
        {
            Kiosk.Load("TestAnimation");
            Kiosk.Do("wait 0.1");
            PlayerController Player = Kiosk.Player;
            // A shadow width of 2 gives two shadow layers, displaced by (1, -1) and (2, -2)
            // pixels, that is down and to the right on screen.
            Player.ShadowWidth = 2;
            Player.ShadowIntensity = 0.25f;
            Bounds Box = new Bounds(Vector3.zero, new Vector3(10f, 5f, 0f));
            Assert.True(Player.SetDrawBounds(3, "box", Box, new Color(1f, 0f, 0f, 1f), true, false));
            EngineHost.Step();
            Assert.Equal(18, EngineHost.DrawnLineStrips.Count);
            // The box spans -5 to 5 by -2.5 to 2.5; its corner arms run 2 across (a fifth of 10)
            // and 1 up (a fifth of 5).
            AssertVertices(EngineHost.DrawnLineStrips[12], Vector2.zero, new Vector3(-3f, -2.5f, 0f), new Vector3(-5f, -2.5f, 0f), new Vector3(-5f, -1.5f, 0f));
            AssertVertices(EngineHost.DrawnLineStrips[16], Vector2.zero, new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f));
            // The centre cross spans -1 to 1 and -0.5 to 0.5, again a fifth of each side.
            AssertVertices(EngineHost.DrawnLineStrips[17], Vector2.zero, new Vector3(0f, -0.5f, 0f), new Vector3(0f, 0.5f, 0f));
            AssertVertices(EngineHost.DrawnLineStrips[0], new Vector2(1f, -1f), new Vector3(-3f, -2.5f, 0f), new Vector3(-5f, -2.5f, 0f), new Vector3(-5f, -1.5f, 0f));
            AssertVertices(EngineHost.DrawnLineStrips[6], new Vector2(2f, -2f), new Vector3(-3f, -2.5f, 0f), new Vector3(-5f, -2.5f, 0f), new Vector3(-5f, -1.5f, 0f));
            // The shadow color is black with the shadow intensity of 0.25 as alpha.
            Assert.Equal(new Color(0f, 0f, 0f, 0.25f).ToString(), EngineHost.DrawnLineStrips[6].Color.ToString());
            Assert.Equal(new Color(1f, 0f, 0f, 1f).ToString(), EngineHost.DrawnLineStrips[12].Color.ToString());
            CameraDirectDraw Draw = Camera.main.GetComponent<CameraDirectDraw>();
            // Gathers the items stored under "box" in layer 3 and in the int.MinValue layer, to
            // check their materials after replacement.
            CameraDirectDraw.ToDrawVC[] First = Draw.GetDrawItems(3, "box").Concat(Draw.GetDrawItems(int.MinValue, "box")).Cast<CameraDirectDraw.ToDrawVC>().ToArray();
            Assert.True(Player.SetDrawBounds(3, "box", Box, new Color(1f, 0f, 0f, 1f), false, true));
            EngineHost.Step();
            Assert.Equal(12, EngineHost.DrawnLineStrips.Count);
            // With the other flags, twelve strips are drawn and the horizontal arm shrinks to 1,
            // from -5 to -4.
            AssertVertices(EngineHost.DrawnLineStrips[8], Vector2.zero, new Vector3(-4f, -2.5f, 0f), new Vector3(-5f, -2.5f, 0f), new Vector3(-5f, -1.5f, 0f));
            // Replaced and removed items take their material copies with them, not the shared one.
            CameraDirectDraw.ToDrawVC[] Second = Draw.GetDrawItems(3, "box").Cast<CameraDirectDraw.ToDrawVC>().ToArray();
            Assert.All(First, Item => Assert.True(Item.Material == null));
            Assert.True(Player.UnsetDraw("box"));
            EngineHost.Step();
            Assert.Empty(EngineHost.DrawnLineStrips);
            Assert.All(Second, Item => Assert.True(Item.Material == null));
            // Only the per-item material copies are destroyed; the camera's default material
            // remains.
            Assert.True(Draw.DefaultMaterial != null);
        }
    }
}
