/*
 * Drives the kiosk's archive slideshow of old movies and pictures through scene commands and
 * checks its panels, timing, video players and caption data. It also tests the import of
 * tab-separated legend rows into a fresh PictureComposerData. Main and Players are looked up again
 * on every access, so each reflects the live scene after the preceding Kiosk.Do; Players gathers
 * the VideoPlayer components under both the small and the big picture panel, inactive ones
 * included. OpenChurch starts main mode in a language, clicks the region at picture point (0.25,
 * 0.5), then the church at (0.15, 0.65).
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace Tests
{
    public class ArchiveTests
    {
        private static MainModeController Main { get { return Kiosk.Mode<MainModeController>(); } }
        private static VideoPlayer[] Players { get { return Main.OldPicturePanel.GetComponentsInChildren<VideoPlayer>(true).Concat(Main.OldPictureBigPanel.GetComponentsInChildren<VideoPlayer>(true)).ToArray(); } }

        private static void OpenChurch(int Language)
        {
            Kiosk.StartMainMode(Language);
            // The waits of 3 and 4 seconds let each zoom finish before the next click or
            // assertion.
            Kiosk.Do(Kiosk.PointAt(0.25f, 0.5f, "click"), "wait 3");
            Kiosk.Do(Kiosk.PointAt(0.15f, 0.65f, "click"), "wait 4");
        }

        [Fact]
        public void SlideshowShowsMoviesFirstThenPicturesEveryTenSecondsAndWraps()
        {
            // In French (language 1) the church's three items run movie first, then the two
            // pictures; each wait 10 advances one item, and the third wait wraps back to the
            // movie.
            OpenChurch(1);
            Assert.True(Main.OldPicturePanel.gameObject.activeInHierarchy);
            Assert.True(Main.OldMovieRawImage.gameObject.activeSelf);
            Assert.Equal("La procession", Main.OldPictureBigText.text);
            Kiosk.Do("wait 10");
            Assert.True(Main.OldPictureImage.gameObject.activeSelf);
            // The first picture's texture is 8 pixels wide, which tells it apart from the 6 pixel
            // wide market picture checked in the big panel test.
            Assert.Equal(8, Main.OldPictureImage.sprite.texture.width);
            Assert.Equal("L'eglise Saint-Pierre en 1890", Main.OldPictureBigText.text);
            // Once a picture shows, no video player is left under either panel.
            Assert.Empty(Players);
            Kiosk.Do("wait 10");
            Assert.Equal("Le marche", Main.OldPictureBigText.text);
            Kiosk.Do("wait 10");
            Assert.Equal("La procession", Main.OldPictureBigText.text);
        }

        [Fact]
        public void PictureButtonsShowForTwoItemsOrMoreAndStepRestartingTheTimer()
        {
            Kiosk.StartMainMode();
            Kiosk.Do(Kiosk.PointAt(0.25f, 0.5f, "click"), "wait 3");
            Assert.True(Main.OldPictureImage.gameObject.activeSelf);
            // Region one alone shows a picture but no previous or next buttons; the church, with
            // more than one item, shows both.
            Assert.False(Main.NextPictureButtons[0].gameObject.activeSelf);
            Assert.False(Main.PreviousPictureButtons[0].gameObject.activeSelf);
            Kiosk.Do(Kiosk.PointAt(0.15f, 0.65f, "click"), "wait 4");
            Assert.True(Main.NextPictureButtons[0].gameObject.activeSelf);
            Assert.True(Main.PreviousPictureButtons[0].gameObject.activeSelf);
            // Going back from the first item wraps to the last, the market. The following 9
            // seconds do not advance it, so the click restarted the 10 second timer; the two nexts
            // then go market, procession, church picture.
            Kiosk.Do("wait 5", "call MainMode_ClickOnPreviousPictureButton");
            Assert.Equal("The market", Main.OldPictureBigText.text);
            Kiosk.Do("wait 9");
            Assert.Equal("The market", Main.OldPictureBigText.text);
            Kiosk.Do("call MainMode_ClickOnNextPictureButton", "call MainMode_ClickOnNextPictureButton");
            Assert.Equal("Saint Peter's church in 1890", Main.OldPictureBigText.text);
        }

        [Fact]
        public void MovieAddsAPlayerThatShowsOncePreparedAndIsRemovedOnLeaving()
        {
            OpenChurch(0);
            // The movie item adds exactly one player, on the raw image's parent, already playing,
            // and the raw image shows its texture.
            VideoPlayer Player = Assert.Single(Players);
            Assert.Same(Main.OldMovieRawImage.transform.parent.gameObject, Player.gameObject);
            Assert.True(Player.isPlaying);
            Assert.Same(Player.texture, Main.OldMovieRawImage.texture);
            Assert.EndsWith("_assets/movies/Spot.R1.D1.procession.mp4", Player.url);
            // Stepping away from the movie destroys the player and hides the raw image; stepping
            // back creates one again. Leaving the church for the market, or quitting after
            // returning, leaves none.
            Kiosk.Do("call MainMode_ClickOnNextPictureButton");
            Assert.Empty(Players);
            Assert.False(Main.OldMovieRawImage.gameObject.activeSelf);
            Kiosk.Do("call MainMode_ClickOnPreviousPictureButton");
            Assert.Single(Players);
            Kiosk.Do("call MainMode_ClickOnRightButton", "wait 4");
            Assert.Equal("Market (North wing)", Main.TitleContent.text);
            Assert.Empty(Players);
            Kiosk.Do("call MainMode_ClickOnLeftButton", "wait 4", "call MainMode_ClickOnQuitButton", "wait 1");
            Assert.Empty(Players);
        }

        [Fact]
        public void BigPanelShowsTheItemFollowsTheButtonsAndCloses()
        {
            OpenChurch(0);
            // Next moves from the movie to the church picture before the big panel opens, so the
            // big panel shows a picture and shares the small image's sprite.
            Kiosk.Do("call MainMode_ClickOnNextPictureButton", "call MainMode_ClickToShowOldPictureInBigPanel");
            Assert.True(Main.OldPictureBigPanel.gameObject.activeSelf);
            Assert.False(Main.TextAreaPanel.gameObject.activeSelf);
            Assert.Equal("Saint Peter's church in 1890", Main.OldPictureBigText.text);
            Assert.Same(Main.OldPictureImage.sprite, Main.OldPictureBigImage.sprite);
            // The picture buttons keep working while the big panel is open, and closing it brings
            // back the text area without changing the open detail.
            Kiosk.Do("call MainMode_ClickOnNextPictureButton");
            Assert.Equal("The market", Main.OldPictureBigText.text);
            Assert.Equal(6, Main.OldPictureBigImage.sprite.texture.width);
            Kiosk.Do("call MainMode_ClickToCloseOverPanel", "wait 1");
            Assert.False(Main.OldPictureBigPanel.gameObject.activeSelf);
            Assert.True(Main.TextAreaPanel.gameObject.activeSelf);
            Assert.Equal("Church (North wing)", Main.TitleContent.text);
        }

        [Fact]
        public void CaptionsReplaceTheLegendsOfKnownItemsOnly()
        {
            // Only loads the scene, with no mode started, to read the picture data after one
            // second.
            Kiosk.Load("Main");
            Kiosk.Do("wait 1");
            PictureComposerData Data = Kiosk.Player.PictureComposer.Data;
            // The three spot entries in stored order: church, the north region, market.
            Assert.Equal(new[] { "R1.D1", "R1", "R1.D2" }, Data.SpotOldPictures.Select(Item => Item.SpotIdentifier));
            PictureComposerData.OldPictureData[] Church = Data.SpotOldPictures[0].Data;
            // Legends are kept in the order English, French, Dutch, German.
            Assert.Equal(new[] { "Saint Peter's church in 1890", "L'eglise Saint-Pierre en 1890", "De Sint-Pieterskerk in 1890", "Die Peterskirche 1890" }, Church[0].LegendTexts);
            Assert.Equal("The market", Church[1].LegendTexts[0]);
            // The church holds exactly two pictures; its movie is kept apart in MovieData.
            Assert.Equal(2, Church.Length);
        }

        [Fact]
        public void AMissingPictureFailsHiddenAndTheSlideshowGoesOn()
        {
            Kiosk.StartMainMode();
            Kiosk.Do(Kiosk.PointAt(0.25f, 0.5f, "click"), "wait 3");
            // Picture point (0.35, 0.65) opens the market, whose picture file is missing.
            Kiosk.Do(Kiosk.PointAt(0.35f, 0.65f, "click"), "wait 4");
            Assert.Equal("Market (North wing)", Main.TitleContent.text);
            // The failed load is logged once and the image stays hidden while the panel remains;
            // 10 more seconds bring a second failed attempt, so the slideshow keeps cycling.
            Assert.Equal(1, EngineHost.Logs.Count(Line => Line.EndsWith("Spot.R1.D2.lost.png -> False")));
            Assert.True(Main.OldPicturePanel.gameObject.activeInHierarchy);
            Assert.False(Main.OldPictureImage.gameObject.activeSelf);
            Kiosk.Do("wait 10");
            Assert.Equal(2, EngineHost.Logs.Count(Line => Line.EndsWith("Spot.R1.D2.lost.png -> False")));
        }

        [Fact]
        public void ImportAppendsRowsOfBothIdentifierFormsInLegendOrder()
        {
            PictureComposerData Data = ScriptableObject.CreateInstance<PictureComposerData>();
            // Only the first two rows are taken: the third has one legend too few, the fourth
            // lacks the Spot prefix and the fifth has only an identifier. Checked below: A.B gains
            // one picture per import and A only the ZONE row.
            string[] Rows =
            {
                "Spot.A.B.one.png\tfr\tnl\tde\ten",
                "Spot.ZONE.A.two.png\tfr2\tnl2\tde2\ten2",
                "Spot.A.B.short.png\tfr\tnl\tde",
                "Other.A.B.x.png\tfr\tnl\tde\ten",
                "Spot.A\tfr\tnl\tde\ten"
            };
            // A null row list returns false; a movie import takes the same row format but fills
            // MovieData.
            Assert.False(Data.SetupOldPictureData(null, false));
            Assert.True(Data.SetupOldPictureData(Rows, false));
            Assert.True(Data.SetupOldPictureData(new[] { "Spot.A.B.film.mp4\tfr\tnl\tde\ten" }, true));
            // The ZONE form keeps only the part after the zone, A. Columns come in as French,
            // Dutch, German, English and are stored English first.
            Assert.Equal(new[] { "A.B", "A" }, Data.SpotOldPictures.Select(Item => Item.SpotIdentifier));
            Assert.Equal(new[] { "en", "fr", "nl", "de" }, Data.SpotOldPictures[0].Data[0].LegendTexts);
            Assert.Equal("Spot.A.B.film.mp4", Data.SpotOldPictures[0].MovieData.Single().VideoUrl);
            Assert.Equal("Spot.ZONE.A.two.png", Data.SpotOldPictures[1].Data.Single().SpriteUrl);
            // Importing the same rows again appends rather than merges, giving A.B two pictures.
            Data.SetupOldPictureData(Rows, false);
            Assert.Equal(2, Data.SpotOldPictures[0].Data.Length);

            // Text updates change only items already present whose kind matches the flag: the
            // picture row updates A, the A.B two.png row names no imported item, and the movie row
            // takes effect only when passed with true.
            Assert.True(Data.UpdateOldPictureTexts(new[] { "Spot.ZONE.A.two.png\tFR\tNL\tDE\tEN", "Spot.A.B.two.png\tx\tx\tx\tx", "Spot.A.B.film.mp4\tf\tn\td\te" }, false));
            Assert.Equal(new[] { "EN", "FR", "NL", "DE" }, Data.SpotOldPictures[1].Data[0].LegendTexts);
            Assert.Equal(new[] { "en", "fr", "nl", "de" }, Data.SpotOldPictures[0].MovieData[0].LegendTexts);
            Data.UpdateOldPictureTexts(new[] { "Spot.A.B.film.mp4\tf\tn\td\te" }, true);
            Assert.Equal(new[] { "e", "f", "n", "d" }, Data.SpotOldPictures[0].MovieData[0].LegendTexts);
        }
    }
}
