/*
 * Scene tests of main mode driven through Kiosk commands: language start, hover tooltips, zooming
 * into regions and details, paging texts, moving between spots, filters, the text window, the
 * touch-me hint, the idle countdown and the ways back to sleep mode. Main is looked up afresh on
 * each use. OpenRegionOne clicks the north wing at picture point (0.25, 0.5), and OpenChurch then
 * clicks the church at (0.15, 0.65), each followed by a wait for the zoom to end. Each test first
 * loads the scene anew through Kiosk.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MainModeTests
    {
        private static MainModeController Main { get { return Kiosk.Mode<MainModeController>(); } }

        private static string[] ActiveSpotPoints()
        {
            // Without the include-inactive flag only active touch targets are returned, so the
            // list shows which spot points are currently visible.
            return Kiosk.Player.MainCanvas.GetComponentsInChildren<TouchMeTarget>().Where(Item => Item.name.StartsWith("Spot point")).Select(Item => Item.name).ToArray();
        }

        private static void OpenRegionOne()
        {
            Kiosk.Do(Kiosk.PointAt(0.25f, 0.5f, "click"), "wait 3");
        }

        private static void OpenChurch()
        {
            OpenRegionOne();
            Kiosk.Do(Kiosk.PointAt(0.15f, 0.65f, "click"), "wait 4");
        }

        [Fact]
        public void StartButtonSetsTheLanguageAndOpensTheHomeWithTheRegionPoints()
        {
            Kiosk.StartMainMode(1);
            // Language 1 selects French, and starting logs sleep mode pausing and main mode
            // playing; at home only spot points 0 and 3 are active.
            Assert.Equal(PictureComposerData.Language.French, Kiosk.Player.CurrentLanguage);
            Assert.Contains("Controller Sleep Mode has send Pause", EngineHost.Logs);
            Assert.Contains("Controller Main Mode has send Play", EngineHost.Logs);
            Assert.True(Main.HomeFilterPanel.gameObject.activeInHierarchy);
            Assert.Equal(new[] { "Spot point 0", "Spot point 3" }, ActiveSpotPoints());
        }

        [Fact]
        public void HoverShowsTheTitleInTheRegionColourAndTheBorder()
        {
            Kiosk.StartMainMode();
            // Pointing without clicking at the south wing opens its tooltip, tinted in the
            // region's colour at alpha 0.8, and shows the border mask. Pointing at 960, 1070, near
            // the bottom of the 1920 by 1080 screen, hovers nothing and hides both.
            Kiosk.Do(Kiosk.PointAt(0.75f, 0.5f), "wait 1");
            Assert.True(Main.SpotTooltipPanel.gameObject.activeSelf);
            Assert.Equal("South wing", Main.SpotTooltipContent.text);
            Assert.Equal(new Color(0.2f, 0.4f, 0.8f, 0.8f).ToString(), Main.SpotTooltipBackground.color.ToString());
            Assert.True(Kiosk.Player.PictureComposer.BMask.gameObject.activeSelf);
            Kiosk.Do("point 960 1070");
            Assert.False(Main.SpotTooltipPanel.gameObject.activeSelf);
            Assert.False(Kiosk.Player.PictureComposer.BMask.gameObject.activeSelf);
        }

        [Fact]
        public void RegionZoomsInAndPagesThroughItsText()
        {
            Kiosk.StartMainMode();
            Vector3 Whole = Camera.main.transform.position;
            OpenRegionOne();
            // The picture is 3 units wide around x 0 and the north wing spans 0.05 to 0.45, so its
            // centre 0.25 maps to (0.25 - 0.5) * 3 = -0.75. A larger z means the camera moved
            // towards the picture.
            Assert.Equal(-0.75f, Camera.main.transform.position.x, 3);
            Assert.True(Camera.main.transform.position.z > Whole.z);
            Assert.Equal("North wing", Main.TitleContent.text);
            Assert.Equal("The north wing holds the old town.\n ", Main.TextAreaContent.text);
            // On the first of the three pages only next is shown, and in a region every action
            // button after the first is hidden.
            Assert.False(Main.PreviousTextButton.gameObject.activeSelf);
            Assert.True(Main.NextTextButton.gameObject.activeSelf);
            Assert.All(Main.ActionButtons.Skip(1), Button => Assert.False(Button.gameObject.activeSelf));
            // Two nexts reach the last page, art, which hides next; one previous lands on the
            // histo page with both buttons shown. Each page ends with a line feed and a space.
            Kiosk.Do("call MainMode_ClickOnNextTextButton", "call MainMode_ClickOnNextTextButton");
            Assert.Equal("<b>ART</b>\n\nThe roofs are painted in ochre.\n ", Main.TextAreaContent.text);
            Assert.False(Main.NextTextButton.gameObject.activeSelf);
            Kiosk.Do("call MainMode_ClickOnPreviousTextButton");
            Assert.StartsWith("<b>HISTO</b>", Main.TextAreaContent.text);
            Assert.True(Main.PreviousTextButton.gameObject.activeSelf);
            Assert.True(Main.NextTextButton.gameObject.activeSelf);
        }

        [Fact]
        public void DetailZoomsToTheSlippedViewMovesByDirectionAndGoesHomeStepByStep()
        {
            Kiosk.StartMainMode();
            OpenChurch();
            Assert.Equal("Church (North wing)", Main.TitleContent.text);
            // The church (0.1 to 0.2 wide) is framed with its width added towards the middle.
            Assert.Equal(-1.5f + 3f * 0.2f, Camera.main.transform.position.x, 3);
            // At the church, of the four action buttons after the first, only the second and third
            // are shown.
            Assert.Equal(new[] { false, true, true, false }, Main.ActionButtons.Skip(1).Select(Button => Button.gameObject.activeSelf));
            // Left from the church leads back to the region; right reaches the market, and down
            // from the market crosses into the south wing's mill. The first home returns to the
            // north wing, not the mill's region, and the second returns to the whole picture at x
            // 0.
            Kiosk.Do("call MainMode_ClickOnLeftButton", "wait 4");
            Assert.Equal("North wing", Main.TitleContent.text);
            OpenChurch();
            Kiosk.Do("call MainMode_ClickOnRightButton", "wait 4");
            Assert.Equal("Market (North wing)", Main.TitleContent.text);
            Kiosk.Do("call MainMode_ClickOnDownButton", "wait 4");
            Assert.Equal("Mill (South wing)", Main.TitleContent.text);
            Kiosk.Do("call MainMode_ClickOnHomeButton", "wait 4");
            Assert.Equal("North wing", Main.TitleContent.text);
            Kiosk.Do("call MainMode_ClickOnHomeButton", "wait 3");
            Assert.True(Main.HomeFilterPanel.gameObject.activeInHierarchy);
            Assert.False(Main.TextAreaPanel.gameObject.activeSelf);
            Assert.Equal(0f, Camera.main.transform.position.x, 3);
        }

        [Fact]
        public void FiltersSwitchTheLanguageAndToggleThemesButNeverTheLastOne()
        {
            Kiosk.StartMainMode(1);
            OpenRegionOne();
            Assert.Equal("Aile nord", Main.TitleContent.text);
            // Language buttons switch the texts at once, button tooltips included. Set 0, English,
            // is tinted selected with its animation enabled, while set 1 is tinted unselected with
            // its animation object hidden.
            Kiosk.Do("call MainMode_ClickOnLanguageFilterButton 0");
            Assert.Equal("North wing", Main.TitleContent.text);
            Assert.Equal("Back", Main.TooltipContentsForButtons[0].Tooltip.text);
            Assert.Equal(Main.SelectedFilterColor.ToString(), Main.LanguageButtonSets[0].Items[0].GetComponent<Image>().color.ToString());
            Assert.Equal(Main.UnselectedFilterColor.ToString(), Main.LanguageButtonSets[1].Items[0].GetComponent<Image>().color.ToString());
            Assert.True(Main.LanguageButtonSets[0].Items[0].GetComponentInChildren<Animation>(true).enabled);
            Assert.False(Main.LanguageButtonSets[1].Items[0].GetComponentInChildren<Animation>(true).gameObject.activeSelf);
            // From All, theme 1 leaves Artistic alone and unselects theme 0; theme 2 then keeps
            // Artistic, and theme 1 again brings back All.
            Kiosk.Do("call MainMode_ClickOnThemeFilterButton 1");
            Assert.Equal(MainModeController.ThemeFlag.Artistic, Main.CurrentTheme);
            Assert.Equal(Main.UnselectedFilterColor.ToString(), Main.ThemeButtonSets[0].Items[0].GetComponent<Image>().color.ToString());
            Kiosk.Do("call MainMode_ClickOnThemeFilterButton 2");
            Assert.Equal(MainModeController.ThemeFlag.Artistic, Main.CurrentTheme);
            Kiosk.Do("call MainMode_ClickOnThemeFilterButton 1");
            Assert.Equal(MainModeController.ThemeFlag.All, Main.CurrentTheme);
        }

        [Fact]
        public void TextWindowMovesToTheNextCornerAndFollowsADrag()
        {
            Kiosk.StartMainMode();
            OpenRegionOne();
            // The text lies right of the region and no higher, so the panel starts bottom right.
            Assert.Equal(Main.TextAreaPositions[1].transform.localPosition, Main.TextAreaPanel.transform.localPosition);
            // The button's sprite shows the corner the panel moves to next, here 2; one click
            // moves the panel there, takes that corner's pivot and shows corner 3.
            Assert.Same(Main.MoveWindowSprites[2], Main.MoveWindowButtonImage.sprite);
            Kiosk.Do("call MainMode_ClickOnMoveWindowButton");
            Assert.Equal(Main.TextAreaPositions[2].transform.localPosition, Main.TextAreaPanel.transform.localPosition);
            Assert.Equal(Main.TextAreaPositions[2].GetComponent<RectTransform>().pivot, Main.TextAreaPanel.GetComponent<RectTransform>().pivot);
            Assert.Same(Main.MoveWindowSprites[3], Main.MoveWindowButtonImage.sprite);
            Vector3 Start = Main.TextAreaPanel.transform.position;
            // The panel moves by the pointer's travel, (300 - 1800, 900 - 100) = (-1500, 800).
            Kiosk.Do("point 1800 100", "call MainMode_BeginDragWindow", "point 300 900", "call MainMode_DragWindow");
            Assert.Equal(Start + new Vector3(-1500f, 800f, 0f), Main.TextAreaPanel.transform.position);
            // Top left quadrant: corner 3, so the button shows corner 0.
            Assert.Same(Main.MoveWindowSprites[0], Main.MoveWindowButtonImage.sprite);
        }

        [Fact]
        public void TouchMeFlashesOverSpotPointsAndTheExitButtonWithItsTooltip()
        {
            // Steps frame by frame for at most 1800 frames until both hints have been seen. The
            // region hint may only appear on a spot point, and the tooltip hint only on the exit
            // button, with its French text.
            Kiosk.StartMainMode(1);
            TouchMeController TouchMe = Kiosk.Find<TouchMeController>();
            Vector3[] SpotPoints = Kiosk.Player.MainCanvas.GetComponentsInChildren<TouchMeTarget>().Where(Item => Item.name.StartsWith("Spot point")).Select(Item => Item.transform.position).ToArray();
            bool RegionSeen = false, TooltipSeen = false;
            for (int Frame = 0; Frame < 30 * 60 && !(RegionSeen && TooltipSeen); Frame++)
            {
                EngineHost.Step();
                if (TouchMe.TargetTypeRootNodes[(int)TouchMeController.TargetType.Region].gameObject.activeSelf)
                {
                    Assert.Contains(TouchMe.transform.position, SpotPoints);
                    RegionSeen = true;
                }
                if (TouchMe.TargetTypeRootNodes[(int)TouchMeController.TargetType.ButtonWithTooltip].gameObject.activeSelf)
                {
                    // The exit button is at the left edge, so the tooltip opens on the right.
                    Assert.Equal(new[] { "Touch Me Tooltip Right" }, TouchMe.TooltipSideTexts.Where(Item => Item.gameObject.activeSelf).Select(Item => Item.name));
                    Assert.Equal("Quitter l'application", TouchMe.TooltipSideTexts[1].text);
                    Assert.Equal(Main.ExitApplicationButton.transform.position, TouchMe.transform.position);
                    TooltipSeen = true;
                }
            }
            Assert.True(RegionSeen && TooltipSeen);
        }

        [Fact]
        public void IdleCountsDownToSleepModeUnlessAborted()
        {
            Kiosk.StartMainMode();
            OpenRegionOne();
            // After 117 idle seconds no warning shows yet; it appears within 5 more seconds and
            // counts down from 10.
            Kiosk.Do("wait 117");
            Assert.False(Main.SleepModeWarningPanel.gameObject.activeSelf);
            Kiosk.StepUntil(() => Main.SleepModeWarningPanel.gameObject.activeSelf, 5f);
            Assert.Equal("10", Main.ReturnSleepCounterText.text);
            // Aborting after 5 seconds hides the warning and leaves main mode and the open region
            // as they were. The next warning reaches 0 after 10.5 seconds, and one more second
            // switches to sleep mode, logging Stop.
            Kiosk.Do("wait 5", "call MainMode_ClickOnAbortAutoQuit", "wait 1");
            Assert.False(Main.SleepModeWarningPanel.gameObject.activeSelf);
            Assert.IsType<MainModeController>(Kiosk.Player.CurrentNavigationModeController);
            Assert.Equal("North wing", Main.TitleContent.text);
            Kiosk.StepUntil(() => Main.SleepModeWarningPanel.gameObject.activeSelf, 125f);
            Kiosk.Do("wait 10.5");
            Assert.Equal("0", Main.ReturnSleepCounterText.text);
            Kiosk.Do("wait 1");
            Assert.IsType<SleepModeController>(Kiosk.Player.CurrentNavigationModeController);
            Assert.Contains("Controller Main Mode has send Stop", EngineHost.Logs);
        }

        [Fact]
        public void QuitAndResizeReturnToSleepMode()
        {
            Kiosk.StartMainMode();
            OpenRegionOne();
            // Quit switches to sleep mode without a wait; so does a screen resize from main mode.
            Kiosk.Do("call MainMode_ClickOnQuitButton");
            Assert.IsType<SleepModeController>(Kiosk.Player.CurrentNavigationModeController);
            Kiosk.Do("call SleepMode_ClickOnStartButton 0", "wait 3");
            Assert.IsType<MainModeController>(Kiosk.Player.CurrentNavigationModeController);
            Kiosk.Do("resize 1280 1024", "wait 1");
            Assert.IsType<SleepModeController>(Kiosk.Player.CurrentNavigationModeController);
            // The wider picture now sets the distance: 1.5 wide at a 1.25 aspect.
            Assert.Equal(-1.5f / 1.25f / Mathf.Tan(30f * Mathf.Deg2Rad), Kiosk.Player.CameraController.transform.position.z, 3);
            // A quit still pending when the screen changes size goes back to sleep mode all the same.
            Kiosk.Do("call SleepMode_ClickOnStartButton 0", "wait 3");
            Assert.True(Main.QueryStop());
            Kiosk.Do("resize 1920 1080", "wait 1");
            Assert.IsType<SleepModeController>(Kiosk.Player.CurrentNavigationModeController);
        }

        [Fact]
        public void WithoutSleepModeQuitGoesBackToTheHomeOfMainMode()
        {
            Kiosk.Load("Main");
            // With sleep mode marked unavailable the scene goes straight into main mode, and
            // quitting returns to its home, so Play is logged twice: at start and after the quit.
            Kiosk.Mode<SleepModeController>().IsAvailable = false;
            Kiosk.Do("wait 1");
            Assert.IsType<MainModeController>(Kiosk.Player.CurrentNavigationModeController);
            OpenRegionOne();
            Kiosk.Do("call MainMode_ClickOnQuitButton", "wait 3");
            Assert.IsType<MainModeController>(Kiosk.Player.CurrentNavigationModeController);
            Assert.True(Main.HomeFilterPanel.gameObject.activeInHierarchy);
            Assert.Equal(2, EngineHost.Logs.Count(Line => Line == "Controller Main Mode has send Play"));
        }

        [Fact]
        public void APictureAwayFromTheOriginFramesTheRegionAndMasksAroundIt()
        {
            Kiosk.Load("Main");
            // The picture is moved before main mode starts, so the camera must frame the region
            // relative to the picture's new centre: x 2 - 0.75 and y 1.
            Kiosk.Find<PictureComposer>().transform.position = new Vector3(2f, 1f, 0f);
            Kiosk.Do("wait 1", "call SleepMode_ClickOnStartButton 0", "wait 2");
            OpenRegionOne();
            Assert.Equal(2f - 0.75f, Camera.main.transform.position.x, 3);
            Assert.Equal(1f, Camera.main.transform.position.y, 3);
            // The north wing spans 0.05 to 0.45 of the 3 units wide picture and 0.1 to 0.9 of its height.
            MeshRenderer[] Masks = Kiosk.Player.PictureComposer.IMasks;
            // Mask 1 is 0.05 * 3 = 0.15 wide, left of the region, and mask 3 is (1 - 0.45) * 3 =
            // 1.65 wide, right of it.
            Assert.Equal(0.15f, Masks[1].transform.localScale.x, 3);
            Assert.Equal(1.65f, Masks[3].transform.localScale.x, 3);
            Assert.Equal(new Vector3(2f, 1.9f, 0f).ToString(), Masks[0].transform.parent.position.ToString());
        }
    }
}
