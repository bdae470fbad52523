/*
 * Checks scene-level behaviour through the engine host's clock: the loading wheel and its timed
 * switch to the main scene, the exit path that requests a quit, the looping watermark messages and
 * the blur image that lives only as long as its controller. Each test advances time with "wait"
 * commands, and the asserted timings come from summing those waits.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SceneTests
    {
        [Fact]
        public void LoadingTurnsTheWheelAndStartsMainOnlyAfterTheDelay()
        {
            Kiosk.Load("Loading");
            Transform Wheel = Kiosk.Find<GotoSceneController>().LoadingAnimatedObjectByRotation;
            Kiosk.Do("wait 0.1");
            float Turned = Wheel.eulerAngles.z;
            // An Euler z between 180 and 359 after a tenth of a second means the wheel has turned
            // towards negative angles and wrapped around.
            Assert.InRange(Turned, 180f, 359f);
            Kiosk.Do("wait 0.1");
            Assert.True(Wheel.eulerAngles.z < Turned);
            // After 0.1 + 0.1 + 2.7 = 2.9 seconds the scene is still "Loading"; by 3.1 seconds it
            // is "Main", so the delay ends between those two times.
            Kiosk.Do("wait 2.7");
            Assert.Equal("Loading", EngineHost.CurrentSceneName);
            Kiosk.Do("wait 0.2");
            Assert.Equal("Main", EngineHost.CurrentSceneName);
            // The controller belonged to the loading scene and is gone with it.
            Assert.Null(Kiosk.Find<GotoSceneController>());
        }

        [Fact]
        public void ExitButtonLoadsTheExitSceneWhichQuits()
        {
            Kiosk.StartMainMode();
            // The && stops at the first false result, so this passes when either command reports
            // false.
            Assert.False(Example.Commands.Execute("call MainMode_ClickOnExitApplicationButton", System.IO.TextWriter.Null) && Example.Commands.Execute("wait 1", System.IO.TextWriter.Null));
            Assert.Equal("Exit", EngineHost.CurrentSceneName);
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void WatermarkShowsEachMessageForItsDurationInALoop()
        {
            Kiosk.Load("Main");
            Text Watermark = Kiosk.Find<WatermarkController>().GetComponent<Text>();
            Assert.Equal("Prototype build", Watermark.text);
            Kiosk.Do("wait 4.9");
            // The first message still shows at 4.9 seconds and is replaced by 5.1, so its duration
            // lies between them.
            Assert.Equal("Prototype build", Watermark.text);
            Kiosk.Do("wait 0.2");
            Assert.Equal("Not for public display", Watermark.text);
            Kiosk.Do("wait 2.8");
            // The second message runs from about 5 to about 8 seconds (4.9 + 0.2 + 2.8 = 7.9 and
            // 8.1), after which the loop returns to the first.
            Assert.Equal("Not for public display", Watermark.text);
            Kiosk.Do("wait 0.2");
            Assert.Equal("Prototype build", Watermark.text);
        }

        [Fact]
        public void BlurShowsWhileItsControllerExists()
        {
            Kiosk.Load("Loading");
            BlurController Blur = Kiosk.Find<BlurController>();
            Assert.True(Blur.BlurImage.gameObject.activeSelf);
            // Unity destroys objects at the end of the frame, so the image is still shown right
            // after this call.
            Object.Destroy(Blur);
            Assert.True(Blur.BlurImage.gameObject.activeSelf);
            Kiosk.Do("wait 0.1");
            Assert.False(Blur.BlurImage.gameObject.activeSelf);
            // Unity's == treats a destroyed object as null, so the reference compares equal to
            // null once a frame has run.
            Assert.True(Blur == null);
        }
    }
}
