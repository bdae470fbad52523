/*
 * Builds the application's scenes in code, object by object, and registers one builder per scene
 * name with EngineHost, so that LoadScene can run it. The Loading scene holds a wheel, a hidden
 * blur layer and a loader pointed at Main. The three kiosk scenes share BuildKiosk and differ only
 * by KioskKind, which picks which modes are available, the shadow width and the extra test or
 * watermark objects. Every kiosk build makes a new PictureComposerData through CreatePictureData,
 * which also reads two table files from the data folder. Small helpers (Ui, Label, Button,
 * Stretch) make UI objects that carry a RectTransform, and the builders wire the resulting
 * components into the controllers' fields.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The scenes, built in code as the engine would load them: "Loading", "Main" (the kiosk),
    /// "Exit", and the kiosk's two test scenes "TestMode" and "TestAnimation".
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Picks the kiosk variant that BuildKiosk makes. The value decides mode availability,
        /// shadow width and the extra test or watermark objects.
        /// </summary>
        public enum KioskKind
        {
            Main,
            TestMode,
            TestAnimation
        }

        public static void Register()
        {
            // Each builder runs inside EngineHost.LoadScene after the previous scene's root
            // objects are destroyed. The kiosk lambdas call CreatePictureData on every load, so
            // each load gets a new data asset and rereads the tables.
            EngineHost.RegisterScene("Loading", BuildLoading);
            EngineHost.RegisterScene("Main", () => BuildKiosk(CreatePictureData(), KioskKind.Main));
            // The Exit scene is a single object carrying ExitApplication.
            EngineHost.RegisterScene("Exit", () => new GameObject("Exit", typeof(ExitApplication)));
            EngineHost.RegisterScene("TestMode", () => BuildKiosk(CreatePictureData(), KioskKind.TestMode));
            EngineHost.RegisterScene("TestAnimation", () => BuildKiosk(CreatePictureData(), KioskKind.TestAnimation));
        }

        private static void BuildLoading()
        {
            // A canvas holds a background image, a blur layer with the "Loading..." label, a
            // wheel, and a BlurController that is handed both images.
            GameObject Canvas = Ui("Loading Canvas", null, typeof(Canvas));
            Image Background = Ui("Background", Canvas.transform, typeof(Image)).GetComponent<Image>();
            GameObject Blur = Ui("Blur", Canvas.transform, typeof(Image));
            Label("Loading Label", Blur.transform, "Loading...");
            // The blur object is turned off only after its label is parented, so the label starts
            // hidden with it.
            Blur.SetActive(false);
            GameObject Wheel = Ui("Loading Wheel", Canvas.transform);
            BlurController BlurController = Ui("Blur Controller", Canvas.transform, typeof(BlurController)).GetComponent<BlurController>();
            BlurController.BlurImage = Blur.GetComponent<Image>();
            BlurController.BackgroundImage = Background;
            // The loader is a root object outside the canvas. It is given "Main" as its scene
            // name, a delay of 3 and the wheel's transform.
            GotoSceneController Loader = new GameObject("Loader", typeof(GotoSceneController)).GetComponent<GotoSceneController>();
            Loader.SceneName = "Main";
            Loader.DelayBeforePlay = 3f;
            Loader.LoadingAnimatedObjectByRotation = Wheel.transform;
        }

        /// <summary>
        /// The picture's data asset, made with its own calls as the editor would: a 2 x 3 grid of
        /// blank tiles, two regions with their details, masks, region colours and the archive
        /// tables of the data folder.
        /// </summary>
        public static PictureComposerData CreatePictureData()
        {
            PictureComposerData Data = ScriptableObject.CreateInstance<PictureComposerData>();
            // Six blank 512 x 512 tiles named picture.ROW.COLUMN. Index / 3 gives the row and
            // Index % 3 the column, so index 4 becomes picture.1.1 and the grid is 2 rows of 3.
            Data.Textures = Enumerable.Range(0, 6).Select(Index => (Texture)new Texture2D(512, 512) { name = string.Format("picture.{0}.{1}", Index / 3, Index % 3) }).ToArray();
            // Areas are passed as Left, Right, Bottom, Top in the 0 to 1 range, so R1 spans x 0.05
            // to 0.45 and y 0.1 to 0.9. The texts keep their <pagebreak>, <histo> and <art> tags
            // exactly as written.
            AddSpot(Data, "R1", true, 0.05f, 0.45f, 0.1f, 0.9f, "North wing", "Aile nord",
                "The north wing holds the old town.<pagebreak><histo>Its walls were raised in 1620.<pagebreak><art>The roofs are painted in ochre.",
                "L'aile nord abrite la vieille ville.<pagebreak><histo>Ses murs datent de 1620.<pagebreak><art>Les toits sont peints en ocre.");
            AddSpot(Data, "R1.D1", false, 0.1f, 0.2f, 0.5f, 0.8f, "Church", "Eglise",
                "A church with a tall spire.<pagebreak><histo>Rebuilt after the fire of 1702.",
                "Une eglise a la haute fleche.<pagebreak><histo>Reconstruite apres l'incendie de 1702.");
            AddSpot(Data, "R1.D2", false, 0.3f, 0.4f, 0.5f, 0.8f, "Market", "Marche",
                "The market square on a busy morning.", "La place du marche un matin d'affluence.");
            AddSpot(Data, "R2", true, 0.55f, 0.95f, 0.1f, 0.9f, "South wing", "Aile sud",
                "The south wing runs down to the river.", "L'aile sud descend jusqu'a la riviere.");
            AddSpot(Data, "R2.D1", false, 0.6f, 0.7f, 0.2f, 0.4f, "Mill", "Moulin",
                "<art>A water mill by the bridge.", "<art>Un moulin a eau pres du pont.");
            // Masks are built from Data.Spots, so this step must follow every AddSpot. Each spot
            // gets three 32 x 32 textures in the order .imask, .mask, .bmask; only the middle one
            // has its pixels set (an ellipse), and the other two stay blank.
            Data.SpotMasks = Data.Spots.Select(Spot => new PictureComposerData.SpotMask()
            {
                SpotIdentifier = Spot.Identifier,
                Textures = new Texture[] { new Texture2D(32, 32) { name = Spot.Identifier + ".imask" }, EllipseMask(Spot.Identifier + ".mask", 32), new Texture2D(32, 32) { name = Spot.Identifier + ".bmask" } }
            }).ToArray();
            // Only the two region spots get an entry, each keyed by its identifier and given a
            // main colour.
            Data.Regions = new PictureComposerData.RegionData[]
            {
                new PictureComposerData.RegionData() { SpotIdentifier = "R1", MainColor = new Color(0.8f, 0.2f, 0.2f, 1f) },
                new PictureComposerData.RegionData() { SpotIdentifier = "R2", MainColor = new Color(0.2f, 0.4f, 0.8f, 1f) }
            };
            // The tables are read from the tables folder under Application.dataPath: pictures
            // first with false, then movies with true. File.ReadLines throws if a file is missing,
            // which ends the scene build with that exception.
            Data.SetupOldPictureData(File.ReadLines(Path.Combine(Application.dataPath, "tables", "pictures.tsv")), false);
            Data.SetupOldPictureData(File.ReadLines(Path.Combine(Application.dataPath, "tables", "movies.tsv")), true);
            return Data;
        }

        /// <summary>
        /// Builds one spot with its area, a text area of the same size, titles and short texts in
        /// both languages and the region flag, then hands it to the data.
        /// </summary>
        private static void AddSpot(PictureComposerData Data, string Identifier, bool IsRegion, float Left, float Right, float Bottom, float Top, string EnglishTitle, string FrenchTitle, string EnglishText, string FrenchText)
        {
            PictureComposerData.Spot Spot = new PictureComposerData.Spot() { Identifier = Identifier };
            Spot.Area.Left = Left;
            Spot.Area.Right = Right;
            Spot.Area.Bottom = Bottom;
            Spot.Area.Top = Top;
            // The text goes beside the spot, towards the middle of the picture.
            float TextLeft = Left < 0.5f ? Right : Left - (Right - Left);
            Spot.TextSubArea.Left = TextLeft;
            Spot.TextSubArea.Right = TextLeft + (Right - Left);
            // The text area keeps the spot's vertical span.
            Spot.TextSubArea.Bottom = Bottom;
            Spot.TextSubArea.Top = Top;
            Spot.SetTitles(PictureComposerData.Language.English, EnglishTitle);
            Spot.SetTitles(PictureComposerData.Language.French, FrenchTitle);
            Spot.SetShortTexts(PictureComposerData.Language.English, EnglishText);
            Spot.SetShortTexts(PictureComposerData.Language.French, FrenchText);
            Spot.SetRegionFlag(IsRegion);
            Data.AddSpot(Spot);
        }

        /// <summary>
        /// Opaque inside the ellipse that fills the square, transparent in its corners.
        /// </summary>
        private static Texture2D EllipseMask(string Name, int Size)
        {
            Texture2D Mask = new Texture2D(Size, Size) { name = Name };
            Color32[] Pixels = new Color32[Size * Size];
            for (int Index = 0; Index < Pixels.Length; Index++)
            {
                // Each pixel centre is mapped into -0.5 to 0.5, with the row from Index / Size and
                // the column from Index % Size. A pixel is opaque within radius 0.5 of the centre,
                // that is at a squared distance of up to 0.25. With Size 32, pixel 0 gives X = Y =
                // -0.484, a squared distance of 0.47, so it is transparent. Pixel 528 (row 16,
                // column 16) gives 0.0156 for each and is opaque.
                float X = (Index % Size + 0.5f) / Size - 0.5f;
                float Y = (Index / Size + 0.5f) / Size - 0.5f;
                // The colour stays white and only the alpha carries the mask.
                Pixels[Index] = new Color32(255, 255, 255, (byte)(X * X + Y * Y <= 0.25f ? 255 : 0));
            }
            Mask.SetPixels32(Pixels);
            return Mask;
        }

        public static GlobalData CreateGlobalData()
        {
            GlobalData Data = ScriptableObject.CreateInstance<GlobalData>();
            // Each item gives its text in English then French, the same order as every other
            // two-language array in this file.
            Data.TextItems = new GlobalData.TextItem[]
            {
                new GlobalData.TextItem() { Key = "SleepModeStartButton", Texts = new string[] { "Start", "Commencer" } },
                new GlobalData.TextItem() { Key = "SleepModeInformationText", Texts = new string[] { "Touch the picture to explore it.", "Touchez le tableau pour l'explorer." } }
            };
            return Data;
        }

        /// <summary>
        /// The kiosk: picture camera, picture, player with its modes, main canvas with the touch-me
        /// hints, and an event system. Main plays sleep mode then main mode; TestMode has test mode
        /// alone; TestAnimation has no mode and a test camera animation.
        /// </summary>
        public static void BuildKiosk(PictureComposerData Data, KioskKind Kind)
        {
            // One unlit colour shader serves both the line material and the tile material.
            Shader Colored = Shader.Find("Unlit/Color");

            GameObject CameraObject = new GameObject("Picture Camera", typeof(Camera), typeof(PictureCameraController), typeof(CameraDirectDraw));
            // The MainCamera tag is what makes this camera Camera.main, which Commands.Show reads.
            CameraObject.tag = "MainCamera";
            CameraObject.transform.position = new Vector3(0f, 0f, -10f);
            CameraObject.GetComponent<CameraDirectDraw>().DefaultMaterial = new Material(Colored) { name = "Lines" };
            PictureCameraController CameraController = CameraObject.GetComponent<PictureCameraController>();

            PictureComposer Composer = new GameObject("Picture", typeof(PictureComposer)).GetComponent<PictureComposer>();
            Composer.Data = Data;
            // Five half-transparent black mask renderers, IMask 0 to IMask 4, each under its own
            // parent inside the picture.
            Composer.IMasks = Enumerable.Range(0, 5).Select(Index => MaskRenderer("IMask " + Index, Composer.transform, new Color(0f, 0f, 0f, 0.5f))).ToArray();
            Composer.BMask = MaskRenderer("BMask", Composer.transform, Color.white);
            // The tile and spot templates come from EngineHost.CreatePrefab, which leaves them
            // outside every scene. Instantiate copies them, and the templates themselves are
            // neither woken with the scene nor destroyed with it.
            GameObject Chunk = EngineHost.CreatePrefab("Chunk", typeof(MeshRenderer));
            Chunk.GetComponent<MeshRenderer>().sharedMaterial = new Material(Colored) { name = "Tile" };
            Composer.ChunckPrefab = Chunk;
            CameraController.PictureComposer = Composer;

            GameObject SpotPrefab = EngineHost.CreatePrefab("Spot", typeof(SpotController));
            // The spot template's area is a child object carrying a MeshCollider and the sensor,
            // and the SpotController reaches it through AreaQuad.
            GameObject Area = new GameObject("Area", typeof(MeshCollider), typeof(SpotControllerSensor));
            Area.transform.SetParent(SpotPrefab.transform, false);
            SpotPrefab.GetComponent<SpotController>().AreaQuad = Area.transform;

            GameObject MainCanvas = Ui("Main Canvas", null, typeof(Canvas));
            PlayerController Player = new GameObject("Player", typeof(PlayerController)).GetComponent<PlayerController>();
            Player.GlobalData = CreateGlobalData();
            Player.SpotControllerPrefab = SpotPrefab.GetComponent<SpotController>();
            Player.CameraController = CameraController;
            Player.MainCanvas = MainCanvas.GetComponent<Canvas>();
            // Shadow width is 2 only in TestMode; the other kinds get 0 with the same intensity.
            Player.ShadowWidth = Kind == KioskKind.TestMode ? 2 : 0;
            Player.ShadowIntensity = 0.5f;

            // Both modes are built in every kind, so the player always has them as children, but
            // they are marked available only in Main. TestMode adds its own available test mode,
            // and TestAnimation leaves every mode unavailable.
            BuildSleepMode(Player.transform, MainCanvas.transform, Kind == KioskKind.Main);
            BuildMainMode(Player.transform, MainCanvas.transform, Kind == KioskKind.Main);
            if (Kind == KioskKind.TestMode)
            {
                GameObject TestMode = new GameObject("Test Mode", typeof(TestModeController));
                TestMode.transform.SetParent(Player.transform, false);
                TestMode.GetComponent<TestModeController>().IsAvailable = true;
            }
            if (Kind == KioskKind.TestAnimation)
            {
                // The test animation object is a root object, not a child of the player, and it is
                // only given the camera controller.
                new GameObject("Test Animation", typeof(TestAnimationController)).GetComponent<TestAnimationController>().CameraController = CameraController;
            }
            BuildTouchMe(MainCanvas.transform);
            if (Kind == KioskKind.Main)
            {
                // The watermark exists in Main only: a Text with its controller on the main
                // canvas, given two messages with durations 5 and 3.
                WatermarkController Watermark = Ui("Watermark", MainCanvas.transform, typeof(Text), typeof(WatermarkController)).GetComponent<WatermarkController>();
                Watermark.Informations = new WatermarkController.Information[]
                {
                    new WatermarkController.Information() { Text = "Prototype build", Duration = 5f },
                    new WatermarkController.Information() { Text = "Not for public display", Duration = 3f }
                };
            }
            // The event system is created last. Commands.Call builds its pointer data from
            // EventSystem.current.
            new GameObject("EventSystem", typeof(EventSystem));
        }

        private static MeshRenderer MaskRenderer(string Name, Transform Composer, Color Color)
        {
            // Each mask quad sits under a parent named NAME Parent, both parented without keeping
            // world position, and the returned renderer is the child's.
            GameObject Parent = new GameObject(Name + " Parent");
            Parent.transform.SetParent(Composer, false);
            GameObject Quad = new GameObject(Name, typeof(MeshRenderer));
            Quad.transform.SetParent(Parent.transform, false);
            MeshRenderer Renderer = Quad.GetComponent<MeshRenderer>();
            // Every mask gets its own material on the unlit transparent shader, named after the
            // mask and tinted with the given colour.
            Renderer.sharedMaterial = new Material(Shader.Find("Unlit/Transparent")) { name = Name, color = Color };
            return Renderer;
        }

        private static void BuildSleepMode(Transform Player, Transform MainCanvas, bool IsAvailable)
        {
            GameObject ModeCanvas = Ui("Sleep Canvas", MainCanvas, typeof(Canvas));
            // The mode canvas is a nested canvas stretched to fill the main canvas.
            Stretch(ModeCanvas);
            GameObject StartPanel = Ui("Start Panel", ModeCanvas.transform);
            GameObject InformationPanel = Ui("Information Panel", ModeCanvas.transform);
            Label("Information Text", InformationPanel.transform, string.Empty);
            SleepModeController Sleep = new GameObject("Sleep Mode", typeof(SleepModeController)).GetComponent<SleepModeController>();
            Sleep.transform.SetParent(Player, false);
            Sleep.IsAvailable = IsAvailable;
            Sleep.ModeCanvas = ModeCanvas.GetComponent<Canvas>();
            // Two start buttons, English then French, each with an empty label child.
            Sleep.StartButtons = new string[] { "Start Button English", "Start Button French" }.Select(Name => Button(Name, StartPanel.transform, true)).ToArray();
            Sleep.Banner = Ui("Banner", ModeCanvas.transform).transform;
            Sleep.StartPanel = StartPanel.transform;
            Sleep.InformationPanel = InformationPanel.transform;
            Sleep.AutomaticZoomInOut = true;
        }

        private static void BuildMainMode(Transform Player, Transform MainCanvas, bool IsAvailable)
        {
            GameObject ModeCanvas = Ui("Main Mode Canvas", MainCanvas, typeof(Canvas));
            Stretch(ModeCanvas);
            MainModeController Main = new GameObject("Main Mode", typeof(MainModeController)).GetComponent<MainModeController>();
            Main.transform.SetParent(Player, false);
            Main.IsAvailable = IsAvailable;
            Main.ModeCanvas = ModeCanvas.GetComponent<Canvas>();
            Main.SelectedFilterColor = new Color(1f, 0.8f, 0.2f, 1f);
            Main.UnselectedFilterColor = new Color(0.5f, 0.5f, 0.5f, 1f);

            GameObject HomePanel = Ui("Home Panel", ModeCanvas.transform, typeof(Canvas));
            Main.HomeFilterPanel = HomePanel.GetComponent<Canvas>();
            // Each language and theme gets a ButtonSet of one button whose label shows the
            // caption, plus a Flag child carrying an Animation.
            Main.LanguageButtonSets = new string[] { "English", "Francais" }.Select(Name => FilterSet("Language " + Name, HomePanel.transform, Name)).ToArray();
            Main.ThemeButtonSets = new string[] { "History", "Art" }.Select(Name => FilterSet("Theme " + Name, HomePanel.transform, Name)).ToArray();

            GameObject TextPanel = Ui("Text Panel", ModeCanvas.transform, typeof(Canvas));
            ((RectTransform)TextPanel.transform).sizeDelta = new Vector2(600f, 400f);
            Main.TextAreaPanel = TextPanel.GetComponent<Canvas>();
            Main.TitleContent = Label("Title", TextPanel.transform, string.Empty);
            Main.ImagesForCurrentRegion = new Image[] { Ui("Title Background", TextPanel.transform, typeof(Image)).GetComponent<Image>() };
            GameObject Scroller = Ui("Text Scroll", TextPanel.transform, typeof(ScrollRect));
            Main.TextAreaScroller = Scroller.GetComponent<ScrollRect>();
            Main.TextAreaContent = Label("Text", Scroller.transform, string.Empty);
            Main.TextAreaScrollbar = Ui("Scrollbar", TextPanel.transform, typeof(Scrollbar)).GetComponent<Scrollbar>();
            Main.PreviousTextButton = Button("Previous Text Button", TextPanel.transform, false);
            Main.NextTextButton = Button("Next Text Button", TextPanel.transform, false);
            Main.MoveWindowButtonImage = Button("Move Window Button", TextPanel.transform, false).GetComponent<Image>();
            // The four sprites are 1 x 1 textures named by corner, in the same order as
            // TextAreaPositions: top right, bottom right, bottom left, top left.
            Main.MoveWindowSprites = new string[] { "top right", "bottom right", "bottom left", "top left" }.Select(Name => Sprite.Create(new Texture2D(1, 1) { name = Name }, new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f))).ToArray();
            // Home, then one button a direction in the order of PictureComposerData.Direction.
            Main.ActionButtons = new string[] { "Home", "Up", "Right", "Down", "Left" }.Select(Name => Button(Name + " Button", TextPanel.transform, false)).ToArray();
            // One nested canvas per corner, with anchors and pivot at that corner, so (1, 1) is
            // top right and (0, 0) is bottom left, matching MoveWindowSprites by index.
            Main.TextAreaPositions = new Vector2[] { new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f), new Vector2(0f, 1f) }.Select((Corner, Index) =>
            {
                RectTransform Position = (RectTransform)Ui("Text Position " + Index, ModeCanvas.transform, typeof(Canvas)).transform;
                Position.anchorMin = Corner;
                Position.anchorMax = Corner;
                Position.pivot = Corner;
                // The local position places each canvas at its corner of a 1880 x 1040 area
                // centred on the mode canvas: (1, 1) gives (940, 520) and (0, 0) gives (-940,
                // -520).
                Position.localPosition = new Vector3((Corner.x - 0.5f) * 1880f, (Corner.y - 0.5f) * 1040f, 0f);
                return Position.GetComponent<Canvas>();
            }).ToArray();

            GameObject ArchivePanel = Ui("Archive Panel", TextPanel.transform, typeof(Image));
            Main.OldPicturePanel = ArchivePanel.GetComponent<Image>();
            Main.OldPictureImage = Ui("Archive Picture", ArchivePanel.transform, typeof(Image)).GetComponent<Image>();
            Main.OldMovieRawImage = Ui("Archive Movie", ArchivePanel.transform, typeof(RawImage)).GetComponent<RawImage>();
            // Each picture button array holds a single button, placed inside the archive panel.
            Main.PreviousPictureButtons = new Button[] { Button("Previous Picture Button", ArchivePanel.transform, false) };
            Main.NextPictureButtons = new Button[] { Button("Next Picture Button", ArchivePanel.transform, false) };

            GameObject BigPanel = Ui("Big Panel", ModeCanvas.transform, typeof(Canvas));
            Main.OldPictureBigPanel = BigPanel.GetComponent<Canvas>();
            Main.OldPictureBigImage = Ui("Big Picture", BigPanel.transform, typeof(Image)).GetComponent<Image>();
            Main.OldMovieBigRawImage = Ui("Big Movie", BigPanel.transform, typeof(RawImage)).GetComponent<RawImage>();
            Main.OldPictureBigText = Label("Big Legend", BigPanel.transform, string.Empty);
            // The big panel is turned off after its children are added, so it starts hidden.
            BigPanel.SetActive(false);

            GameObject Tooltip = Ui("Spot Tooltip", ModeCanvas.transform, typeof(Canvas));
            Main.SpotTooltipBackground = Ui("Spot Tooltip Background", Tooltip.transform, typeof(Image)).GetComponent<Image>();
            // The tooltip background is white at 80% opacity.
            Main.SpotTooltipBackground.color = new Color(1f, 1f, 1f, 0.8f);
            Main.SpotTooltipContent = Label("Spot Tooltip Text", Tooltip.transform, string.Empty);
            Main.SpotTooltipPanel = Tooltip.GetComponent<Canvas>();

            GameObject Warning = Ui("Sleep Warning", ModeCanvas.transform, typeof(Canvas));
            Main.SleepModeWarningPanel = Warning.GetComponent<Canvas>();
            Main.AbortSleepButtonImage = Button("Abort Button", Warning.transform, false).GetComponent<Image>();
            Main.ReturnSleepCounterText = Label("Sleep Counter", Warning.transform, string.Empty);

            Button Exit = Button("Exit Button", ModeCanvas.transform, false);
            ((RectTransform)Exit.transform).sizeDelta = new Vector2(80f, 40f);
            // The exit button is 80 x 40 at (-900, 500) on the mode canvas. Its TouchMeTarget
            // marks it as a button with a tooltip, with English then French text.
            Exit.transform.localPosition = new Vector3(-900f, 500f, 0f);
            TouchMeTarget ExitTarget = Exit.gameObject.AddComponent<TouchMeTarget>();
            ExitTarget.TargetType = TouchMeController.TargetType.ButtonWithTooltip;
            ExitTarget.TooltipTexts = new string[] { "Leave the application", "Quitter l'application" };
            Main.ExitApplicationButton = Exit;
            // Tooltip labels are children of ActionButtons[0], which is Home only while Home stays
            // first in that array, and of the move-window button.
            Main.TooltipContentsForButtons = new MainModeController.TooltipTextForUIButton[]
            {
                new MainModeController.TooltipTextForUIButton() { Tooltip = Label("Home Tooltip", Main.ActionButtons[0].transform, string.Empty), Texts = new string[] { "Back", "Retour" } },
                new MainModeController.TooltipTextForUIButton() { Tooltip = Label("Move Window Tooltip", Main.MoveWindowButtonImage.transform, string.Empty), Texts = new string[] { "Move the text", "Deplacer le texte" } }
            };
        }

        private static MainModeController.ButtonSet FilterSet(string Name, Transform Parent, string Caption)
        {
            Button Item = Button(Name, Parent, true);
            // The button itself has no Text, so this finds the label that Button has just created;
            // passing true also searches inactive children.
            Item.GetComponentInChildren<Text>(true).text = Caption;
            Ui("Flag", Item.transform, typeof(Animation));
            return new MainModeController.ButtonSet() { Items = new Button[] { Item } };
        }

        private static void BuildTouchMe(Transform MainCanvas)
        {
            TouchMeController TouchMe = Ui("Touch Me", MainCanvas, typeof(TouchMeController)).GetComponent<TouchMeController>();
            // One root node with an Image per TargetType name. Enum.GetNames returns the names in
            // value order, so indexing by (int)TargetType holds only while the values run 0, 1, 2
            // and so on.
            TouchMe.TargetTypeRootNodes = Enum.GetNames(typeof(TouchMeController.TargetType)).Select(Name => Ui("Touch Me " + Name, TouchMe.transform, typeof(Image)).transform).ToArray();
            Transform TooltipNode = TouchMe.TargetTypeRootNodes[(int)TouchMeController.TargetType.ButtonWithTooltip];
            TouchMe.TooltipSideTexts = new Text[] { Label("Touch Me Tooltip Left", TooltipNode, string.Empty), Label("Touch Me Tooltip Right", TooltipNode, string.Empty) };
            // The two side texts sit 150 units left and right of the tooltip node.
            TouchMe.TooltipSideTexts[0].transform.localPosition = new Vector3(-150f, 0f, 0f);
            TouchMe.TooltipSideTexts[1].transform.localPosition = new Vector3(150f, 0f, 0f);
        }

        private static GameObject Ui(string Name, Transform Parent, params Type[] Components)
        {
            // RectTransform is added first, then the requested components in order. SetParent with
            // false keeps local values, and a null parent leaves the object at the root.
            GameObject Item = new GameObject(Name, new Type[] { typeof(RectTransform) }.Concat(Components).ToArray());
            Item.transform.SetParent(Parent, false);
            return Item;
        }

        private static void Stretch(GameObject Item)
        {
            RectTransform Rect = (RectTransform)Item.transform;
            // Anchors at the parent's corners with a zero size delta make the rect exactly the
            // parent's size.
            Rect.anchorMin = Vector2.zero;
            Rect.anchorMax = Vector2.one;
            Rect.sizeDelta = Vector2.zero;
        }

        private static Text Label(string Name, Transform Parent, string Content)
        {
            Text Item = Ui(Name, Parent, typeof(Text)).GetComponent<Text>();
            Item.text = Content;
            return Item;
        }

        private static Button Button(string Name, Transform Parent, bool WithLabel)
        {
            Button Item = Ui(Name, Parent, typeof(Button), typeof(Image)).GetComponent<Button>();
            // The optional label is an empty Text child named NAME Label, and the button always
            // carries an Image.
            if (WithLabel) Label(Name + " Label", Item.transform, string.Empty);
            return Item;
        }
    }
}
