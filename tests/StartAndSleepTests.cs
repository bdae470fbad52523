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
            Assert.Contains("New grid created for the picture (1536 x 1024)", EngineHost.Logs);
            Assert.Contains("Controller Sleep Mode has send Play", EngineHost.Logs);
            PlayerController Player = Kiosk.Player;
            Assert.All(Player.PictureComposer.Data.Spots, Spot => Assert.NotNull(Player.GetSpotController(Spot)));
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
            Assert.Equal(new[] { "Start", "Commencer" }, Sleep.StartButtons.Select(Item => Item.GetComponentInChildren<Text>().text));
            Text Information = Sleep.InformationPanel.GetComponentInChildren<Text>();
            string First = Information.text;
            Assert.Contains(First, new[] { "Touch the picture to explore it.", "Touchez le tableau pour l'explorer." });
            Kiosk.Do("wait 9");
            Assert.Equal(First, Information.text);
            Kiosk.Do("wait 1");
            string Second = Information.text;
            Assert.NotEqual(First, Second);
            Kiosk.Do("call SleepMode_ClickOnInformationPanel");
            Assert.Equal(First, Information.text);
            Vector3 Start = Camera.main.transform.position;
            Kiosk.Do("wait 3");
            Assert.NotEqual(Start, Camera.main.transform.position);
        }
    }
}
