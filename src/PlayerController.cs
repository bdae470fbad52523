/*
 * Runs a picture viewer's input and mode switching from one component. Start collects the
 * navigation-mode controllers found among its children, keeps the available ones and hooks their
 * OnQueryDone event. When the picture composer reports ready, it builds one touch hint and one
 * spot controller per spot and starts the current mode with QueryPlay. Each frame, Update casts a
 * ray from the pointer, picks the smallest available spot under it and raises enter, leave and
 * click events according to the followed event flags. The region filter fields decide which spots
 * count for both hit testing and touch hints, and inspector button callbacks are passed on to
 * whichever mode is current.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Enter, Leave and Click are separate bits, and All (7) covers all three. Move (3) has the
    /// same bits as Enter and Leave together, so a mask test for Move succeeds whenever both of
    /// those are set.
    /// </summary>
    [System.Flags]
    public enum EventTypeFlag
    {
        None = 0,
        Enter = 1,
        Leave = 2,
        Move = 3,
        Click = 4,
        All = 7
    }

    /// <summary>
    /// Groups the contract that mode controllers implement and the queries they report back through
    /// OnQueryDone.
    /// </summary>
    public static class NavigationMode
    {
        /// <summary>
        /// Only a Pause from sleep mode and a Stop from main mode cause a mode switch in
        /// NavigationModeController_OnQueryDone; any other query reaching it is only logged.
        /// </summary>
        public enum Query
        {
            Undefined = 0,
            Play,
            Pause,
            Stop
        }

        /// <summary>
        /// Implementations are expected to be MonoBehaviour components, because this class casts
        /// them to MonoBehaviour to read their name and to toggle their game object. Initialize is
        /// called only when CameraController and its PictureComposer exist at Start.
        /// </summary>
        public interface IController
        {
            bool IsAvailable { get; }

            string GetModeName(PictureComposerData.Language Language);

            bool Initialize(PlayerController PlayerController);

            void ResetResolution();

            bool QueryPlay();

            bool QueryPause();
            bool QueryStop();

            event OnQueryDoneMethod OnQueryDone;
        }

        /// <summary>
        /// Controller is the sender, which the handler tests by type to decide which switch
        /// applies.
        /// </summary>
        public delegate void OnQueryDoneMethod(IController Controller,Query Query);
    }
    #region Unity inspector public callable variables.
    public GlobalData GlobalData;

    public SpotController SpotControllerPrefab;

    public PictureCameraController CameraController;
    public Camera UICamera;
    public Canvas MainCanvas;
    
    /// <summary>
    /// Number of shadow passes SetDrawBounds adds; 0 turns shadows off.
    /// </summary>
    [Range(0,10)]
    public int ShadowWidth;
    /// <summary>
    /// Used as the alpha of the black colour given to the shadow drawing.
    /// </summary>
    [Range(0,1)]
    public float ShadowIntensity;
    #endregion
    #region Class public callable variables.
    /// <summary>
    /// Looked up in Start, first on CameraController and then on the main camera. It stays null
    /// until then, and every drawing method returns false while it is null.
    /// </summary>
    private CameraDirectDraw m_CameraDirectDraw;
    public Camera PictureCamera { get { return m_PictureCamera; } }
    public PictureComposer PictureComposer { get { return m_PictureComposer; } }
    public PictureComposerData.Language CurrentLanguage { get { return m_CurrentLanguage; } }
    /// <summary>
    /// Returns null while the index is -1, which holds before the first switch and after a switch
    /// to a controller that is not in the list, because IndexOf gives -1 in that case.
    /// </summary>
    public NavigationMode.IController CurrentNavigationModeController
    { get { if (m_CurrentNavigationModeIndex < 0 || m_CurrentNavigationModeIndex >= m_NavigationModeControllers.Count) return null; return m_NavigationModeControllers[m_CurrentNavigationModeIndex]; } }
    #endregion
    #region Class private callable variables.
    /// <summary>
    /// Cached in Awake and used as the rectangle for screen-to-canvas conversions.
    /// </summary>
    private RectTransform m_MainCanvasRect;

    /// <summary>
    /// Only controllers whose IsAvailable was true at Start; m_CurrentNavigationModeIndex indexes
    /// this list.
    /// </summary>
    private List<NavigationMode.IController> m_NavigationModeControllers;
    private int m_CurrentNavigationModeIndex;

    private PictureComposerData.Language m_CurrentLanguage;
    private Camera m_PictureCamera;

    private PictureComposer m_PictureComposer;


    /// <summary>
    /// Rebuilt in PictureComposer_OnReady in spot order, so entry i belongs to spot i;
    /// ActivateTouchMeSpotPoints depends on that.
    /// </summary>
    private List<GameObject> m_SpotTouchMePoints;
    /// <summary>
    /// Built alongside m_SpotTouchMePoints, one controller per spot, in the same order.
    /// </summary>
    private List<SpotController> m_SpotControllers;
    /// <summary>
    /// Matches by Identifier rather than by reference, so an equal spot object from elsewhere still
    /// finds its controller. A null spot or no match returns null, and with duplicate identifiers
    /// the first controller wins.
    /// </summary>
    public SpotController GetSpotController(PictureComposerData.Spot Spot)
    {
        if (Spot == null) return null;
        return m_SpotControllers.FirstOrDefault((Item) => { return Item.Spot.Identifier.Equals(Spot.Identifier); });
    }


    /// <summary>
    /// Read by Update to decide whether to cast a ray at all and which events to raise.
    /// </summary>
    private EventTypeFlag m_EventTypesToFollow;
    public EventTypeFlag EventTypesToFollow
    {
        get { return m_EventTypesToFollow; }
        // A real change clears the last entered spot, so the next checked frame treats whatever is
        // under the pointer as newly entered. Setting the same value keeps the enter/leave state.
        set
        {
            if (value != m_EventTypesToFollow)
            {
                m_EventTypesToFollow = value;
                m_LastEnteredSpotController = null;
            }
        }
    }

    /// <summary>
    /// Spot found under the pointer in the previous checked frame; comparing against it is what
    /// produces enter and leave events.
    /// </summary>
    private SpotController m_LastEnteredSpotController;
    /// <summary>
    /// Returns false when there are no spots or all three handlers are null. The flags are
    /// replaced, not merged: passing only OnClick gives Click (4). Handlers are attached only to
    /// the spot controllers that exist now; those recreated by a later ready call start without
    /// them.
    /// </summary>
    public bool StartFollowSpotEvents(SpotController.OnEventMethod OnClick, SpotController.OnEventMethod OnEnter, SpotController.OnEventMethod OnLeave)
    {
        // Set before the early returns, so it takes effect even when the method returns false.
        Input.simulateMouseWithTouches = true;

        if (m_SpotControllers.Count == 0) return false;
        if ((OnClick == null) && (OnEnter == null) && (OnLeave == null)) return false;

        // Example: OnClick and OnLeave given, OnEnter null, gives Click | Leave = 4 | 2 = 6.
        EventTypesToFollow = (OnClick == null ? EventTypeFlag.None : EventTypeFlag.Click)
                           | (OnEnter == null ? EventTypeFlag.None : EventTypeFlag.Enter)
                           | (OnLeave == null ? EventTypeFlag.None : EventTypeFlag.Leave);

        foreach (var Controller in m_SpotControllers)
        {
            if (OnClick != null) Controller.OnClick += OnClick;
            if (OnEnter != null) Controller.OnEnter += OnEnter;
            if (OnLeave != null) Controller.OnLeave += OnLeave;
        }
        return true;
    }

    /// <summary>
    /// Clears all followed event types whichever handlers are passed, but only detaches the
    /// non-null ones from each controller.
    /// </summary>
    public bool StopFollowSpotEvents(SpotController.OnEventMethod OnClick, SpotController.OnEventMethod OnEnter, SpotController.OnEventMethod OnLeave)
    {
        Input.simulateMouseWithTouches = false;

        if (m_SpotControllers.Count == 0) return false;
        if ((OnClick == null) && (OnEnter == null) && (OnLeave == null)) return false;

        EventTypesToFollow = EventTypeFlag.None;

        foreach (var Controller in m_SpotControllers)
        {
            if (OnClick != null) Controller.OnClick -= OnClick;
            if (OnEnter != null) Controller.OnEnter -= OnEnter;
            if (OnLeave != null) Controller.OnLeave -= OnLeave;
        }
        return true;
    }
    #endregion
    /// <summary>
    /// Raised by Update on scroll, left button press or release, or any touch, but not in frames
    /// where the pointer is over a UI element.
    /// </summary>
    public event System.Action OnAnyMouseEvent;

    #region Class private methods.
    /// <summary>
    /// Returns false until a composer has been ready. When enabling, each available spot's hint is
    /// moved to its area centre, converted to a canvas position, and shown; the others are hidden.
    /// Disabling hides every hint.
    /// </summary>
    public bool ActivateTouchMeSpotPoints(bool Enable = true)
    {
        if (m_PictureComposer == null) return false;

        if (Enable)
        {
            for (int Index = 0; Index < m_PictureComposer.Data.SpotCount; Index++)
            {
                PictureComposerData.Spot Spot = m_PictureComposer.Data.GetSpot(Index);
                if (IsAvailableSpot(Spot))
                {
                    m_SpotTouchMePoints[Index].transform.position = GetPicturePointToUIPosition(Spot.Area.Center);
                    m_SpotTouchMePoints[Index].SetActive(true);
                }
                else
                    m_SpotTouchMePoints[Index].SetActive(false);
            }
        }
        else
        {
            foreach (var Item in m_SpotTouchMePoints)
                Item.SetActive(false);
        }
        return true;
    }


    /// <summary>
    /// Chains three conversions: relative picture position to world through the composer, world to
    /// screen through the picture camera, then screen to the canvas's local rectangle and back to
    /// world space on the canvas. It needs m_PictureComposer to be set.
    /// </summary>
    public Vector3 GetPicturePointToUIPosition(Vector3 RelativePicturePosition)
    {
        Vector3 WorldPoint = m_PictureComposer.GetWorldPosition(RelativePicturePosition);

        Vector3 ScreenPoint = PictureCamera.WorldToScreenPoint(WorldPoint);

        Vector2 LocalPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_MainCanvasRect, ScreenPoint, MainCanvas.worldCamera, out LocalPoint);
        return MainCanvas.transform.TransformPoint(LocalPoint);
    }

    /// <summary>
    /// Same as GetPicturePointToUIPosition but starts from a world position, so it does not need a
    /// ready composer.
    /// </summary>
    public Vector3 GetWorldPointToUIPosition(Vector3 WorldPosition)
    {
        Vector3 ScreenPoint = PictureCamera.WorldToScreenPoint(WorldPosition);

        Vector2 LocalPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(m_MainCanvasRect, ScreenPoint, MainCanvas.worldCamera, out LocalPoint);
        return MainCanvas.transform.TransformPoint(LocalPoint);
    }

    /// <summary>
    /// Hides every touch hint; returns false before the composer is ready.
    /// </summary>
    public bool DesactivateTouchMeSpotPoints()
    {
        return ActivateTouchMeSpotPoints(false);
    }



    /// <summary>
    /// Draws four L-shaped corner brackets around the bounds in the XY plane at z = 0, stored under
    /// Layer and Key. Each arm is 20% of the side: bounds of 10 by 4 give ArmX 2 and ArmY 0.8, and
    /// EqualizeAtSquare makes both 0.8.
    /// </summary>
    public bool SetDrawBounds(int Layer, string Key, Bounds Bounds, Color Color, bool DrawCenter = false, bool EqualizeAtSquare = false)
    {
        if (m_CameraDirectDraw == null) return false;

        float ArmX = Bounds.size.x * 0.2f, ArmY = Bounds.size.y * 0.2f;
        if (EqualizeAtSquare)
        {
            ArmX = Mathf.Min(ArmX, ArmY);
            ArmY = ArmX;
        }
        // Each strip runs from the end of the horizontal arm, through the corner, to the end of
        // the vertical arm.
        m_CameraDirectDraw.AddDraw
            (
                Layer,
                Key,
                true,
                new CameraDirectDraw.LineStripWC
                (
                    m_CameraDirectDraw.DefaultMaterial,
                    Color,
                    new Vector3(Bounds.min.x + ArmX, Bounds.min.y, 0),
                    new Vector3(Bounds.min.x, Bounds.min.y, 0),
                    new Vector3(Bounds.min.x, Bounds.min.y + ArmY, 0)
                ),
                new CameraDirectDraw.LineStripWC
                (
                    m_CameraDirectDraw.DefaultMaterial,
                    Color,
                    new Vector3(Bounds.max.x - ArmX, Bounds.min.y, 0),
                    new Vector3(Bounds.max.x, Bounds.min.y, 0),
                    new Vector3(Bounds.max.x, Bounds.min.y + ArmY, 0)
                ),
                new CameraDirectDraw.LineStripWC
                (
                    m_CameraDirectDraw.DefaultMaterial,
                    Color,
                    new Vector3(Bounds.min.x + ArmX, Bounds.max.y, 0),
                    new Vector3(Bounds.min.x, Bounds.max.y, 0),
                    new Vector3(Bounds.min.x, Bounds.max.y - ArmY, 0)
                ),
                new CameraDirectDraw.LineStripWC
                (
                    m_CameraDirectDraw.DefaultMaterial,
                    Color,
                    new Vector3(Bounds.max.x - ArmX, Bounds.max.y, 0),
                    new Vector3(Bounds.max.x, Bounds.max.y, 0),
                    new Vector3(Bounds.max.x, Bounds.max.y - ArmY, 0)
                )
            );
        // Adds a centre cross with half-length arms (1 and 0.4 in the 10 by 4 example) to the same
        // layer and key.
        if (DrawCenter)
        {
            ArmX *= 0.5f;
            ArmY *= 0.5f;
            m_CameraDirectDraw.UpgradeDraw
            (
                Layer,
                Key,
                new CameraDirectDraw.LineStripWC
                (
                    m_CameraDirectDraw.DefaultMaterial,
                    Color,
                    new Vector3(Bounds.center.x - ArmX, Bounds.center.y, 0),
                    new Vector3(Bounds.center.x + ArmX, Bounds.center.y, 0)
                ),
                new CameraDirectDraw.LineStripWC
                (
                    m_CameraDirectDraw.DefaultMaterial,
                    Color,
                    new Vector3(Bounds.center.x, Bounds.center.y - ArmY, 0),
                    new Vector3(Bounds.center.x, Bounds.center.y + ArmY, 0)
                )
            );
        }

        // The items are read back after the optional cross is added, so the shadow copies include
        // it; each item is cloned before it is placed on the shadow layers.
        if (ShadowWidth >= 1)
        {
            CameraDirectDraw.IToDraw[] DrawItems = m_CameraDirectDraw.GetDrawItems(Layer, Key).Select((Item) => { return Item.Clone(); }).ToArray();
            for (int Index = 0; Index < ShadowWidth; Index++)
            {
                // Each shadow pass goes on its own layer, counting up from ShadowLayer, so every
                // pass can have its own offset. With ShadowWidth 3 the layers are ShadowLayer,
                // ShadowLayer+1 and ShadowLayer+2, offset by (1,-1), (2,-2) and (3,-3), which
                // stacks the passes toward the lower right.
                m_CameraDirectDraw.AddDraw(CameraDirectDraw.ShadowLayer + Index, Key, DrawItems);
                float Value = Index + 1;
                m_CameraDirectDraw.UpdateLayerDisplacement(CameraDirectDraw.ShadowLayer + Index, new Vector2(Value, -Value));
            }
            // The colour is set on ShadowLayer only, with alpha taken from ShadowIntensity.
            m_CameraDirectDraw.UpdateDrawColor(CameraDirectDraw.ShadowLayer, Key, new Color(0,0,0, ShadowIntensity));
        }

        return true;
    }

    /// <summary>
    /// False when there is no draw object, otherwise whatever the draw object returns.
    /// </summary>
    public bool UpdateDrawColorAlpha(int Layer, string Key, float NewAlphaValue)
    {
        return (m_CameraDirectDraw != null) && m_CameraDirectDraw.UpdateDrawColorAlpha(Layer, Key, NewAlphaValue);
    }

    /// <summary>
    /// Removes by key alone, with no layer argument.
    /// </summary>
    public bool UnsetDraw(string Key)
    {
        return (m_CameraDirectDraw != null) && m_CameraDirectDraw.RemoveDraw(Key);
    }



    /// <summary>
    /// The three region filter fields are read by IsAvailableSpot; Awake starts with region mode
    /// on, filtering on and no current region.
    /// </summary>
    private bool m_IsRegionFilterFlag;
    private bool m_FilterSpotWithCurrentRegion;
    private PictureComposerData.Spot m_CurrentRegionSpot;

    public bool IsRegionFilterFlag
    {
        get { return m_IsRegionFilterFlag; }
        set
        {
            m_IsRegionFilterFlag = value;
        }
    }

    public bool FilterSpotWithCurrentRegion
    {
        get { return m_FilterSpotWithCurrentRegion; }
        set
        {
            m_FilterSpotWithCurrentRegion = value;
        }
    }

    public PictureComposerData.Spot CurrentRegionSpot
    {
        get { return m_CurrentRegionSpot; }
        set
        {
            // Non-region spots are ignored and the previous value is kept; null clears the current
            // region.
            if ((value == null) || (value.IsRegion)) m_CurrentRegionSpot = value;
        }
    }

    /// <summary>
    /// A spot passes only if its IsRegion equals the filter flag. In region mode, every region
    /// passes. Otherwise a spot passes when no region is current, when region filtering is off, or
    /// when its Identifier starts with the current region's Identifier, so a region "A" admits "A3"
    /// but not "B1".
    /// </summary>
    public bool IsAvailableSpot(PictureComposerData.Spot Spot)
    {
        return (Spot != null) && (Spot.IsRegion == m_IsRegionFilterFlag)
            && (m_IsRegionFilterFlag || (m_CurrentRegionSpot == null) || (!m_FilterSpotWithCurrentRegion || Spot.Identifier.StartsWith(m_CurrentRegionSpot.Identifier)));
    }

    #region Unity Inspector callable methods.
    public void DoNothing()
    {
        Debug.Log("Nothing to do");
    }

    /// <summary>
    /// The Pause query is sent only when a main mode controller is in the list, because
    /// NavigationModeController_OnQueryDone answers a Pause from sleep mode by switching to that
    /// controller.
    /// </summary>
    public void SleepMode_ClickOnStartButton(int LanguageIndex)
    {
        if (CurrentNavigationModeController is SleepModeController)
        {
            // LanguageIndex is cast straight to the enum, so button arguments must follow the
            // enum's order.
            m_CurrentLanguage = (PictureComposerData.Language)LanguageIndex;
            TouchMeController.SetLanguage(m_CurrentLanguage);
            if (m_NavigationModeControllers.FirstOrDefault((Item) => { return Item is MainModeController; }) != null)
                CurrentNavigationModeController.QueryPause();
        }
    }

    public void SleepMode_ClickOnInformationPanel()
    {
        if (CurrentNavigationModeController is SleepModeController)
        {
            (CurrentNavigationModeController as SleepModeController).GotoNextInformationText();
        }
    }

    /// <summary>
    /// This handler and the other MainMode_ handlers do nothing unless main mode is current, so a
    /// press while another mode is showing is ignored.
    /// </summary>
    public void MainMode_ClickOnHomeButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).GotoHome();
        }
    }

    public void MainMode_ClickOnLeftButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).GotoDirection(PictureComposerData.Direction.Left);
        }
    }

    public void MainMode_ClickOnRightButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).GotoDirection(PictureComposerData.Direction.Right);
        }
    }

    public void MainMode_ClickOnUpButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).GotoDirection(PictureComposerData.Direction.Up);
        }
    }

    public void MainMode_ClickOnDownButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).GotoDirection(PictureComposerData.Direction.Down);
        }
    }

    /// <summary>
    /// The language is stored here and pushed both to the touch hints and to main mode.
    /// </summary>
    public void MainMode_ClickOnLanguageFilterButton(int LanguageIndex)
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            m_CurrentLanguage = (PictureComposerData.Language)LanguageIndex;
            TouchMeController.SetLanguage(m_CurrentLanguage);
            (CurrentNavigationModeController as MainModeController).CurrentLanguage = m_CurrentLanguage;
        }
    }

    /// <summary>
    /// Toggles one theme. A flag that is already fully set is cleared, but the result is applied
    /// only if it is not None, so the last theme cannot be turned off; a flag that is not fully set
    /// is added. Example: with X and Y set, clicking X leaves Y.
    /// </summary>
    public void MainMode_ClickOnThemeFilterButton(int ThemeIndex)
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            MainModeController.ThemeFlag Flag = (MainModeController.ThemeFlag)ThemeIndex;
            MainModeController Controller = (CurrentNavigationModeController as MainModeController);
            if ((Controller.CurrentTheme & Flag) == Flag)
            {
                MainModeController.ThemeFlag NewTheme = Controller.CurrentTheme & ~Flag & MainModeController.ThemeFlag.All;
                if (NewTheme != MainModeController.ThemeFlag.None)
                    Controller.CurrentTheme = NewTheme;
            }
            else
                Controller.CurrentTheme |= Flag;
        }
    }

    public void MainMode_ClickOnPreviousTextButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).DisplayPreviousText();
        }
    }

    public void MainMode_ClickOnNextTextButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).DisplayNextText();
        }
    }

    public void MainMode_ClickOnPreviousPictureButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).DisplayPreviousPicture();
        }
    }

    public void MainMode_ClickOnNextPictureButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).DisplayNextPicture();
        }
    }

    public void MainMode_ClickOnMoveWindowButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).MoveWindow();
        }
    }

    /// <summary>
    /// Only pointer events are passed on; any other BaseEventData is ignored.
    /// </summary>
    public void MainMode_BeginDragWindow(BaseEventData EventData)
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            if (EventData is PointerEventData)
                (CurrentNavigationModeController as MainModeController).BeginDragWindow(EventData as PointerEventData);
        }
    }

    public void MainMode_DragWindow(BaseEventData EventData)
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            if (EventData is PointerEventData)
                (CurrentNavigationModeController as MainModeController).DragWindow(EventData as PointerEventData);
        }
    }

    public void MainMode_ClickOnAbortAutoQuit()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).AbortAutoQuit();
        }
    }

    public void MainMode_ClickToShowOldPictureInBigPanel()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).ShowOldPictureInBigPanel();
        }
    }

    public void MainMode_ClickToCloseOverPanel()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).CloseOverPanel();
        }
    }

    /// <summary>
    /// Quitting goes through QueryStop; going back to sleep mode happens in
    /// NavigationModeController_OnQueryDone when main mode reports Stop.
    /// </summary>
    public void MainMode_ClickOnQuitButton()
    {
        if (CurrentNavigationModeController is MainModeController)
        {
            (CurrentNavigationModeController as MainModeController).QueryStop();
        }
    }

    /// <summary>
    /// Loads the scene named "Exit" whatever the current mode.
    /// </summary>
    public void MainMode_ClickOnExitApplicationButton()
    {
        SceneManager.LoadScene("Exit");
    }
    #endregion

    #endregion
    #region Unity callback methods.
    /// <summary>
    /// This is the only place where modes change: a Pause from sleep mode starts main mode, and a
    /// Stop from main mode goes back to sleep mode, or to the first available mode when sleep mode
    /// is unavailable. Other queries are only logged.
    /// </summary>
    private void NavigationModeController_OnQueryDone(NavigationMode.IController Controller, NavigationMode.Query Query)
    {
        Debug.LogFormat("Controller {0} has send {1}", (Controller as MonoBehaviour).name, Query);
        if (Controller is SleepModeController)
        {
            if (Query == NavigationMode.Query.Pause)
            {
                // The switch must come before QueryPlay so that play is sent to the newly current
                // mode.
                SwitchCurrentNavigationModeController(m_NavigationModeControllers.FirstOrDefault((Item) => { return Item is MainModeController; }));
                CurrentNavigationModeController.QueryPlay();
            }
        }
        else if (Controller is MainModeController)
        {
            if (Query == NavigationMode.Query.Stop)
            {
                // Falls back to the first controller in the list when there is no sleep mode
                // controller.
                SwitchCurrentNavigationModeController(m_NavigationModeControllers.FirstOrDefault((Item) => { return Item is SleepModeController; }) ?? m_NavigationModeControllers.FirstOrDefault());
                CurrentNavigationModeController.QueryPlay();
            }
        }
    }

    /// <summary>
    /// Deactivates the old mode's object before the index changes and activates the new one after.
    /// A controller that is not in the list gives index -1, which leaves no mode active.
    /// </summary>
    private void SwitchCurrentNavigationModeController(NavigationMode.IController Controller)
    {
        if (CurrentNavigationModeController != null)
            (CurrentNavigationModeController as MonoBehaviour).gameObject.SetActive(false);

        m_CurrentNavigationModeIndex = m_NavigationModeControllers.IndexOf(Controller);

        if (CurrentNavigationModeController != null)
            (CurrentNavigationModeController as MonoBehaviour).gameObject.SetActive(true);
    }

    /// <summary>
    /// Debug equivalent of SetDrawBounds using Debug.DrawLine: the same 20% corner arms, always
    /// with the half-size centre cross and never with shadows.
    /// </summary>
    public void _Debug_DrawBounds(Bounds Bounds, Color Color)
    {
        float ArmX = Bounds.size.x * 0.2f, ArmY = Bounds.size.y * 0.2f;

        _Debug_DrawLine(Bounds.min.x, Bounds.min.y, Bounds.min.x + ArmX, Bounds.min.y, Color);
        _Debug_DrawLine(Bounds.min.x, Bounds.min.y, Bounds.min.x, Bounds.min.y + ArmY, Color);
        _Debug_DrawLine(Bounds.max.x, Bounds.min.y, Bounds.max.x - ArmX, Bounds.min.y, Color);
        _Debug_DrawLine(Bounds.max.x, Bounds.min.y, Bounds.max.x, Bounds.min.y + ArmY, Color);
        _Debug_DrawLine(Bounds.min.x, Bounds.max.y, Bounds.min.x + ArmX, Bounds.max.y, Color);
        _Debug_DrawLine(Bounds.min.x, Bounds.max.y, Bounds.min.x, Bounds.max.y - ArmY, Color);
        _Debug_DrawLine(Bounds.max.x, Bounds.max.y, Bounds.max.x - ArmX, Bounds.max.y, Color);
        _Debug_DrawLine(Bounds.max.x, Bounds.max.y, Bounds.max.x, Bounds.max.y - ArmY, Color);

        ArmX *= 0.5f;
        ArmY *= 0.5f;
        _Debug_DrawLine(Bounds.center.x - ArmX, Bounds.center.y, Bounds.center.x + ArmX, Bounds.center.y, Color);
        _Debug_DrawLine(Bounds.center.x, Bounds.center.y - ArmY, Bounds.center.x, Bounds.center.y + ArmY, Color);
    }

    public void _Debug_DrawLine(float x1, float y1, float x2, float y2, Color Color)
    {
        Debug.DrawLine(new Vector3(x1, y1), new Vector3(x2, y2), Color);
    }


    /// <summary>
    /// Sets up empty lists and defaults before Start and before any ready callback.
    /// CameraController and MainCanvas must be assigned in the inspector, because GetComponent is
    /// called on both here.
    /// </summary>
    private void Awake()
    {
        m_CameraDirectDraw = null;
        m_NavigationModeControllers = new List<NavigationMode.IController>();
        m_CurrentNavigationModeIndex = -1;

        m_SpotTouchMePoints = new List<GameObject>();
        m_SpotControllers = new List<SpotController>();

        // The picture camera is the Camera on CameraController's object, and Update uses it for
        // the ray.
        m_PictureCamera = CameraController.GetComponent<Camera>();
        m_CurrentLanguage = PictureComposerData.Language.English;

        m_LastEnteredSpotController = null;
        m_EventTypesToFollow = EventTypeFlag.None;
        m_MainCanvasRect = MainCanvas.GetComponent<RectTransform>();

        m_IsRegionFilterFlag = true;
        m_CurrentRegionSpot = null;
        m_FilterSpotWithCurrentRegion = true;
    }

    /// <summary>
    /// Undoes the subscriptions made in Start.
    /// </summary>
    private void OnDestroy()
    {
        if (CameraController != null)
        {
            if (CameraController.PictureComposer != null)
            {
                CameraController.PictureComposer.OnReady -= PictureComposer_OnReady;
                CameraController.OnResolutionChanged -= CameraController_OnResolutionChanged;
            }
        }
        foreach (var Item in m_NavigationModeControllers)
            Item.OnQueryDone -= NavigationModeController_OnQueryDone;
    }

    private void Start()
    {
        TouchMeController.SetLanguage(m_CurrentLanguage);

        // The true argument includes inactive children. Every mode object is deactivated,
        // including unavailable ones, so only the one chosen later by
        // SwitchCurrentNavigationModeController becomes visible.
        foreach (NavigationMode.IController NavigationModeController in GetComponentsInChildren<MonoBehaviour>(true).OfType<NavigationMode.IController>())
        {
            (NavigationModeController as MonoBehaviour).gameObject.SetActive(false);
            if (NavigationModeController.IsAvailable)
                m_NavigationModeControllers.Add(NavigationModeController);
        }

        // Without a camera controller and its composer, no mode is initialized, no ready event
        // arrives, and so no mode is ever started.
        if (CameraController != null)
        {
            if (CameraController.PictureComposer != null)
            {
                m_CameraDirectDraw = CameraController.GetComponent<CameraDirectDraw>();
                if (m_CameraDirectDraw == null)
                    m_CameraDirectDraw = Camera.main.GetComponent<CameraDirectDraw>();

                // The ready and resolution handlers are attached before the modes are initialized.
                CameraController.PictureComposer.OnReady += PictureComposer_OnReady;
                CameraController.OnResolutionChanged += CameraController_OnResolutionChanged;
                foreach (NavigationMode.IController NavigationModeController in m_NavigationModeControllers)
                {
                    NavigationModeController.Initialize(this);
                    NavigationModeController.OnQueryDone += NavigationModeController_OnQueryDone;
                }
            }
        }
    }

    /// <summary>
    /// Creates one touch hint and one spot controller per spot, in spot order, in place of those of
    /// an earlier ready call. ActivateTouchMeSpotPoints relies on m_SpotTouchMePoints[i] matching
    /// spot i.
    /// </summary>
    private void PictureComposer_OnReady(PictureComposer Sender)
    {
        m_PictureComposer = Sender;
        // Hints and controllers from an earlier ready call are destroyed first, so a repeated
        // ready does not leave stale objects or break the index match with spots.
        foreach (GameObject Item in m_SpotTouchMePoints) Destroy(Item);
        foreach (SpotController Item in m_SpotControllers) Destroy(Item.gameObject);
        m_SpotTouchMePoints.Clear();
        m_SpotControllers.Clear();

        for (int Index = 0; Index < m_PictureComposer.Data.SpotCount; Index++)
        {
            PictureComposerData.Spot Spot = m_PictureComposer.Data.GetSpot(Index);

            // Hints are parented to the canvas and start hidden at the origin;
            // ActivateTouchMeSpotPoints positions them later.
            GameObject SpotPointGameObject = new GameObject($"Spot point {Index}");
            SpotPointGameObject.transform.parent = MainCanvas.transform;
            SpotPointGameObject.transform.position = Vector3.zero;
            TouchMeTarget Target = SpotPointGameObject.AddComponent<TouchMeTarget>();
            Target.TargetType = Spot.IsRegion ? TouchMeController.TargetType.Region : TouchMeController.TargetType.Spot;
            SpotPointGameObject.SetActive(false);
            m_SpotTouchMePoints.Add(SpotPointGameObject);

            // Placed under the composer's transform at the world centre of the spot area. The quad
            // is scaled to the world extent of the area: minimum (1,2) and maximum (4,6) give a
            // scale of (3,4,1).
            SpotController Controller = Instantiate(SpotControllerPrefab.gameObject, m_PictureComposer.transform).GetComponent<SpotController>();
            Controller.Spot = Spot;
            Vector3 MinimumPosition = m_PictureComposer.GetWorldPosition(Spot.Area.Minimum);
            Vector3 NewScale = m_PictureComposer.GetWorldPosition(Spot.Area.Maximum) - MinimumPosition;
            NewScale.z = 1;
            Vector3 CenterPosition = m_PictureComposer.GetWorldPosition(Spot.Area.Center);
            Controller.transform.position = CenterPosition;
            Controller.AreaQuad.localScale = NewScale;
            m_SpotControllers.Add(Controller);
        }

        // The first ready call selects the first mode; later calls keep the current mode and send
        // it QueryPlay again. With no modes, the method returns without starting anything.
        if (m_CurrentNavigationModeIndex < 0)
        {
            if (m_NavigationModeControllers.Count == 0) return;
            SwitchCurrentNavigationModeController(m_NavigationModeControllers.FirstOrDefault());
        }

        m_NavigationModeControllers[m_CurrentNavigationModeIndex].QueryPlay();
    }

    /// <summary>
    /// The current mode resets its resolution, and any mode other than sleep mode is asked to stop;
    /// a Stop from main mode then leads back to sleep mode through
    /// NavigationModeController_OnQueryDone.
    /// </summary>
    private void CameraController_OnResolutionChanged(PictureCameraController Sender)
    {
        if (m_CurrentNavigationModeIndex >= 0)
        {
            m_NavigationModeControllers[m_CurrentNavigationModeIndex].ResetResolution();
            if (!(CurrentNavigationModeController is SleepModeController))
                CurrentNavigationModeController.QueryStop();
        }
    }

    private void Update()
    {
        // A pointer over UI skips the whole frame, including OnAnyMouseEvent.
        if (EventSystem.current.IsPointerOverGameObject())
            return;

        for (int Index = 0; Index < Input.touchCount; Index++)
            if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(Index).fingerId))
                return;

        // The ray is needed on a left press when clicks are followed, and in every frame while
        // enter or leave is followed.
        bool Check = false;

        if ((Input.GetMouseButtonDown(0)) && ((m_EventTypesToFollow & EventTypeFlag.Click) == EventTypeFlag.Click))
        {
            Check = true;
        }

        if (((m_EventTypesToFollow & EventTypeFlag.Enter) == EventTypeFlag.Enter) || ((m_EventTypesToFollow & EventTypeFlag.Leave) == EventTypeFlag.Leave))
            Check = true;

        if (Check)
        {
            Ray TargetRay = m_PictureCamera.ScreenPointToRay(Input.mousePosition);
            SpotController GoodController = null;
            float SmallestArea = float.MaxValue;


            // RaycastAll returns every hit in no set order; the spot with the smallest area wins,
            // so a small spot inside a larger one is chosen. Areas of 0.25 and 2 pick the 0.25
            // spot, and on a tie the first one seen stays.
            foreach (RaycastHit Hit in Physics.RaycastAll(TargetRay))
            {
                SpotControllerSensor Sensor = Hit.transform.GetComponent<SpotControllerSensor>();
                if ((Sensor != null) && (Sensor.Owner != null) && IsAvailableSpot(Sensor.Owner.Spot))
                {
                    Bounds Bounds = Sensor.Owner.Spot.Area.Bounds;

                    bool ValidHit = true;
                    // With a mask array, the hit counts only if TestMaskArray passes at the hit's
                    // texture coordinate, using the arguments 3 and 128 as given. Unity fills
                    // textureCoord only for mesh colliders.
                    if (Sensor.Owner.Spot.IsMaskArrayAvailable)
                    {
                        ValidHit = false;
                        if (Sensor.Owner.Spot.TestMaskArray(Hit.textureCoord.x, Hit.textureCoord.y, 3, 128))
                            ValidHit = true;
                    }
                    if (ValidHit)
                    {
                        // The area comes from the spot's own bounds, not from the collider that
                        // was hit.
                        float SpotArea = Bounds.size.x * Bounds.size.y;
                        if (SpotArea < SmallestArea)
                        {
                            SmallestArea = SpotArea;
                            GoodController = Sensor.Owner;
                        }
                    }
                }
            }


            if (((EventTypesToFollow & EventTypeFlag.Enter) == EventTypeFlag.Enter) || ((EventTypesToFollow & EventTypeFlag.Leave) == EventTypeFlag.Leave))
            {
                if (GoodController != m_LastEnteredSpotController)
                {
                    // The last entered spot is updated before the events are raised, and the old
                    // spot's leave is raised before the new spot's enter.
                    SpotController TempController = m_LastEnteredSpotController;

                    m_LastEnteredSpotController = GoodController;

                    if (((EventTypesToFollow & EventTypeFlag.Leave) == EventTypeFlag.Leave) && (TempController != null))
                        TempController.RaiseLeaveEvent();

                    if (((EventTypesToFollow & EventTypeFlag.Enter) == EventTypeFlag.Enter) && (GoodController != null))
                        GoodController.RaiseEnterEvent();
                }
            }

            // A click is raised only in the frame of the left press and only when a spot was found
            // under the pointer.
            if (((m_EventTypesToFollow & EventTypeFlag.Click) == EventTypeFlag.Click) && (Input.GetMouseButtonDown(0)) && (GoodController != null))
                GoodController.RaiseClickEvent();
        }

        if ((!Input.mouseScrollDelta.Equals(Vector2.zero)) || (Input.GetMouseButtonDown(0)) || (Input.GetMouseButtonUp(0)) || (Input.touchCount > 0))
        {
            if (OnAnyMouseEvent != null)
                OnAnyMouseEvent();
        }
    }
    #endregion
}
