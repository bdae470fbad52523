/*
 * Checks two player rules in the running kiosk: which picture spots count as available under the
 * region flag and the current-region filter, and which spot's tooltip a pointer gets when spot
 * areas overlap or the pointer falls outside a spot's mask. The first test mutates player state
 * step by step, so each assertion depends on the settings made before it. The second test builds
 * its own picture data with an extra small spot, registers it as a scene and hovers over chosen
 * viewport points.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PlayerRulesTests
    {
        [Fact]
        public void AvailableSpotsFollowTheRegionFlagAndTheCurrentRegion()
        {
            Kiosk.Load("Main");
            // The one-second wait lets the scene finish starting before its spots are read; the
            // start test checks the spots exist by then.
            Kiosk.Do("wait 1");
            PlayerController Player = Kiosk.Player;
            PictureComposerData Data = Player.PictureComposer.Data;
            PictureComposerData.Spot R1 = Data.GetSpot(0), Church = Data.GetSpot(1), R2 = Data.GetSpot(3), Mill = Data.GetSpot(4);
            // A null spot must never be reported as available, whatever the flags.
            Assert.False(Player.IsAvailableSpot(null));
            // With the region flag on, the spot at index 0 is expected to be available and the one
            // at index 1 not.
            Player.IsRegionFilterFlag = true;
            Assert.True(Player.IsAvailableSpot(R1));
            Assert.False(Player.IsAvailableSpot(Church));
            Player.IsRegionFilterFlag = false;
            Player.CurrentRegionSpot = R1;
            // The second assignment replaces the first, so only the spot at index 4 is the current
            // region from here on.
            Player.CurrentRegionSpot = Mill;
            Player.FilterSpotWithCurrentRegion = true;
            Assert.False(Player.IsAvailableSpot(R2));
            Assert.True(Player.IsAvailableSpot(Church));
            // With the filter on, the current region spot itself is unavailable, as is the spot at
            // index 3, while the one at index 1 stays available.
            Assert.False(Player.IsAvailableSpot(Mill));
            Player.FilterSpotWithCurrentRegion = false;
            Assert.True(Player.IsAvailableSpot(Mill));
            // With no current region the filter has nothing to compare against, so it no longer
            // hides the spot at index 4.
            Player.CurrentRegionSpot = null;
            Player.FilterSpotWithCurrentRegion = true;
            Assert.True(Player.IsAvailableSpot(Mill));
        }

        [Fact]
        public void TheSmallestSpotWinsAndATransparentMaskPartDoesNotHit()
        {
            PictureComposerData Data = Scenes.CreatePictureData();
            // The added spot's area, 0.12 to 0.18 across and 0.6 to 0.7 up, overlaps the area of
            // the spot titled "Church".
            PictureComposerData.Spot Bell = new PictureComposerData.Spot() { Identifier = "R1.D3" };
            Bell.Area.Left = 0.12f;
            Bell.Area.Right = 0.18f;
            Bell.Area.Bottom = 0.6f;
            Bell.Area.Top = 0.7f;
            Bell.SetTitles(PictureComposerData.Language.English, "Bell");
            Data.AddSpot(Bell);
            EngineHost.RegisterScene("HitTest", () => Scenes.BuildKiosk(Data, Scenes.KioskKind.Main));
            Kiosk.Load("HitTest");
            Kiosk.Do("wait 1", "call SleepMode_ClickOnStartButton 0", "wait 2");
            MainModeController Main = Kiosk.Mode<MainModeController>();
            // The corner of the north wing is inside its area but outside its elliptic mask.
            Kiosk.Do(Kiosk.PointAt(0.07f, 0.87f));
            Assert.False(Main.SpotTooltipPanel.gameObject.activeSelf);
            // The click and three-second wait come before the overlap checks, which read the
            // tooltip text only after them.
            Kiosk.Do(Kiosk.PointAt(0.25f, 0.5f, "click"), "wait 3");
            // 0.15 lies between 0.12 and 0.18 and 0.65 between 0.6 and 0.7, so both spots contain
            // the point and the smaller one must win.
            Kiosk.Do(Kiosk.PointAt(0.15f, 0.65f));
            Assert.Equal("Bell", Main.SpotTooltipContent.text);
            // 0.55 is below the added spot's bottom of 0.6, so only the larger spot is hit.
            Kiosk.Do(Kiosk.PointAt(0.15f, 0.55f));
            Assert.Equal("Church", Main.SpotTooltipContent.text);
        }
    }
}
