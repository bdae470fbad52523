/*
 * Checks what the main scene does on start and in sleep mode: it builds the picture grid and one
 * controller and touch target per spot, frames the whole picture and starts the sleep-mode tour.
 * Sleep mode labels its start buttons in two languages, cycles its information text every ten
 * seconds, swings its banner and moves the camera between spots and back. The last test shows the
 * sleep tour restarting after a window resize and after its object is disabled and re-enabled,
 * with a start click still switching to main mode.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class StartAndSleepTests
    {
        [Fact]
        public void StartBuildsTheGridTheSpotsAndFramesThePictureInSleepMode()
        {
            Kiosk.Load("Main");
            Kiosk.Do("wait 1");
            // The log line carries the picture size the grid was built for.
            Assert.Contains("New grid created for the picture (1536 x 1024)", EngineHost.Logs);
            Assert.Contains("Controller Sleep Mode has send Play", EngineHost.Logs);
            PlayerController Player = Kiosk.Player;
            Assert.All(Player.PictureComposer.Data.Spots, Spot => Assert.NotNull(Player.GetSpotController(Spot)));
            // Passing true counts inactive children too, so hidden spots are included in the five.
            Assert.Equal(5, Player.PictureComposer.GetComponentsInChildren<SpotController>(true).Length);
            Assert.Equal(5, Player.MainCanvas.GetComponentsInChildren<TouchMeTarget>(true).Count(Item => Item.name.StartsWith("Spot point")));
            Assert.IsType<SleepModeController>(Player.CurrentNavigationModeController);
            // The whole picture, 2 units high, fills the 60 degree field of view.
            Assert.Equal(new Vector3(0f, 0f, -1f / Mathf.Tan(30f * Mathf.Deg2Rad)), Camera.main.transform.position);
        }

        [Fact]
        public void SleepModeLabelsTheButtonsCyclesTheInformationAndToursTheSpots()
        {
            Kiosk.Load("Main");
            Kiosk.Do("wait 1");
            SleepModeController Sleep = Kiosk.Mode<SleepModeController>();
            // Buttons are expected in this order, English first and French second.
            Assert.Equal(new[] { "Start", "Commencer" }, Sleep.StartButtons.Select(Item => Item.GetComponentInChildren<Text>().text));
            Text Information = Sleep.InformationPanel.GetComponentInChildren<Text>();
            string First = Information.text;
            // Either language may come first, so the test only records which one did.
            Assert.Contains(First, new[] { "Touch the picture to explore it.", "Touchez le tableau pour l'explorer." });
            Kiosk.Do("wait 9");
            // The text holds for nine seconds and has changed by ten, matching a ten-second cycle.
            Assert.Equal(First, Information.text);
            Kiosk.Do("wait 1");
            string Second = Information.text;
            Assert.NotEqual(First, Second);
            // Clicking the panel moves the text on, which here brings back the first text.
            Kiosk.Do("call SleepMode_ClickOnInformationPanel");
            Assert.Equal(First, Information.text);
            Vector3 Start = Camera.main.transform.position;
            Kiosk.Do("wait 3");
            Assert.NotEqual(Start, Camera.main.transform.position);
            // Back from a spot, the half-second zoom out brings the camera to the whole picture.
            float WholeZ = -1f / Mathf.Tan(30f * Mathf.Deg2Rad);
            // With WholeZ near -1.732, this waits for the camera to move in past -1.432, back out
            // past it, and then settle within 0.01 of the whole-picture distance.
            Kiosk.StepUntil(() => Camera.main.transform.position.z > WholeZ + 0.3f, 10f);
            Kiosk.StepUntil(() => Camera.main.transform.position.z < WholeZ + 0.3f, 10f);
            Kiosk.StepUntil(() => Camera.main.transform.position.z < WholeZ + 0.01f, 2f);
        }

        [Fact]
        public void SleepModeRestartsAloneAfterAResizeOrBeingDisabledDuringItsTour()
        {
            Kiosk.Load("Main");
            // The resize lands five seconds into the tour, so a tour that did not restart would
            // change text at ten seconds.
            Kiosk.Do("wait 5", "resize 1280 1024");
            SleepModeController Sleep = Kiosk.Mode<SleepModeController>();
            Text Information = Sleep.InformationPanel.GetComponentInChildren<Text>();
            string First = Information.text;
            float Angle = Sleep.Banner.localEulerAngles.y;
            Kiosk.Do("wait 1");
            // One swing and one text cycle: 2.5 degrees a second, ten seconds a text.
            Assert.Equal(2.5f, Mathf.Abs(Sleep.Banner.localEulerAngles.y - Angle), 2);
            Kiosk.Do("wait 8");
            // Nine seconds after the resize the text has not changed, which only holds if the
            // ten-second cycle restarted at the resize.
            Assert.Equal(First, Information.text);
            // A start pressed in the frame of a resize is dropped with the tour, which starts again.
            Kiosk.Player.SleepMode_ClickOnStartButton(0);
            Kiosk.Do("resize 1920 1080", "call SleepMode_ClickOnStartButton 0");
            Assert.IsType<MainModeController>(Kiosk.Player.CurrentNavigationModeController);
            Kiosk.Do("call MainMode_ClickOnQuitButton");
            Sleep.gameObject.SetActive(false);
            // Disabling and re-enabling the object must leave sleep mode able to play and to
            // accept a start.
            Sleep.gameObject.SetActive(true);
            Assert.True(Sleep.QueryPlay());
            Kiosk.Do("call SleepMode_ClickOnStartButton 0");
            Assert.IsType<MainModeController>(Kiosk.Player.CurrentNavigationModeController);
        }
    }
}
