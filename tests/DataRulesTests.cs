/*
 * Unit tests of the picture data rules that need no scene: grid setup from tile names, mask
 * binding, neighbour search by direction, page and paragraph markup, global text lookup and string
 * parsing helpers. Spot builds a spot from an identifier, a 0..1 area and a region flag; Data
 * makes a PictureComposerData whose textures are 4 by 4 textures named as given, with an empty
 * mask list, so Initialize can run right after spots are added.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Language = PictureComposerData.Language;
using Direction = PictureComposerData.Direction;

namespace Tests
{
    public class DataRulesTests
    {
        private static PictureComposerData.Spot Spot(string Identifier, float Left, float Right, float Bottom, float Top, bool IsRegion = false)
        {
            PictureComposerData.Spot Item = new PictureComposerData.Spot() { Identifier = Identifier };
            Item.Area.Left = Left;
            Item.Area.Right = Right;
            Item.Area.Bottom = Bottom;
            Item.Area.Top = Top;
            Item.SetRegionFlag(IsRegion);
            return Item;
        }

        private static PictureComposerData Data(params string[] TileNames)
        {
            PictureComposerData Data = ScriptableObject.CreateInstance<PictureComposerData>();
            Data.Textures = TileNames.Select(Name => (Texture)new Texture2D(4, 4) { name = Name }).ToArray();
            Data.SpotMasks = new PictureComposerData.SpotMask[0];
            return Data;
        }

        [Fact]
        public void InitializeTakesTheGridFromTheTileNamesAndFailsOnAnIncompleteGrid()
        {
            // Names read tile.row.column: indices 0..1 and 0..2 give 2 rows and 3 columns. A grid
            // with holes, a name without indices, or no tiles at all makes Initialize fail.
            PictureComposerData Full = Data("tile.0.0", "tile.0.1", "tile.0.2", "tile.1.0", "tile.1.1", "tile.1.2");
            Assert.True(Full.Initialize());
            Assert.Equal(2, Full.RowCount);
            Assert.Equal(3, Full.ColumnCount);
            Assert.False(Data("tile.0.0", "tile.0.1", "tile.1.1").Initialize());
            Assert.False(Data("tile.0.0", "tile").Initialize());
            Assert.False(Data().Initialize());
        }

        [Fact]
        public void InitializeBindsMasksByIdentifier()
        {
            PictureComposerData Data = DataRulesTests.Data("tile.0.0");
            Data.AddSpot(Spot("A", 0f, 0.5f, 0f, 1f, true));
            Data.AddSpot(Spot("B", 0.5f, 1f, 0f, 1f, true));
            Texture2D MaskArray = new Texture2D(2, 1);
            // Two pixels: the left fully transparent, the right opaque.
            MaskArray.SetPixels32(new Color32[] { new Color32(0, 0, 0, 0), new Color32(0, 0, 0, 255) });
            Texture IMask = new Texture2D(1, 1), BMask = new Texture2D(1, 1);
            Data.SpotMasks = new PictureComposerData.SpotMask[] { new PictureComposerData.SpotMask() { SpotIdentifier = "B", Textures = new Texture[] { IMask, MaskArray, BMask } } };
            Assert.True(Data.Initialize());
            PictureComposerData.Spot A = Data.GetSpot(0), B = Data.GetSpot(1);
            // A spot without an entry still initializes, with no masks and a logged warning.
            Assert.Null(A.IMaskTexture);
            Assert.False(A.IsMaskArrayAvailable);
            Assert.Contains("Warning: Spot A doesn't any mask !", EngineHost.Logs);
            Assert.Same(IMask, B.IMaskTexture);
            Assert.Same(BMask, B.BMaskTexture);
            // Integer coordinates address the mask array's pixels: 0 is the transparent one, 1 the
            // opaque one. For the point (0.2, 0.5) the result goes from false to true when the
            // last argument goes from 1 to 3.
            Assert.False(B.TestMaskArray(0, 0));
            Assert.True(B.TestMaskArray(1, 0));
            Assert.False(B.TestMaskArray(0.2f, 0.5f, 1));
            Assert.True(B.TestMaskArray(0.2f, 0.5f, 3));
        }

        [Fact]
        public void NearestSpotsGoByDirectionWithTheSameRowFirst()
        {
            PictureComposerData Data = DataRulesTests.Data("tile.0.0");
            // R is a region over the whole picture; R.1, at x 0.1..0.2 and y 0.4..0.6, is the
            // reference spot.
            Data.AddSpot(Spot("R", 0f, 1f, 0f, 1f, true));
            Data.AddSpot(Spot("R.1", 0.1f, 0.2f, 0.4f, 0.6f));
            Data.AddSpot(Spot("R.2", 0.6f, 0.7f, 0.4f, 0.6f));
            Data.AddSpot(Spot("S.1", 0.3f, 0.4f, 0.4f, 0.6f));
            Data.AddSpot(Spot("S.2", 0.1f, 0.2f, 0.8f, 0.9f));
            Data.AddSpot(Spot("S.3", 0.15f, 0.25f, 0.45f, 0.55f));
            Assert.True(Data.Initialize());
            PictureComposerData.Spot First = Data.GetSpot(1);
            // To the right R.2 is listed first although S.3 and S.1 are nearer; it shares the
            // prefix R with R.1. S.3, which starts inside R.1's width, still counts as right and
            // comes before S.1. Only S.2 lies above, nothing lies below or to the left, and the
            // region itself gets no neighbours.
            Assert.Equal(new[] { "R.2", "S.3", "S.1" }, First.GetNearestSpots(Direction.Right).Select(Item => Item.Identifier));
            Assert.Equal(new[] { "S.2" }, First.GetNearestSpots(Direction.Up).Select(Item => Item.Identifier));
            Assert.Empty(First.GetNearestSpots(Direction.Down));
            Assert.Empty(First.GetNearestSpots(Direction.Left));
            Assert.Empty(Data.GetSpot(0).GetNearestSpots(Direction.Right));
        }

        [Fact]
        public void SpotTextMarkupMakesParagraphsAndPagesAndClampsThePage()
        {
            PictureComposerData.Spot Item = new PictureComposerData.Spot();
            Item.SetShortTexts(Language.English, "\n\n\n\nIntro\n\n\n\n\nmore<histo>Old<pagebreak>\n\nNext<linebreak>line<art>");
            // Leading line feeds are dropped and each longer run becomes one paragraph break;
            // histo and art tags get paragraph breaks before and after, linebreak becomes one, and
            // pagebreak starts a new page, dropping the line feeds right after it.
            Assert.Equal(new[] { "Intro\n\nmore\n\n<histo>\n\nOld", "Next\n\nline\n\n<art>\n\n" }, Item.GetShortTexts(Language.English));
            // A language never set gives one empty page rather than none.
            Assert.Equal(new[] { string.Empty }, Item.GetShortTexts(Language.German));
            Item.SetTitles(Language.English, " One<linebreak>title<pagebreak>Two ");
            // In titles a linebreak becomes a space and outer spaces are trimmed. Page numbers are
            // clamped: -1 gives the first page, 5 and 9 the last.
            Assert.Equal(new[] { "One title", "Two" }, Item.GetTitles(Language.English));
            Assert.Equal("One title", Item.GetTitle(Language.English, -1));
            Assert.Equal("Two", Item.GetTitle(Language.English, 5));
            Assert.Equal("Next\n\nline\n\n<art>\n\n", Item.GetShortText(Language.English, 9));
        }

        [Fact]
        public void GlobalDataGivesEmptyTextsForUnknownKeysOrNoTextsAndTheFirstTextPastTheLanguages()
        {
            GlobalData Data = ScriptableObject.CreateInstance<GlobalData>();
            // The second Hello entry is never reached: the first entry with a key answers.
            Data.TextItems = new GlobalData.TextItem[]
            {
                new GlobalData.TextItem() { Key = "Hello", Texts = new[] { "Hello", "Bonjour" } },
                new GlobalData.TextItem() { Key = "Hello", Texts = new[] { "Duplicate" } },
                new GlobalData.TextItem() { Key = "Empty", Texts = new string[0] }
            };
            // French is index 1; German lies past the two texts and falls back to the first.
            // Unknown and null keys, and an entry with no texts, give the empty string.
            Assert.Equal("Bonjour", Data.GetText("Hello", Language.French));
            Assert.Equal("Hello", Data.GetText("Hello", Language.German));
            Assert.Equal(string.Empty, Data.GetText("Unknown", Language.English));
            Assert.Equal(string.Empty, Data.GetText(null, Language.English));
            Assert.Equal(string.Empty, Data.GetText("Empty", Language.German));
        }

        [Fact]
        public void ExtensionToolsParseWithACommaAndEscapeEveryLineBreak()
        {
            float Value;
            // ToFloat accepts a comma or a point as decimal mark and a sign, but rejects exponent
            // notation and a leading space. FromEnglishString returns the given fallback when
            // parsing fails, as for the space-grouped 1 000.
            Assert.True("1,5".ToFloat(out Value));
            Assert.Equal(1.5f, Value);
            Assert.True("-2.25".ToFloat(out Value));
            Assert.Equal(-2.25f, Value);
            Assert.False("1e3".ToFloat(out Value));
            Assert.False(" 2".ToFloat(out Value));
            Assert.Equal(7f, "1 000".FromEnglishString(7f));
            Assert.Equal(0.5f, "0,5".FromEnglishString(7f));
            // Escaping doubles backslashes, turns CR LF, LF and a lone CR each into backslash n,
            // and a tab into backslash t; unescaping reverses this.
            Assert.Equal("a\\\\b\\nc\\nd\\ne\\tf", "a\\b\r\nc\nd\re\tf".ToEscapedString());
            Assert.Equal("a\\b\nc\td", "a\\\\b\\nc\\td".FromEscapedString());
        }
    }
}
