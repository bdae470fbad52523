/*
 * Runs the interactive navigation mode as a MonoBehaviour that implements the navigation mode
 * controller interface. Initialize must run first, because QueryPlay reads the stored player
 * controller and then starts AnimationCoroutine. AnimationCoroutine is a step machine over three
 * levels (home, region and detail). It drives camera zooms, the spot text panel, spot hover and
 * click events, the timed slideshow of old pictures and movies, and a sleep countdown shown after
 * idle time. QueryPause and QueryStop only set m_CurrentQuery, which every wait loop and zoom
 * checks. The coroutine then unwinds, clears its state and raises OnQueryDone with the query, or
 * with Stop when it ended on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using UnityEngine.Networking;
using UnityEngine.UI;

public class MainModeController : MonoBehaviour, PlayerController.NavigationMode.IController
{
  //===========================================================================

  const float c_OldPictureDisplayDuration = 10.0F;
  /// <summary>
  /// Idle seconds before a level's wait loop gives up and the sleep warning appears. The same span
  /// bounds how long the big old-picture panel stays open.
  /// </summary>
  const float c_DelayBeforeAutoQuit = 120.0F;
  const bool c_Level1_FilterOnCurrentRegion = false;
  const bool c_Level2_FilterOnCurrentRegion = false;
  const bool c_ForWebGL = false;
  const bool c_ForKiosk = false;
  const bool c_ForStandalone = true;
  const bool c_ShowTargetSpot = false;
  const bool c_ShowSpotTooltip = true;
  const bool c_UseIMaskOnClick = true;
  const bool c_UseBMaskOnHover = true;

  public bool IsAvailable;

  public Canvas ModeCanvas;
  public Canvas HomeFilterPanel;
  public Canvas TextAreaPanel;
  /// <summary>
  /// Four layout anchors for the text panel. MoveWindow and DragWindow index them modulo 4: 0 is
  /// right-top, 1 is right-bottom, 2 is left-bottom and 3 is left-top, judging from DragWindow's
  /// quadrant test.
  /// </summary>
  public Canvas[] TextAreaPositions;
  public Text TitleContent;
  public Text TextAreaContent;
  public ScrollRect TextAreaScroller;
  public Scrollbar TextAreaScrollbar;
  /// <summary>
  /// Entries 1 to 4 are shown or hidden by PrepareTextAreaPanel, one for each navigation direction
  /// cast from 0 to 3.
  /// </summary>
  public Button[] ActionButtons;
  public Button ExitApplicationButton;
  /// <summary>
  /// One set per language, indexed by the language's integer value.
  /// </summary>
  public ButtonSet[] LanguageButtonSets;
  /// <summary>
  /// Parallel to c_Themes: set i is selected when the flag c_Themes[i] is fully contained in the
  /// current theme.
  /// </summary>
  public ButtonSet[] ThemeButtonSets;
  public Button PreviousTextButton;
  public Button NextTextButton;
  public Button[] PreviousPictureButtons;
  public Button[] NextPictureButtons;
  public Image OldPicturePanel;
  public Image OldPictureImage;
  public RawImage OldMovieRawImage;
  public Canvas SpotTooltipPanel;
  public Image SpotTooltipBackground;
  public Text SpotTooltipContent;
  public Color SelectedFilterColor;
  public Color UnselectedFilterColor;
  public Image MoveWindowButtonImage;
  /// <summary>
  /// Four sprites. The button always shows the sprite of the position MoveWindow would go to next,
  /// that is (index + 1) % 4.
  /// </summary>
  public Sprite[] MoveWindowSprites;
  public Canvas SleepModeWarningPanel;
  public Image AbortSleepButtonImage;
  public Text ReturnSleepCounterText;
  public Canvas OldPictureBigPanel;
  public Image OldPictureBigImage;
  public RawImage OldMovieBigRawImage;
  public Text OldPictureBigText;
  /// <summary>
  /// Tinted with the current spot's region MainColor while each image keeps its own alpha.
  /// </summary>
  public Image[] ImagesForCurrentRegion;
  /// <summary>
  /// Each entry's Texts array is indexed by language, so it needs one string per language value.
  /// </summary>
  public TooltipTextForUIButton[] TooltipContentsForButtons;
  public float BreakDurationOnCurrentSpot = 2.0F;
  public float ZoomOutDuration = 0.5F;
  public float ZoomInDuration = 1.5F;
  public float SlipDuration = 0.75F;
  public float BoundsFadeOutDuration = 1.5F;

  PlayerController m_PlayerController;
  /// <summary>
  /// Undefined while running normally, or Pause or Stop once a query is pending. Every loop in the
  /// animation coroutine stops as soon as it differs from Undefined.
  /// </summary>
  PlayerController.NavigationMode.Query m_CurrentQuery;
  /// <summary>
  /// Not null while the mode runs. QueryPlay refuses to start a second run, and QueryPause and
  /// QueryStop refuse when no run is active.
  /// </summary>
  Coroutine m_AnimationCoroutine;
  /// <summary>
  /// Raised by GotoHome or GotoDirection to end the region or detail wait loop. It is read together
  /// with m_NextSpot.
  /// </summary>
  bool m_SpotToQuit;
  PictureComposerData.Language m_CurrentLanguage;
  ThemeFlag m_CurrentThemeFlag;
  /// <summary>
  /// Titles per language and per text page. SetCurrentSpotData trims or pads them to the same
  /// length as the matching m_CurrentSpotText entry.
  /// </summary>
  string[][] m_CurrentSpotTitle;
  string[][] m_CurrentSpotText;
  PictureComposerData.SpotOldPicture m_CurrentSpotOldPictures;
  PictureComposerData.Spot m_CurrentSpot;
  /// <summary>
  /// Destination picked by GotoDirection. Null together with m_SpotToQuit means going up one level.
  /// </summary>
  PictureComposerData.Spot m_NextSpot;
  int m_CurrentSpotTextIndex;
  /// <summary>
  /// Largest page count across all languages, so DisplayNextText can step past the current
  /// language's last page; RefreshSpotTexts clamps the index again.
  /// </summary>
  int m_CurrentSpotTextCount;
  /// <summary>
  /// One index over movies first, then pictures. For example, with 2 movies and 3 pictures, index 3
  /// selects Data[3 - 2], which is Data[1].
  /// </summary>
  int m_CurrentSpotOldPictureIndex;
  Coroutine m_OldPictureCoroutine;
  int m_TextAreaPanelPositionIndex;
  bool m_AbortAutoQuit;
  bool m_CloseOverPanel;
  bool m_MustShowOldPicturePanel;
  /// <summary>
  /// Background alpha set in the inspector, captured in Awake and used as the end value of the
  /// tooltip fade.
  /// </summary>
  float m_SpotTooltipDefaultAlpha;
  Coroutine m_SpotTooltipFadeInCoroutine;
  Animation[][] m_LanguageButtonAnimations;
  Animation[][] m_ThemeButtonAnimations;
  Coroutine m_LoadPictureCoroutine;
  /// <summary>
  /// False while a picture or movie refresh is in progress. OldPictureCoroutine waits for it before
  /// starting its timer.
  /// </summary>
  bool m_RefreshOldThingIsDone;
  /// <summary>
  /// True only while a region or detail level waits for input. LoadPicture holds any download until
  /// then.
  /// </summary>
  bool m_ReadyToLoadPicture;
  /// <summary>
  /// Offset from the panel's position to the pointer's world point when a drag starts, so the panel
  /// keeps its place under the pointer instead of jumping to it.
  /// </summary>
  Vector3 m_DragOffset;
  RectTransform m_TextAreaPanelRect;
  RectTransform[] m_TextAreaPositionRect;

  /// <summary>
  /// Cached once computed; it stays null if computing it threw, so the next read tries again.
  /// </summary>
  static string s_MovieStreamedAssetUrl = null;
  const string c_InEditor_MovieStreamedAssetUrl = "file://E:/Unity/_Dortevex/_assets/movies/";
  /// <summary>
  /// Base location for streamed movie files. Inside the editor it is a fixed constant; in a build
  /// it is the data folder plus the movie subfolder.
  /// </summary>
  public static string MovieStreamedAssetUrl
  {
    get
    {
      if (s_MovieStreamedAssetUrl == null)
      {
        if (Application.isEditor)
        {
          s_MovieStreamedAssetUrl = MainModeController.c_InEditor_MovieStreamedAssetUrl;
        }
        else
        {
          try
          {
            s_MovieStreamedAssetUrl = Path.Combine(Application.dataPath, "_assets/movies");
            // Callers append file names with plain string concatenation, so the base must end with
            // a slash.
            if (!string.IsNullOrEmpty(s_MovieStreamedAssetUrl) && s_MovieStreamedAssetUrl.EndsWith("/") == false)
            {
              s_MovieStreamedAssetUrl += "/";
            }
            Debug.LogFormat("GetMovieStreamedAssetUrl external function returns {0}", s_MovieStreamedAssetUrl);
          }
          catch (Exception Exception)
          {
            // On failure the field stays null, and callers then concatenate onto null, which C#
            // treats as an empty string.
            Debug.LogErrorFormat("Can't execute GetMovieStreamedAssetUrl external function : {0}", Exception.Message);
          }
        }
      }
      return s_MovieStreamedAssetUrl;
    }
  }

  static string s_PictureStreamedAssetUrl = null;
  const string c_InEditor_PictureStreamedAssetUrl = "file://E:/Unity/_Dortevex/_assets/pictures/";
  /// <summary>
  /// Base location for streamed picture files, built the same way as MovieStreamedAssetUrl and
  /// cached in the same way.
  /// </summary>
  public static string PictureStreamedAssetUrl
  {
    get
    {
      if (s_PictureStreamedAssetUrl == null)
      {
        if (Application.isEditor)
        {
          s_PictureStreamedAssetUrl = MainModeController.c_InEditor_PictureStreamedAssetUrl;
        }
        else
        {
          try
          {
            s_PictureStreamedAssetUrl = Path.Combine(Application.dataPath, "_assets/pictures");
            // A trailing slash is needed because SpriteUrl values are appended directly to this
            // base.
            if (!string.IsNullOrEmpty(s_PictureStreamedAssetUrl) && s_PictureStreamedAssetUrl.EndsWith("/") == false)
            {
              s_PictureStreamedAssetUrl += "/";
            }
            Debug.LogFormat("GetPictureStreamedAssetUrl external function returns {0}", s_PictureStreamedAssetUrl);
          }
          catch (Exception Exception)
          {
            Debug.LogErrorFormat("Can't execute GetPictureStreamedAssetUrl external function : {0}", Exception.Message);
          }
        }
      }
      return s_PictureStreamedAssetUrl;
    }
  }

  /// <summary>
  /// Mode names indexed by language value.
  /// </summary>
  static readonly string[] c_ModeNames = new string[]
  {
    "Interactive mode",
    "Mode interactif"
  };

  [Serializable]
  [Flags]
  public enum ThemeFlag
  {
    None = 0,
    Historical = 1,
    Artistic = 2,
    All = (Historical | Artistic)
  };

  /// <summary>
  /// Maps each ThemeButtonSets index to its flag; the order must match the inspector order of the
  /// sets.
  /// </summary>
  static readonly ThemeFlag[] c_Themes = new ThemeFlag[]
  {
    ThemeFlag.Historical,
    ThemeFlag.Artistic
  };

  [Serializable]
  public class ButtonSet
  {
    [SerializeField]
    public Button[] Items;
  }

  [Serializable]
  public class TooltipTextForUIButton
  {
    [SerializeField]
    public Text Tooltip;
    [SerializeField]
    public string[] Texts;
  }

  /// <summary>
  /// A boxed float. Iterators cannot take ref parameters, so lambdas and PopupOverPanel share and
  /// push the idle deadline through this reference.
  /// </summary>
  public class FloatVar
  {
    public float Value;
  }

  #region IController implement

  /// <summary>
  /// <see cref="PlayerController.NavigationMode.IController.IsAvailable"/>
  /// </summary>
  bool PlayerController.NavigationMode.IController.IsAvailable
  {
    get { return this.IsAvailable; }
  }

  /// <summary>
  /// <see cref="PlayerController.NavigationMode.IController.GetModeName(PictureComposerData.Language)"/>
  /// </summary>
  public string GetModeName(PictureComposerData.Language Language)
  {
    // A language value past the end of c_ModeNames falls back to entry 0.
    int Index = (int)Language;
    if (Index >= MainModeController.c_ModeNames.Length)
    {
      return MainModeController.c_ModeNames[0];
    }
    return MainModeController.c_ModeNames[Index];
  }

  /// <summary>
  /// <see cref="PlayerController.NavigationMode.IController.Initialize(PlayerController)"/>
  /// </summary>
  public bool Initialize(PlayerController PlayerController)
  {
    // Binding is one-time: a second call leaves the first player controller in place and returns
    // false.
    if (m_PlayerController != null)
    {
      return false;
    }
    m_PlayerController = PlayerController;
    m_CurrentQuery = global::PlayerController.NavigationMode.Query.Undefined;
    return true;
  }

  /// <summary>
  /// <see cref="PlayerController.NavigationMode.IController.ResetResolution"/>
  /// </summary>
  public void ResetResolution()
  {
    // Stopping the coroutine skips its cleanup and its OnQueryDone. StopAnimationCoroutine also
    // clears any pending query, so the QueryPlay below passes its guard and restarts from a zoom
    // reset.
    StopAnimationCoroutine();
    OldPictureBigPanel.gameObject.SetActive(false);
    m_MustShowOldPicturePanel = false;
    QueryPlay();
  }
  
  /// <summary>
  /// <see cref="PlayerController.NavigationMode.IController.QueryPlay"/>
  /// </summary>
  public bool QueryPlay()
  {
    // Refuses while a query is pending, while a run is active, or when the camera or picture
    // composer is missing.
    if (m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined || m_AnimationCoroutine != null ||
        m_PlayerController.CameraController == null || m_PlayerController.CameraController.PictureComposer == null)
    {
      return false;
    }
    // Forces the backing field to differ from the player's language. The setter on the next line
    // only acts on a change, so this guarantees the buttons, texts and tooltips get refreshed.
    m_CurrentLanguage = (PictureComposerData.Language)(((int)m_PlayerController.CurrentLanguage + 1) % (Enum.GetValues(typeof(PictureComposerData.Language)).Length));
    this.CurrentLanguage = m_PlayerController.CurrentLanguage;

    // REM : Default mask for animation
    this.CurrentTheme = ThemeFlag.All;
    // The coroutine is started before OnQueryDone reports Play, so a handler already sees the run
    // as active.
    m_AnimationCoroutine = StartCoroutine(this.AnimationCoroutine(m_PlayerController.CameraController.PictureComposer));
    m_PlayerController.PictureComposer.gameObject.SetActive(true);
    if (this.OnQueryDone != null)
    {
      this.OnQueryDone(this, PlayerController.NavigationMode.Query.Play);
    }
    return true;
  }

  /// <summary>
  /// <see cref="PlayerController.NavigationMode.IController.QueryPause"/>
  /// </summary>
  public bool QueryPause()
  {
    // Only records the request. The coroutine notices it at its next check, unwinds and reports
    // Pause through OnQueryDone; a later QueryPlay starts over from the zoom reset.
    if (m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined || m_AnimationCoroutine == null)
    {
      return false;
    }
    m_CurrentQuery = PlayerController.NavigationMode.Query.Pause;
    return true;
  }

  /// <summary>
  /// <see cref="PlayerController.NavigationMode.IController.QueryStop"/>
  /// </summary>
  public bool QueryStop()
  {
    // Only records the request. The running coroutine ends at its next check and reports Stop
    // through OnQueryDone.
    if (m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined || m_AnimationCoroutine == null)
    {
      return false;
    }
    m_CurrentQuery = PlayerController.NavigationMode.Query.Stop;
    return true;
  }

  /// <summary>
  /// <see cref="PlayerController.NavigationMode.IController.OnQueryDone"/>
  /// </summary>
  public event PlayerController.NavigationMode.OnQueryDoneMethod OnQueryDone;

  #endregion

  /// <summary>
  /// Get or set current language.
  /// </summary>
  public PictureComposerData.Language CurrentLanguage
  {
    get { return m_CurrentLanguage; }
    set
    {
      // Assigning the same language does nothing at all, including no text refresh.
      if (value != m_CurrentLanguage)
      {
        m_CurrentLanguage = value;
        for (int ButtonSetIndex = 0; ButtonSetIndex < LanguageButtonSets.Length; ButtonSetIndex++)
        {
          // Only the set whose index equals the language gets the selected color, with its flag
          // animations enabled and shown; all other sets are dimmed and hidden.
          bool Selected = ButtonSetIndex == (int)m_CurrentLanguage;
          Color TargetColor = Selected ? SelectedFilterColor : UnselectedFilterColor;
          foreach (Button ButtonItem in LanguageButtonSets[ButtonSetIndex].Items)
          {
            ButtonItem.GetComponent<Image>().color = TargetColor;
          }
          foreach (Animation FlagAnimation in m_LanguageButtonAnimations[ButtonSetIndex])
          {
            FlagAnimation.enabled = Selected;
            FlagAnimation.gameObject.SetActive(Selected);
          }
        }
        // Titles and texts are stored for every language, so changing language needs no reload;
        // the page index is kept and clamped to the new language's page count.
        RefreshSpotTexts();
        foreach (TooltipTextForUIButton TooltipContent in TooltipContentsForButtons)
        {
          TooltipContent.Tooltip.text = TooltipContent.Texts[(int)m_CurrentLanguage];
        }
      }
    }
  }

  /// <summary>
  /// Get or set current theme.
  /// </summary>
  public ThemeFlag CurrentTheme
  {
    get { return m_CurrentThemeFlag; }
    set
    {
      if (value != m_CurrentThemeFlag)
      {
        m_CurrentThemeFlag = value;
        for (int ButtonSetIndex = 0; ButtonSetIndex < ThemeButtonSets.Length; ButtonSetIndex++)
        {
          ThemeFlag ThemeFlag = MainModeController.c_Themes[ButtonSetIndex];
          // A set counts as selected when every bit of its flag is present. With All, both sets
          // light up; with None, neither does.
          bool Selected = (m_CurrentThemeFlag & ThemeFlag) == ThemeFlag;
          Color TargetColor = Selected ? SelectedFilterColor : UnselectedFilterColor;
          foreach (Button ButtonItem in ThemeButtonSets[ButtonSetIndex].Items)
          {
            ButtonItem.GetComponent<Image>().color = TargetColor;
          }
          foreach (Animation FlagAnimation in m_ThemeButtonAnimations[ButtonSetIndex])
          {
            FlagAnimation.enabled = Selected;
            FlagAnimation.gameObject.SetActive(Selected);
          }
        }
      }
    }
  }

  #region Navigation actions
  public void GotoHome()
  {
    // A null destination with m_SpotToQuit set means going up one level. From region level this
    // resets the zoom to home; from detail level it returns to the current region.
    m_NextSpot = null;
    m_SpotToQuit = true;
  }

  public void GotoDirection(PictureComposerData.Direction Direction)
  {
    // Picks the first neighbour in that direction that the player controller reports as available.
    // If there is none, the result is null and the effect is the same as GotoHome. m_CurrentSpot
    // must not be null here.
    m_NextSpot = m_CurrentSpot.GetNearestSpots(Direction).FirstOrDefault(Item => m_PlayerController.IsAvailableSpot(Item));
    m_SpotToQuit = true;
  }

  public void DisplayPreviousText()
  {
    if (m_CurrentSpot != null)
    {
      // Stops at the first page rather than wrapping around.
      if (m_CurrentSpotTextIndex > 0)
      {
        m_CurrentSpotTextIndex -= 1;
        RefreshSpotTexts();
      }
    }
  }

  public void DisplayNextText()
  {
    if (m_CurrentSpot != null)
    {
      // Stops at m_CurrentSpotTextCount - 1, which is the page count of the longest language.
      if (m_CurrentSpotTextIndex < (m_CurrentSpotTextCount - 1))
      {
        m_CurrentSpotTextIndex += 1;
        RefreshSpotTexts();
      }
    }
  }

  public void DisplayPreviousPicture()
  {
    if (m_CurrentSpot != null && m_CurrentSpotOldPictures != null)
    {
      int ValuesCount = m_CurrentSpotOldPictures.MovieData.Length + m_CurrentSpotOldPictures.Data.Length;
      // Adding ValuesCount before subtracting keeps the modulo non-negative. For example, with 5
      // items, index 0 becomes (0 + 5 - 1) % 5 = 4.
      m_CurrentSpotOldPictureIndex = (m_CurrentSpotOldPictureIndex + ValuesCount - 1) % ValuesCount;
      if (m_MustShowOldPicturePanel == false)
      {
        RefreshSpotOldPicture();
        // Restarting the slideshow coroutine gives the item picked by hand a full display period
        // before the next automatic advance.
        if (m_OldPictureCoroutine != null)
        {
          StopCoroutine(m_OldPictureCoroutine);
          m_OldPictureCoroutine = StartCoroutine(this.OldPictureCoroutine());
        }
      }
      else
      {
        // While the big panel is open, the new item loads into the big targets and the slideshow
        // timer is left alone.
        RefreshSpotOldPicture(true);
      }
    }
  }

  public void DisplayNextPicture()
  {
    if (m_CurrentSpot != null && m_CurrentSpotOldPictures != null)
    {
      int ValuesCount = m_CurrentSpotOldPictures.MovieData.Length + m_CurrentSpotOldPictures.Data.Length;
      // Wraps forward: with 5 items, index 4 becomes 0.
      m_CurrentSpotOldPictureIndex = (m_CurrentSpotOldPictureIndex + 1) % ValuesCount;
      if (m_MustShowOldPicturePanel == false)
      {
        RefreshSpotOldPicture();
        if (m_OldPictureCoroutine != null)
        {
          StopCoroutine(m_OldPictureCoroutine);
          m_OldPictureCoroutine = StartCoroutine(this.OldPictureCoroutine());
        }
      }
      else
      {
        RefreshSpotOldPicture(true);
      }
    }
  }

  /// <summary>
  /// Cycles the text panel through the four anchor layouts in order 0, 1, 2, 3, 0. It copies
  /// anchors, pivot and local position from the target canvas, and caches the RectTransforms on
  /// first use.
  /// </summary>
  public void MoveWindow()
  {
    if (m_TextAreaPanelRect == null)
    {
      m_TextAreaPanelRect = this.TextAreaPanel.GetComponent<RectTransform>();
    }
    if (m_TextAreaPositionRect == null)
    {
      m_TextAreaPositionRect = this.TextAreaPositions.Select(Item => Item.GetComponent<RectTransform>()).ToArray();
    }
    // The index is incremented before the modulo is taken, so a stored 3 becomes 0.
    m_TextAreaPanelPositionIndex = (++m_TextAreaPanelPositionIndex) % 4;
    m_TextAreaPanelRect.anchorMin = m_TextAreaPositionRect[m_TextAreaPanelPositionIndex].anchorMin;
    m_TextAreaPanelRect.anchorMax = m_TextAreaPositionRect[m_TextAreaPanelPositionIndex].anchorMax;
    m_TextAreaPanelRect.pivot = m_TextAreaPositionRect[m_TextAreaPanelPositionIndex].pivot;
    this.TextAreaPanel.transform.localPosition = this.TextAreaPositions[m_TextAreaPanelPositionIndex].transform.localPosition;
    MoveWindowButtonImage.sprite = MoveWindowSprites[(m_TextAreaPanelPositionIndex + 1) % 4];
  }

  public void BeginDragWindow(PointerEventData EventData)
  {
    if (m_TextAreaPanelRect == null)
    {
      m_TextAreaPanelRect = this.TextAreaPanel.GetComponent<RectTransform>();
    }
    Vector3 TargetPosition;
    RectTransformUtility.ScreenPointToWorldPointInRectangle(
      m_TextAreaPanelRect, Input.mousePosition, m_PlayerController.UICamera, out TargetPosition);
    // Uses the raw pointer position, so the offset matches the first world point DragWindow
    // computes.
    m_DragOffset = TargetPosition - this.TextAreaPanel.transform.position;
  }

  public void DragWindow(PointerEventData EventData)
  {
    if (m_TextAreaPanelRect == null)
    {
      m_TextAreaPanelRect = this.TextAreaPanel.GetComponent<RectTransform>();
    }
    // Clamping the pointer to the screen keeps the dragged panel from following the pointer off
    // screen.
    Vector3 ScreenPosition = new Vector3(
      Mathf.Clamp(Input.mousePosition.x, 0.0F, Screen.width),
      Mathf.Clamp(Input.mousePosition.y, 0.0F, Screen.height),
      0.0F);
    Vector3 TargetPosition;
    RectTransformUtility.ScreenPointToWorldPointInRectangle(
      m_TextAreaPanelRect, ScreenPosition, m_PlayerController.UICamera, out TargetPosition);
    // Subtracting the start offset moves the panel by the pointer's motion instead of snapping its
    // pivot to the pointer.
    TargetPosition -= m_DragOffset;
    this.TextAreaPanel.transform.position = TargetPosition;
    m_TextAreaPanelRect.ForceUpdateRectTransforms();
    // The panel keeps its free position, and only the index changes to the quadrant under the
    // pointer. A later MoveWindow therefore continues from the nearest corner, and the button
    // sprite shows the next position.
    int PositionIndex = m_TextAreaPanelPositionIndex;
    if (Input.mousePosition.x < Screen.width * 0.5F)
    {
      if (Input.mousePosition.y < Screen.height * 0.5F)
      {
        PositionIndex = 2;
      }
      else
      {
        PositionIndex = 3;
      }
    }
    else
    {
      if (Input.mousePosition.y < Screen.height * 0.5F)
      {
        PositionIndex = 1;
      }
      else
      {
        PositionIndex = 0;
      }
    }
    if (PositionIndex != m_TextAreaPanelPositionIndex)
    {
      m_TextAreaPanelPositionIndex = PositionIndex;
      MoveWindowButtonImage.sprite = MoveWindowSprites[(m_TextAreaPanelPositionIndex + 1) % 4];
    }
  }

  public void AbortAutoQuit()
  {
    // Polled by the sleep countdown in AnimationCoroutine.
    m_AbortAutoQuit = true;
  }

  public void CloseOverPanel()
  {
    // Polled by PopupOverPanel. It also tells the level loop whether the panel closed by request
    // or by timeout or query.
    m_CloseOverPanel = true;
  }
  #endregion

  public void ShowOldPictureInBigPanel()
  {
    if (m_CurrentSpot != null && m_CurrentSpotOldPictures != null)
    {
      // Movies start a new player on the big raw image, while pictures reuse the sprite already
      // loaded into the small image, so no second download happens.
      if (m_CurrentSpotOldPictureIndex < m_CurrentSpotOldPictures.MovieData.Length)
      {
        OldPictureBigText.text = m_CurrentSpotOldPictures.MovieData[m_CurrentSpotOldPictureIndex].LegendTexts[(int)m_CurrentLanguage];
        OldPictureBigImage.gameObject.SetActive(false);
        PlayOldMovie(InBig:true);
      }
      else
      {
        OldPictureBigText.text = m_CurrentSpotOldPictures.Data[m_CurrentSpotOldPictureIndex- m_CurrentSpotOldPictures.MovieData.Length].LegendTexts[(int)m_CurrentLanguage];
        OldMovieBigRawImage.gameObject.SetActive(false);
        OldPictureBigImage.gameObject.SetActive(true);
        OldPictureBigImage.sprite = OldPictureImage.sprite;
      }
      // The running level loop sees this flag and opens the big panel; OldPictureCoroutine also
      // stops advancing while it is set.
      m_MustShowOldPicturePanel = true;
    }
  }

  void SetCurrentSpot(PictureComposerData.Spot Spot)
  {
    // Any movie belonging to the previous spot is stopped before the spot changes.
    StopOldMovie();
    m_CurrentSpot = Spot;
    // A region matches when the spot's identifier equals the region's spot identifier, or starts
    // with it followed by a dot. For example, region "a" matches "a" and "a.b" but not "ab".
    // Without a match, or for a null spot, the first region is used.
    PictureComposerData.RegionData FoundRegion = 
      m_CurrentSpot == null ? null :  m_PlayerController.PictureComposer.Data.Regions.FirstOrDefault(
        Item => m_CurrentSpot.Identifier.Equals(Item.SpotIdentifier) || m_CurrentSpot.Identifier.StartsWith(Item.SpotIdentifier + "."));
    if (FoundRegion == null)
    {
      FoundRegion = m_PlayerController.PictureComposer.Data.Regions.FirstOrDefault();
    }
    foreach (Image Item in ImagesForCurrentRegion)
    {
      // Only the RGB values come from the region; each image keeps its own alpha.
      Color FinalColor = FoundRegion.MainColor;
      FinalColor.a = Item.color.a;
      Item.color = FinalColor;
    }
  }

  bool StopAnimationCoroutine()
  {
    // Returns false when nothing is running, so it is harmless to call from OnDestroy.
    if (m_AnimationCoroutine == null)
    {
      return false;
    }
    StopCoroutine(m_AnimationCoroutine);
    m_AnimationCoroutine = null;
    // The stopped coroutine can no longer report a pending query, so it is dropped.
    m_CurrentQuery = PlayerController.NavigationMode.Query.Undefined;
    return true;
  }

  /// <summary>
  /// Shows the panel until CloseOverPanel is called, a query arrives, or the idle delay passes.
  /// EndTime is the caller's own deadline object, so a timeout here also ends the caller's wait
  /// loop.
  /// </summary>
  System.Collections.IEnumerator PopupOverPanel(Canvas OverPanel, FloatVar EndTime)
  {
    // Cleared first, so only a close request made during this popup counts.
    m_CloseOverPanel = false;
    OverPanel.gameObject.SetActive(true);
    EndTime.Value = Time.time + c_DelayBeforeAutoQuit;
    while (m_CloseOverPanel == false && m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined && Time.time < EndTime.Value)
    {
      yield return null;
    }
    OverPanel.gameObject.SetActive(false);
  }

  #region Animations

  /// <summary>
  /// Zooms out to the whole picture, with the home filter panel hidden during the move and shown at
  /// the end.
  /// </summary>
  System.Collections.IEnumerator AnimateZoomReset()
  {
    HomeFilterPanel.gameObject.SetActive(false);
    TextAreaPanel.gameObject.SetActive(false);
    m_PlayerController.DesactivateTouchMeSpotPoints();
    var CameraController = m_PlayerController.CameraController;
    Vector3 StartPosition = CameraController.transform.position;
    // Framing moves the camera immediately; the resulting position is kept as the target and the
    // camera is then put back so the zoom can animate toward it.
    CameraController.FrameWholePicture();
    Vector3 EndPosition = CameraController.transform.position;
    CameraController.transform.position = StartPosition;
    yield return this.AnimateZoom(StartPosition, EndPosition, ZoomOutDuration);
    HomeFilterPanel.gameObject.SetActive(true);
    TextAreaPanel.gameObject.SetActive(false);
  }

  /// <summary>
  /// Builds a list of camera waypoints and animates through them in turn. The optional midpoint
  /// lies halfway to the whole-picture view, the spot framing comes next, and the optional slipped
  /// view is framed on doubled bounds. The text panel is shown only when the whole path ran without
  /// a query.
  /// </summary>
  System.Collections.IEnumerator AnimateZoomTo(PictureComposerData.Spot TargetedSpot, bool UseIntermediateView, bool TerminateWithSlippedView)
  {
    HomeFilterPanel.gameObject.SetActive(false);
    TextAreaPanel.gameObject.SetActive(false);
    m_PlayerController.DesactivateTouchMeSpotPoints();
    var CameraController = m_PlayerController.CameraController;
    Vector3 StartPosition = CameraController.transform.position;
    List<Vector3> PositionsToReach = new List<Vector3>();
    List<float> Durations = new List<float>();
    if (UseIntermediateView)
    {
      CameraController.FrameWholePicture();
      // The intermediate view is the midpoint between the start position and the whole-picture
      // view, reached in ZoomOutDuration.
      PositionsToReach.Add((StartPosition + CameraController.transform.position) * 0.5F);
      Durations.Add(ZoomOutDuration);
    }
    CameraController.FrameSpot(TargetedSpot, false);
    PositionsToReach.Add(CameraController.transform.position);
    Durations.Add(ZoomInDuration);
    if (TerminateWithSlippedView)
    {
      var TargetedBounds = TargetedSpot.Area.Bounds;
      // A spot wider than the viewport ratio is extended vertically, otherwise horizontally. The
      // bounds grow by their own size on one side, so the spot lands in one half of the framed
      // view.
      if (TargetedSpot.Area.Size.x / TargetedSpot.Area.Size.y > CameraController.ViewportRatio)
      {
        // For example, bounds spanning y 0.2 to 0.3 with center 0.25 below 0.5 get max.y 0.3 + 0.1
        // = 0.4; the extra space lies toward the picture's center.
        if (TargetedSpot.Area.Center.y < 0.5F)
        {
          var BoundsMax = TargetedBounds.max;
          BoundsMax.y += TargetedBounds.size.y;
          TargetedBounds.max = BoundsMax;
        }
        else
        {
          var BoundsMin = TargetedBounds.min;
          BoundsMin.y -= TargetedBounds.size.y;
          TargetedBounds.min = BoundsMin;
        }
      }
      else
      {
        if (TargetedSpot.Area.Center.x < 0.5F)
        {
          var BoundsMax = TargetedBounds.max;
          BoundsMax.x += TargetedBounds.size.x;
          TargetedBounds.max = BoundsMax;
        }
        else
        {
          var BoundsMin = TargetedBounds.min;
          BoundsMin.x -= TargetedBounds.size.x;
          TargetedBounds.min = BoundsMin;
        }
      }
      CameraController.FrameBounds(TargetedBounds);
      PositionsToReach.Add(CameraController.transform.position);
      Durations.Add(SlipDuration);
    }
    // All waypoints were computed by moving the camera, so it is put back before the animation
    // starts.
    CameraController.transform.position = StartPosition;
    for (int Step = 0; Step < PositionsToReach.Count; Step++)
    {
      // Each step starts from wherever the camera actually is. A query ends the sequence without
      // moving on to the next waypoint.
      yield return this.AnimateZoom(CameraController.transform.position, PositionsToReach[Step], Durations[Step]);
      if (m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined)
      {
        break;
      }
    }
    if (m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined)
    {
      HomeFilterPanel.gameObject.SetActive(false);
      TextAreaPanel.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Moves the camera by Lerp over the elapsed fraction of Duration. The loop ends when the camera
  /// is within 0.01 units of the end point or when a query arrives. Once time runs out, InverseLerp
  /// clamps to 1, the camera sits on the end point, and the next pass stops the loop.
  /// </summary>
  System.Collections.IEnumerator AnimateZoom(Vector3 StartPosition, Vector3 EndPosition, float Duration)
  {
    m_PlayerController.DesactivateTouchMeSpotPoints();
    var CameraController = m_PlayerController.CameraController;
    Transform CameraSource = CameraController.transform;
    Vector3 CurrentTarget = EndPosition;
    float StartTime = Time.time;
    float EndTime = StartTime + Duration;
    while(StartTime <= EndTime)
    {
      if ((CurrentTarget - CameraSource.position).magnitude < 0.01F)
      {
        break;
      }
      CameraSource.position = Vector3.Lerp(StartPosition, EndPosition, Mathf.InverseLerp(StartTime, EndTime, Time.time));
      yield return null;
      if (m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined)
      {
        break;
      }
    }
    // Snaps exactly to the end point only when not interrupted, so a paused or stopped zoom leaves
    // the camera where it was.
    if (m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined)
    {
      CameraSource.position = EndPosition;
    }
  }

  /// <summary>
  /// Waits Duration seconds, or less if a query arrives first.
  /// </summary>
  System.Collections.IEnumerator WaitDelay(float Duration)
  {
    float StartTime = Time.time;
    float EndTime = StartTime + Duration;
    while (Time.time <= EndTime && m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined)
    {
      yield return null;
    }
  }
  #endregion

  /// <summary>
  /// Converts the canvas's four world corners through the player controller to UI positions and
  /// returns the width and height of their bounding box, with z left at 0.
  /// </summary>
  Vector3 ComputeUISizeFromCanvas(Canvas Canvas)
  {
    var Rect = Canvas.GetComponent<RectTransform>();
    Vector3[] Coners = new Vector3[]
    {
      Vector3.zero,
      Vector3.zero,
      Vector3.zero,
      Vector3.zero,
    };
    Rect.GetWorldCorners(Coners);
    Vector3 Min = new Vector3(float.MaxValue, float.MaxValue, 0.0F);
    Vector3 Max = new Vector3(float.MinValue, float.MinValue, 0.0F);
    foreach (Vector3 Corner in Coners.Select(Edge => m_PlayerController.GetWorldPointToUIPosition(Edge)))
    {
      if (Corner.x < Min.x)
      {
        Min.x = Corner.x;
      }
      if (Corner.x > Max.x)
      {
        Max.x = Corner.x;
      }
      if (Corner.y < Min.y)
      {
        Min.y = Corner.y;
      }
      if (Corner.y > Max.y)
      {
        Max.y = Corner.y;
      }
    }
    return Max - Min;
  }

  void PrepareTextAreaPanel(PictureComposerData.Spot Spot)
  {
    TextAreaPanel.gameObject.SetActive(false);
    if (Spot != null)
    {
      // Shows the navigation button for direction i (button 1 + i) only when that direction has an
      // available neighbour, so GotoDirection is offered only where it can move.
      for (int DirectionIndex = 0; DirectionIndex < 4; DirectionIndex++)
      {
        var FoundSpot = Spot.GetNearestSpots((PictureComposerData.Direction)DirectionIndex).FirstOrDefault(Item => m_PlayerController.IsAvailableSpot(Item));
        ActionButtons[1 + DirectionIndex].gameObject.SetActive(FoundSpot != null);
      }
      int FinalPositionIndex;
      // Picks the panel corner on the same side as the text sub-area relative to the spot's
      // center. Right-top is 0, right-bottom 1, left-bottom 3... more exactly: left-top is 3 and
      // left-bottom is 2.
      if (Spot.TextSubArea.Center.x > Spot.Area.Center.x)
      {
        if (Spot.TextSubArea.Center.y > Spot.Area.Center.y)
        {
          FinalPositionIndex = 0;
        }
        else
        {
          FinalPositionIndex = 1;
        }
      }
      else
      {
        if (Spot.TextSubArea.Center.y > Spot.Area.Center.y)
        {
          FinalPositionIndex = 3;
        }
        else
        {
          FinalPositionIndex = 2;
        }
      }
      // Stores the index one before the target because MoveWindow increments it first. For
      // example, a target of 0 is stored as 3, and MoveWindow turns it back into 0.
      m_TextAreaPanelPositionIndex = (FinalPositionIndex + 4 - 1) % 4;
      MoveWindow();
    }
    // Runs for null spots as well, which clears the texts and old pictures.
    SetCurrentSpotData(Spot);
  }

  /// <summary>
  /// Fades the tooltip background from 0 to the inspector alpha and the text from 0 to 1 over
  /// Duration. The last pass writes the full values before the loop stops, and the handle is
  /// cleared at the end so the next hover knows no fade is running.
  /// </summary>
  System.Collections.IEnumerator FadeInForSpotTooltip(Color RegionColor, float Duration)
  {
    RegionColor.a = 0.0F;
    SpotTooltipBackground.color = new Color(RegionColor.r, RegionColor.g, RegionColor.b, 0.0F);
    Color TempColor = SpotTooltipContent.color;
    TempColor.a = 0.0F;
    SpotTooltipContent.color = TempColor;
    float StartTime = Time.time;
    float EndTime = StartTime + Duration;
    while(true)
    {
      float StepTime = Mathf.InverseLerp(StartTime, EndTime, Time.time);
      TempColor = SpotTooltipBackground.color;
      TempColor.a = Mathf.Lerp(0.0F, m_SpotTooltipDefaultAlpha, StepTime);
      SpotTooltipBackground.color = TempColor;
      TempColor = SpotTooltipContent.color;
      TempColor.a = Mathf.Lerp(0.0F, 1.0F, StepTime);
      SpotTooltipContent.color = TempColor;
      if (StepTime >= 1.0F)
      {
        break;
      }
      yield return null;
    }
    m_SpotTooltipFadeInCoroutine = null;
  }

  System.Collections.IEnumerator AnimationCoroutine(PictureComposer PictureComposer)
  {
    var CameraController = m_PlayerController.CameraController;
    #region Initialize display : zoom at the top spot with all mask
    // Frames the whole picture at once, without animation, so every run starts from the same view.
    CameraController.FrameWholePicture();
    CameraController.ResetView();
    HomeFilterPanel.gameObject.SetActive(false);
    TextAreaPanel.gameObject.SetActive(false);
    SleepModeWarningPanel.gameObject.SetActive(false);
    m_PlayerController.PictureComposer.HideSpotBorder();
    m_PlayerController.PictureComposer.HideSpotMask();
    float StartTime = Time.time;
    // Boxed so the event lambdas and PopupOverPanel can push the same idle deadline that the wait
    // loops read.
    FloatVar EndTime = new FloatVar() { Value = StartTime };
    PictureComposerData.Spot ClickedSpot = null;
    // Ignores spots the player controller reports as unavailable and a click on the spot already
    // shown. Otherwise it masks the spot, records it as ClickedSpot to end the current wait loop,
    // and pushes the idle deadline.
    SpotController.OnEventMethod ClickSpotMethod = (Sender =>
    {
      if (!m_PlayerController.IsAvailableSpot(Sender.Spot))
      {
        return;
      }
      if (m_CurrentSpot != null && Sender.Spot.Identifier.Equals(m_CurrentSpot.Identifier))
      {
        return;
      }
      m_PlayerController.PictureComposer.ShowSpotMask(Sender);
      ClickedSpot = Sender.Spot;
      StartTime = Time.time;
      EndTime.Value = Time.time + c_DelayBeforeAutoQuit;
    });
    SpotController.OnEventMethod EnterSpotMethod = (Sender =>
    {
      if (!m_PlayerController.IsAvailableSpot(Sender.Spot))
      {
        return;
      }
      // The tooltip shows title page 0 in the player controller's language and uses the spot's
      // region color, with the same region matching as SetCurrentSpot.
      SpotTooltipContent.text = Sender.Spot.GetTitle(m_PlayerController.CurrentLanguage, 0);
      var FoundRegion = m_PlayerController.PictureComposer.Data.Regions.FirstOrDefault(
        Item => Sender.Spot.Identifier.Equals(Item.SpotIdentifier) ||
        Sender.Spot.Identifier.StartsWith(Item.SpotIdentifier + "."));
      if (FoundRegion == null)
      {
        FoundRegion = m_PlayerController.PictureComposer.Data.Regions.FirstOrDefault();
      }
      Color TempColor = FoundRegion.MainColor;
      TempColor.a = 0.0F;
      SpotTooltipBackground.color = TempColor;
      SpotTooltipPanel.gameObject.SetActive(true);
      // A running fade is stopped first, so a quick re-hover restarts the fade from zero instead
      // of running two fades at once.
      if (m_SpotTooltipFadeInCoroutine != null)
      {
        StopCoroutine(m_SpotTooltipFadeInCoroutine);
        m_SpotTooltipFadeInCoroutine = null;
      }
      m_SpotTooltipFadeInCoroutine = StartCoroutine(FadeInForSpotTooltip(SpotTooltipBackground.color, 0.5F));
      m_PlayerController.PictureComposer.ShowSpotBorder(Sender);
      StartTime = Time.time;
      EndTime.Value = Time.time + c_DelayBeforeAutoQuit;
    });
    SpotController.OnEventMethod LeaveSpotMethod = (Sender =>
    {
      if (!m_PlayerController.IsAvailableSpot(Sender.Spot))
      {
        return;
      }
      SpotTooltipPanel.gameObject.SetActive(false);
      m_PlayerController.PictureComposer.HideSpotBorder();
      StartTime = Time.time;
      EndTime.Value = Time.time + c_DelayBeforeAutoQuit;
    });
    // Any mouse activity counts as user presence and pushes the idle deadline 120 seconds forward.
    Action MethodOnAnyMouseEvent = () =>
    {
      StartTime = Time.time;
      EndTime.Value = Time.time + c_DelayBeforeAutoQuit;
    };
    m_ReadyToLoadPicture = false;
    bool TimeToAutoQuit = false;
    // Level reached so far: -1 means none, 0 home, 1 region and 2 detail. After an aborted sleep
    // countdown, the step loop resumes directly at this level without zooming.
    int CurrentLevel = -1;

    Input.simulateMouseWithTouches = false;

    const int StepZoomReset = 0;
    const int StepHome = 1;
    const int StepZoomOnRegion = 2;
    const int StepRegion = 3;
    const int StepZoomOnDetail = 4;
    const int StepDetail = 5;
    const int StepEnd = 6;
    #endregion
    #region Select a spot : click or navigate with direction
    while (true)
    {
      // For example, a sleep countdown aborted at level 1 re-enters StepRegion with the same
      // m_CurrentSpot, which was left set on the auto-quit path.
      int Step = CurrentLevel == 0 ? StepHome : CurrentLevel == 1 ? StepRegion : CurrentLevel == 2 ? StepDetail : StepZoomReset;
      while (Step != StepEnd)
      {
        switch (Step)
        {
          // Every zoom step checks for a query afterwards and jumps straight to StepEnd so cleanup
          // runs.
          case StepZoomReset:
            yield return this.AnimateZoomReset();
            if (m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined)
            {
              Step = StepEnd;
              break;
            }
            Step = StepHome;
            break;

          case StepHome:
            CurrentLevel = 0;

            HomeFilterPanel.gameObject.SetActive(true);
            TextAreaPanel.gameObject.SetActive(false);
            m_PlayerController.PictureComposer.HideSpotBorder();
            m_PlayerController.PictureComposer.HideSpotMask();
            this.SetCurrentSpot(null);
            m_NextSpot = null;

            m_PlayerController.IsRegionFilterFlag = true;
            m_PlayerController.CurrentRegionSpot = null;
            m_PlayerController.FilterSpotWithCurrentRegion = false;
            m_PlayerController.ActivateTouchMeSpotPoints(true);
            m_PlayerController.StartFollowSpotEvents(ClickSpotMethod, EnterSpotMethod, LeaveSpotMethod);
            StartTime = Time.time;
            EndTime.Value = Time.time + c_DelayBeforeAutoQuit;
            m_PlayerController.OnAnyMouseEvent += MethodOnAnyMouseEvent;
            Input.simulateMouseWithTouches = true;

            // Waits for a spot click, a query, or the idle deadline.
            while (ClickedSpot == null && m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined && Time.time < EndTime.Value)
            {
              yield return null;
            }
            m_PlayerController.OnAnyMouseEvent -= MethodOnAnyMouseEvent;
            m_PlayerController.StopFollowSpotEvents(ClickSpotMethod, EnterSpotMethod, LeaveSpotMethod);
            SpotTooltipPanel.gameObject.SetActive(false);
            // Without a click and without a query, the loop ended by idle timeout, which leads to
            // the sleep countdown.
            if (ClickedSpot == null || m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined)
            {
              TimeToAutoQuit = m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined;
              Step = StepEnd;
              break;
            }
            Step = StepZoomOnRegion;
            break;

          case StepZoomOnRegion:
            // Region zoom uses neither the intermediate view nor the slipped view.
            yield return this.AnimateZoomTo(ClickedSpot, false, false);

            if (m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined)
            {
              Step = StepEnd;
              break;
            }
            // The clicked spot becomes current only after the zoom has fully completed.
            this.SetCurrentSpot(ClickedSpot);
            ClickedSpot = null;
            Step = StepRegion;
            break;

          case StepRegion:
            CurrentLevel = 1;

            m_PlayerController.IsRegionFilterFlag = false;
            m_PlayerController.CurrentRegionSpot = m_CurrentSpot;
            m_PlayerController.FilterSpotWithCurrentRegion = false;
            this.PrepareTextAreaPanel(m_CurrentSpot);
            m_PlayerController.PictureComposer.ShowSpotMask(m_PlayerController.GetSpotController(m_CurrentSpot));
            TextAreaPanel.gameObject.SetActive(true);

            m_PlayerController.ActivateTouchMeSpotPoints(true);
            m_PlayerController.StartFollowSpotEvents(ClickSpotMethod, EnterSpotMethod, LeaveSpotMethod);
            m_SpotToQuit = false;
            StartTime = Time.time;
            EndTime.Value = Time.time + c_DelayBeforeAutoQuit;
            m_PlayerController.OnAnyMouseEvent += MethodOnAnyMouseEvent;
            // Any picture download requested from here on may start; LoadPicture coroutines
            // started earlier have been waiting for this flag.
            m_ReadyToLoadPicture = true;

            while (m_SpotToQuit == false && ClickedSpot == null && m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined && Time.time < EndTime.Value)
            {
              // While the big panel is open, spot hover and click events and touch points are
              // suspended, and they are restored afterwards. If the panel closed by timeout or
              // query, the loop stops, and the checks below then choose auto-quit or StepEnd.
              if (m_MustShowOldPicturePanel)
              {
                TextAreaPanel.gameObject.SetActive(false);
                m_PlayerController.PictureComposer.HideSpotBorder();
                m_PlayerController.StopFollowSpotEvents(ClickSpotMethod, EnterSpotMethod, LeaveSpotMethod);
                m_PlayerController.DesactivateTouchMeSpotPoints();
                SpotTooltipPanel.gameObject.SetActive(false);
                yield return this.PopupOverPanel(OldPictureBigPanel, EndTime);
                TextAreaPanel.gameObject.SetActive(true);
                m_PlayerController.PictureComposer.ShowSpotBorder(m_PlayerController.GetSpotController(m_CurrentSpot));
                m_PlayerController.ActivateTouchMeSpotPoints(true);
                m_PlayerController.StartFollowSpotEvents(ClickSpotMethod, EnterSpotMethod, LeaveSpotMethod);
                m_MustShowOldPicturePanel = false;
                RefreshSpotOldPicture();
                if (m_CloseOverPanel == false)
                {
                  break;
                }
              }
              yield return null;
            }
            m_ReadyToLoadPicture = false;
            m_PlayerController.OnAnyMouseEvent -= MethodOnAnyMouseEvent;
            m_PlayerController.StopFollowSpotEvents(ClickSpotMethod, EnterSpotMethod, LeaveSpotMethod);
            m_PlayerController.DesactivateTouchMeSpotPoints();
            TextAreaPanel.gameObject.SetActive(false);
            m_PlayerController.PictureComposer.HideSpotBorder();
            this.SetCurrentSpotData(null);
            SpotTooltipPanel.gameObject.SetActive(false);
            // Reaching this with no navigation request and no click means a timeout or a query
            // ended the wait.
            if ((m_SpotToQuit == false && ClickedSpot == null) || m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined)
            {
              TimeToAutoQuit = m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined;
              Step = StepEnd;
              break;
            }
            m_SpotToQuit = false;
            this.SetCurrentSpot(null);
            // GotoHome at region level resets the zoom and returns to home.
            if (ClickedSpot == null && m_NextSpot == null)
            {
              CurrentLevel = -1;
              Step = StepZoomReset;
              break;
            }
            // A direction target takes priority and is handled like a click.
            if (m_NextSpot != null)
            {
              ClickedSpot = m_NextSpot;
              m_NextSpot = null;
            }
            // Level 1 only moves on to detail spots; a region target is logged and sends the view
            // back to home.
            if (ClickedSpot.IsRegion)
            {
              Debug.LogWarningFormat("Invalid targeted spot type at level 1 : {0} !", ClickedSpot.Identifier);
              CurrentLevel = -1;
              Step = StepZoomReset;
              break;
            }
            Step = StepZoomOnDetail;
            break;

          case StepZoomOnDetail:
            // Detail zoom ends on the slipped view.
            yield return this.AnimateZoomTo(ClickedSpot, false, true);

            if (m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined)
            {
              Step = StepEnd;
              break;
            }
            this.SetCurrentSpot(ClickedSpot);
            ClickedSpot = null;
            Step = StepDetail;
            break;

          case StepDetail:
            CurrentLevel = 2;

            m_PlayerController.FilterSpotWithCurrentRegion = false;
            this.PrepareTextAreaPanel(m_CurrentSpot);
            m_PlayerController.PictureComposer.ShowSpotMask(m_PlayerController.GetSpotController(m_CurrentSpot));

            TextAreaPanel.gameObject.SetActive(true);
            m_PlayerController.ActivateTouchMeSpotPoints(true);
            m_PlayerController.StartFollowSpotEvents(ClickSpotMethod, EnterSpotMethod, LeaveSpotMethod);
            m_SpotToQuit = false;
            StartTime = Time.time;
            EndTime.Value = Time.time + c_DelayBeforeAutoQuit;
            m_PlayerController.OnAnyMouseEvent += MethodOnAnyMouseEvent;
            m_ReadyToLoadPicture = true;

            while (m_SpotToQuit == false && ClickedSpot == null && m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined && Time.time < EndTime.Value)
            {
              if (m_MustShowOldPicturePanel)
              {
                TextAreaPanel.gameObject.SetActive(false);
                m_PlayerController.PictureComposer.HideSpotBorder();
                m_PlayerController.StopFollowSpotEvents(ClickSpotMethod, EnterSpotMethod, LeaveSpotMethod);
                m_PlayerController.DesactivateTouchMeSpotPoints();
                SpotTooltipPanel.gameObject.SetActive(false);
                yield return this.PopupOverPanel(OldPictureBigPanel, EndTime);
                TextAreaPanel.gameObject.SetActive(true);
                m_PlayerController.PictureComposer.ShowSpotBorder(m_PlayerController.GetSpotController(m_CurrentSpot));
                m_PlayerController.ActivateTouchMeSpotPoints(true);
                m_PlayerController.StartFollowSpotEvents(ClickSpotMethod, EnterSpotMethod, LeaveSpotMethod);
                m_MustShowOldPicturePanel = false;
                RefreshSpotOldPicture();
                if (m_CloseOverPanel == false)
                {
                  break;
                }
              }
              yield return null;
            }
            m_ReadyToLoadPicture = false;
            m_PlayerController.OnAnyMouseEvent -= MethodOnAnyMouseEvent;
            m_PlayerController.StopFollowSpotEvents(ClickSpotMethod, EnterSpotMethod, LeaveSpotMethod);
            m_PlayerController.DesactivateTouchMeSpotPoints();

            TextAreaPanel.gameObject.SetActive(false);
            m_PlayerController.PictureComposer.HideSpotBorder();
            this.SetCurrentSpotData(null);
            SpotTooltipPanel.gameObject.SetActive(false);
            if ((m_SpotToQuit == false && ClickedSpot == null) || m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined)
            {
              TimeToAutoQuit = m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined;
              Step = StepEnd;
              break;
            }
            m_SpotToQuit = false;
            this.SetCurrentSpot(null);
            // GotoHome at detail level goes back to the region kept in CurrentRegionSpot, not all
            // the way home.
            if (ClickedSpot == null && m_NextSpot == null)
            {
              ClickedSpot = m_PlayerController.CurrentRegionSpot;
              Step = StepZoomOnRegion;
              break;
            }
            if (m_NextSpot != null)
            {
              ClickedSpot = m_NextSpot;
              m_NextSpot = null;
            }
            // A detail spot leads to another detail zoom; a region target is logged and sends the
            // view back to home.
            if (ClickedSpot.IsRegion == false)
            {
              Step = StepZoomOnDetail;
              break;
            }
            Debug.LogWarningFormat("Invalid targeted spot type at level 2 : {0} !", ClickedSpot.Identifier);
            CurrentLevel = -1;
            Step = StepZoomReset;
            break;
        }
      }

      // Reached only after StepEnd. Only an idle timeout sets TimeToAutoQuit, so a query or any
      // other ending leaves the outer loop at once.
      if (TimeToAutoQuit == false)
      {
        break;
      }
      SleepModeWarningPanel.gameObject.SetActive(true);
      AbortSleepButtonImage.transform.localEulerAngles = Vector3.zero;
      m_AbortAutoQuit = false;
      // Counts 10 down to 0, eleven ticks of about one second each, while the button spins at 180
      // degrees per second. AbortAutoQuit ends the countdown early, and the outer loop then
      // resumes at CurrentLevel.
      for (int Counter = 10; Counter >= 0; Counter--)
      {
        ReturnSleepCounterText.text = Counter.ToString();
        float TickEndTime = Time.time + 1.0F;
        while (Time.time <= TickEndTime && m_AbortAutoQuit == false)
        {
          Vector3 TempAngles = AbortSleepButtonImage.transform.localEulerAngles;
          TempAngles.z -= 180F * Time.deltaTime;
          AbortSleepButtonImage.transform.localEulerAngles = TempAngles;
          yield return null;
        }
        if (m_AbortAutoQuit == true)
        {
          break;
        }
      }
      AbortSleepButtonImage.transform.localEulerAngles = Vector3.zero;
      SleepModeWarningPanel.gameObject.SetActive(false);
      // A countdown that ran out ends the mode as if Stop had been requested.
      if (m_AbortAutoQuit == false)
      {
        break;
      }
    }
    #endregion

    HomeFilterPanel.gameObject.SetActive(false);
    TextAreaPanel.gameObject.SetActive(false);
    m_PlayerController.PictureComposer.HideSpotBorder();
    m_PlayerController.PictureComposer.HideSpotMask();
    SetCurrentSpotData(null);
    m_PlayerController.DesactivateTouchMeSpotPoints();
    foreach (TooltipTextForUIButton TooltipContent in TooltipContentsForButtons)
    {
      TooltipContent.Tooltip.gameObject.SetActive(false);
    }
    // Cleared before OnQueryDone is raised, together with the query below, so a handler that calls
    // QueryPlay passes its guard.
    m_AnimationCoroutine = null;
    PlayerController.NavigationMode.Query FinalQuery = m_CurrentQuery;
    // Ending on its own, by sleep or by an unknown path, is reported as Stop.
    if (FinalQuery == PlayerController.NavigationMode.Query.Undefined)
    {
      FinalQuery = PlayerController.NavigationMode.Query.Stop;
    }
    m_CurrentQuery = PlayerController.NavigationMode.Query.Undefined;
    Input.simulateMouseWithTouches = true;

    if (this.OnQueryDone != null)
    {
      this.OnQueryDone(this, FinalQuery);
    }
  }

  /// <summary>
  /// Shows the current item, waits until it reports ready, then advances every
  /// c_OldPictureDisplayDuration seconds. It does not advance while the big panel is open, and it
  /// runs until SetCurrentSpotData or a manual navigation stops it.
  /// </summary>
  System.Collections.IEnumerator OldPictureCoroutine()
  {
    RefreshSpotOldPicture();
    while (!m_RefreshOldThingIsDone)
    {
      yield return null;
    }
    while (true)
    {
      yield return new WaitForSeconds(MainModeController.c_OldPictureDisplayDuration);
      if (!m_MustShowOldPicturePanel)
      {
        DisplayNextOldPicture();
      }
    }
  }
  
  bool PlayOldPicture(bool InBig)
  {
    StopOldPicture();
    // Returns false when the index refers to a movie or nothing is selected. The ready flag is
    // still set so waiters are not blocked.
    if (m_CurrentSpot == null || m_CurrentSpotOldPictures == null || m_CurrentSpotOldPictureIndex < m_CurrentSpotOldPictures.MovieData.Length)
    {
      m_RefreshOldThingIsDone = true;
      return false;
    }
    Image ImageTarget = InBig ? OldPictureBigImage : OldPictureImage;
    var Data = m_CurrentSpotOldPictures.Data[m_CurrentSpotOldPictureIndex - m_CurrentSpotOldPictures.MovieData.Length];
    // Without an embedded sprite, the picture is downloaded from the picture base URL plus
    // SpriteUrl. The image is shown only if the download succeeded.
    if (Data.Sprite == null)
    {
      m_LoadPictureCoroutine = StartCoroutine(LoadPicture(ImageTarget, PictureStreamedAssetUrl + Data.SpriteUrl, Success =>
      {
        Debug.LogFormat("Loading local picture : {0} -> {1}", PictureStreamedAssetUrl + Data.SpriteUrl, Success);
        ImageTarget.gameObject.SetActive(Success);
        m_RefreshOldThingIsDone = true;
      }));
    }
    else
    {
      Debug.LogFormat("Using embedded picture : {0}", Data.SpriteUrl);
      ImageTarget.sprite = Data.Sprite;
      ImageTarget.gameObject.SetActive(true);
    }
    m_RefreshOldThingIsDone = true;
    return true;
  }

  /// <summary>
  /// Cancels a pending download and clears both the small and the big image before asking Unity to
  /// unload unused assets.
  /// </summary>
  void StopOldPicture()
  {
    if (m_LoadPictureCoroutine != null)
    {
      StopCoroutine(m_LoadPictureCoroutine);
      m_LoadPictureCoroutine = null;
    }
    for (int DefaultOrBig = 0; DefaultOrBig < 2; DefaultOrBig++)
    {
      Image ImageTarget = DefaultOrBig == 0 ? OldPictureImage : OldPictureBigImage;
      ImageTarget.sprite = null;
      ImageTarget.gameObject.SetActive(false);
    }
    Resources.UnloadUnusedAssets();
  }

  /// <summary>
  /// Waits for m_ReadyToLoadPicture, then requests the texture. Success requires a finished request
  /// with no network or HTTP error and a non-null texture, which becomes a sprite pivoted at its
  /// center. OnDone receives the result in every case.
  /// </summary>
  System.Collections.IEnumerator LoadPicture(Image ImageTarget, string ImageUrl, System.Action<bool> OnDone)
  {
    bool Success = false;
    while (!m_ReadyToLoadPicture)
    {
      yield return null;
    }
    using (UnityWebRequest WebRequest = UnityWebRequestTexture.GetTexture(ImageUrl))
    {
      // Retreive texture
      yield return WebRequest.SendWebRequest();
      if (WebRequest.isDone && !WebRequest.isNetworkError && !WebRequest.isHttpError)
      {
        Texture2D Texture = (WebRequest.downloadHandler as DownloadHandlerTexture).texture;
        if (Texture != null)
        {
          ImageTarget.sprite = Sprite.Create(Texture, new Rect(0.0F, 0.0F, Texture.width, Texture.height), new Vector2(0.5F, 0.5F));
          Success = true;
        }
      }
    }
    Resources.UnloadUnusedAssets();
    if (OnDone != null)
    {
      OnDone(Success);
    }
    // Cleared so that StopOldPicture does not try to stop a coroutine that has already finished.
    m_LoadPictureCoroutine = null;
  }

  bool PlayOldMovie(bool InBig)
  {
    StopOldMovie();
    // Returns false when the index refers to a picture or nothing is selected, and still marks the
    // refresh done.
    if (m_CurrentSpot == null || m_CurrentSpotOldPictures == null || m_CurrentSpotOldPictureIndex >= m_CurrentSpotOldPictures.MovieData.Length)
    {
      m_RefreshOldThingIsDone = true;
      return false;
    }

    RawImage MovieTarget = InBig ? OldMovieBigRawImage : OldMovieRawImage;
    // Each call adds a new VideoPlayer to the raw image's parent. StopOldMovie, called first,
    // destroys the players found under both parents, so normally at most one remains.
    var Player = MovieTarget.transform.parent.gameObject.AddComponent<VideoPlayer>();
    Player.aspectRatio = VideoAspectRatio.FitInside;
    Player.audioOutputMode = VideoAudioOutputMode.None;
    Player.playOnAwake = false;
    Player.isLooping = true;
    // Preparation is asynchronous: the texture is bound, the image shown, the refresh marked done
    // and playback started only once preparation completes.
    Player.prepareCompleted += VideoPlayer =>
    {
      VideoPlayer.texture.wrapMode = TextureWrapMode.Clamp;
      MovieTarget.texture = VideoPlayer.texture;
      MovieTarget.gameObject.SetActive(true);
      m_RefreshOldThingIsDone = true;
      VideoPlayer.Play();
    };
    var Data = m_CurrentSpotOldPictures.MovieData[m_CurrentSpotOldPictureIndex];
    // With no embedded clip, the movie streams from the movie base URL plus VideoUrl; otherwise
    // the embedded clip is played.
    if (Data.Video == null)
    {
      Debug.LogFormat("Streaming local video : {0}", MovieStreamedAssetUrl + Data.VideoUrl);
      // REM : Local file
      Player.source = VideoSource.Url;
      Player.url = MovieStreamedAssetUrl + Data.VideoUrl;
    }
    else
    {
      Debug.LogFormat("Using embedded movie : {0}", Data.VideoUrl);
      // REM : Embedded asset
      Player.source = VideoSource.VideoClip;
      Player.clip = Data.Video;
    }
    Player.Prepare();
    return true;
  }

  /// <summary>
  /// Stops and destroys every VideoPlayer under both the small and the big movie parents, including
  /// inactive ones, then hides both raw images.
  /// </summary>
  void StopOldMovie()
  {
    for (int DefaultOrBig = 0; DefaultOrBig < 2; DefaultOrBig++)
    {
      RawImage MovieTarget = DefaultOrBig == 0 ? OldMovieRawImage : OldMovieBigRawImage;
      foreach (var Player in MovieTarget.transform.parent.GetComponentsInChildren<VideoPlayer>(true))
      {
        Player.Stop();
        Destroy(Player);
      }
      MovieTarget.gameObject.SetActive(false);
    }
    Resources.UnloadUnusedAssets();
  }

  /// <summary>
  /// Loads titles and page texts for every language, together with the old-picture set of a spot,
  /// or clears them all for null. It then resets the page and picture indices and restarts the
  /// slideshow.
  /// </summary>
  void SetCurrentSpotData(PictureComposerData.Spot Spot)
  {
    PictureComposerData.Spot FoundRegion = null;
    // For a detail spot, the parent is the first spot whose identifier followed by a dot prefixes
    // it. Its title is appended to each page title.
    if (Spot != null && !Spot.IsRegion)
    {
      FoundRegion = m_PlayerController.PictureComposer.Data.Spots.FirstOrDefault(Item => Spot.Identifier.StartsWith(Item.Identifier + "."));
    }
    for (int LanguageIndex = 0; LanguageIndex < m_CurrentSpotTitle.Length; LanguageIndex++)
    {
      // A null spot yields one empty page per language, so the arrays are never empty.
      m_CurrentSpotText[LanguageIndex] = Spot != null ? Spot.GetShortTexts((PictureComposerData.Language)LanguageIndex) : new string[] { string.Empty };
      m_CurrentSpotTitle[LanguageIndex] = Spot != null ? Spot.GetTitles((PictureComposerData.Language)LanguageIndex) : new string[] { string.Empty };
      // Titles are cut or padded to the page count by repeating title 0. For example, 1 title and
      // 3 texts give three copies of that title.
      if (m_CurrentSpotTitle[LanguageIndex].Length > m_CurrentSpotText[LanguageIndex].Length)
      {
        m_CurrentSpotTitle[LanguageIndex] = m_CurrentSpotTitle[LanguageIndex].Take(m_CurrentSpotText[LanguageIndex].Length).ToArray();
      }
      else if (m_CurrentSpotTitle[LanguageIndex].Length < m_CurrentSpotText[LanguageIndex].Length)
      {
        List<string> TitleItems = m_CurrentSpotTitle[LanguageIndex].ToList();
        while (TitleItems.Count < m_CurrentSpotText[LanguageIndex].Length)
        {
          TitleItems.Add(m_CurrentSpotTitle[LanguageIndex][0]);
        }
        m_CurrentSpotTitle[LanguageIndex] = TitleItems.ToArray();
      }
      if (FoundRegion != null)
      {
        for (int TextIndex = 0, CountText = m_CurrentSpotTitle[LanguageIndex].Length; TextIndex < CountText; TextIndex++)
        {
          m_CurrentSpotTitle[LanguageIndex][TextIndex] = string.Format("{0} ({1})",
            m_CurrentSpotTitle[LanguageIndex][TextIndex],
            FoundRegion.GetTitle((PictureComposerData.Language)LanguageIndex, 0));
        }
      }
      for (int TextIndex = 0, CountText = m_CurrentSpotText[LanguageIndex].Length; TextIndex < CountText; TextIndex++)
      {
        // The two inline markers are replaced by bold labels before display.
        m_CurrentSpotText[LanguageIndex][TextIndex] =
          m_CurrentSpotText[LanguageIndex][TextIndex].Replace("<histo>", "<b>HISTO</b>").Replace("<art>", "<b>ART</b>");
      }
    }
    // A null spot gives a count of 0 even though one empty page is stored.
    m_CurrentSpotTextCount = Spot != null ? m_CurrentSpotText.Max(Text => Text.Length) : 0;
    m_CurrentSpotTextIndex = 0;
    RefreshSpotTexts();
    m_CurrentSpotOldPictures = Spot != null ?
      m_PlayerController.PictureComposer.Data.SpotOldPictures.FirstOrDefault(Item => Item.SpotIdentifier.Equals(Spot.Identifier)) : null;
    // A set with no movies and no pictures is treated as having no old pictures, which keeps the
    // modulo in the navigation methods away from a zero count.
    if (m_CurrentSpotOldPictures != null && m_CurrentSpotOldPictures.MovieData.Length + m_CurrentSpotOldPictures.Data.Length == 0)
    {
      m_CurrentSpotOldPictures = null;
    }
    m_CurrentSpotOldPictureIndex = 0;
    // Previous and next picture buttons appear only when there are at least two items to cycle
    // through.
    bool MustDisplayOldNavigationButtons = m_CurrentSpotOldPictures != null && (m_CurrentSpotOldPictures.MovieData.Length + m_CurrentSpotOldPictures.Data.Length) >= 2;
    foreach (var Item in PreviousPictureButtons)
    {
      Item.gameObject.SetActive(MustDisplayOldNavigationButtons);
    }
    foreach (var Item in NextPictureButtons)
    {
      Item.gameObject.SetActive(MustDisplayOldNavigationButtons);
    }
    RefreshSpotOldPicture();
    // The old slideshow is always stopped; a new one starts only when the spot has old pictures.
    if (m_OldPictureCoroutine != null)
    {
      StopCoroutine(m_OldPictureCoroutine);
      m_OldPictureCoroutine = null;
    }
    if (m_CurrentSpotOldPictures != null)
    {
      m_OldPictureCoroutine = StartCoroutine(this.OldPictureCoroutine());
    }
  }

  private void RefreshSpotTexts()
  {
    if (TitleContent != null)
    {
      // Clamps the shared page index into the current language's range, because languages may have
      // fewer pages than m_CurrentSpotTextCount.
      int TexIndexMax = m_CurrentSpotText[(int)m_CurrentLanguage].Length - 1;
      int TextIndex = Mathf.Clamp(m_CurrentSpotTextIndex, 0, TexIndexMax);
      TitleContent.text = m_CurrentSpotTitle[(int)m_CurrentLanguage][TextIndex];
    }
    if (TextAreaContent != null)
    {
      int TexIndexMax = m_CurrentSpotText[(int)m_CurrentLanguage].Length - 1;
      int TextIndex = Mathf.Clamp(m_CurrentSpotTextIndex, 0, TexIndexMax);
      PreviousTextButton.gameObject.SetActive(TextIndex > 0);
      NextTextButton.gameObject.SetActive(TextIndex < TexIndexMax);
      TextAreaContent.text = m_CurrentSpotText[(int)m_CurrentLanguage][TextIndex] + "\n ";
      // The scroll reset runs one frame later, after the new text has been assigned.
      StartCoroutine(this.ResetTextAreaCoroutine());
    }
  }

  System.Collections.IEnumerator ResetTextAreaCoroutine()
  {
    yield return null;
    // A normalized value of 1 is the top of the scroll area.
    TextAreaScrollbar.value = 1.0F;
    TextAreaScroller.verticalNormalizedPosition = 1.0F;
  }

  /// <summary>
  /// Shows the item at m_CurrentSpotOldPictureIndex in the small targets, or in the big ones when
  /// InBig is true. It also writes that item's legend in the current language for the big panel.
  /// Any movie or picture already playing is stopped first.
  /// </summary>
  void RefreshSpotOldPicture(bool InBig = false)
  {
    // Marked not done until the picture or movie call, or the empty branch below, reports
    // completion.
    m_RefreshOldThingIsDone = false;
    OldPicturePanel.gameObject.SetActive(m_CurrentSpotOldPictures != null &&
      (m_CurrentSpotOldPictures.MovieData.Length >= 1 || m_CurrentSpotOldPictures.Data.Length >= 1));
    OldPictureImage.gameObject.SetActive(m_CurrentSpotOldPictures != null && m_CurrentSpotOldPictureIndex >= m_CurrentSpotOldPictures.MovieData.Length);
    StopOldMovie();
    StopOldPicture();
    if (m_CurrentSpotOldPictures != null && m_CurrentSpotOldPictureIndex >= m_CurrentSpotOldPictures.MovieData.Length)
    {
      OldPictureBigText.text = m_CurrentSpotOldPictures.Data[m_CurrentSpotOldPictureIndex - m_CurrentSpotOldPictures.MovieData.Length].LegendTexts[(int)m_CurrentLanguage];
      this.PlayOldPicture(InBig);
    }
    else if (m_CurrentSpotOldPictures != null && m_CurrentSpotOldPictureIndex < m_CurrentSpotOldPictures.MovieData.Length)
    {
      OldPictureBigText.text = m_CurrentSpotOldPictures.MovieData[m_CurrentSpotOldPictureIndex].LegendTexts[(int)m_CurrentLanguage];
      this.PlayOldMovie(InBig);
    }
    else
    {
      OldPictureBigText.text = string.Empty;
      m_RefreshOldThingIsDone = true;
    }
  }

  void DisplayNextOldPicture()
  {
    if (m_CurrentSpotOldPictures != null)
    {
      int ValuesCount = m_CurrentSpotOldPictures.MovieData.Length + m_CurrentSpotOldPictures.Data.Length;
      // Wraps back to the first movie after the last picture.
      m_CurrentSpotOldPictureIndex = (m_CurrentSpotOldPictureIndex+ 1) % ValuesCount;
      RefreshSpotOldPicture();
    }
  }

  #region Unity update

  private void Awake()
  {
    m_PlayerController = null;
    m_CurrentQuery = PlayerController.NavigationMode.Query.Undefined;
    #region Refere animations
    // Collects the first Animation under each button of each language set, and then of each theme
    // set. These are the flags that the language and theme setters show for the selected set.
    var TempAnimationList = new List<List<Animation>>();
    for (int ButtonSetIndex = 0; ButtonSetIndex < LanguageButtonSets.Length; ButtonSetIndex++)
    {
      var FlagAnimationList = new List<Animation>();
      TempAnimationList.Add(FlagAnimationList);
      foreach (var ButtonItem in LanguageButtonSets[ButtonSetIndex].Items)
      {
        var Item = ButtonItem.GetComponentInChildren<Animation>(true);
        if (Item != null)
        {
          FlagAnimationList.Add(Item);
        }
      }
    }
    m_LanguageButtonAnimations = TempAnimationList.Select(Item => Item.ToArray()).ToArray();
    TempAnimationList.Clear();
    for (int ButtonSetIndex = 0; ButtonSetIndex < ThemeButtonSets.Length; ButtonSetIndex++)
    {
      var FlagAnimationList = new List<Animation>();
      TempAnimationList.Add(FlagAnimationList);
      foreach (var ButtonItem in ThemeButtonSets[ButtonSetIndex].Items)
      {
        var Item = ButtonItem.GetComponentInChildren<Animation>(true);
        if (Item != null)
        {
          FlagAnimationList.Add(Item);
        }
      }
    }
    m_ThemeButtonAnimations = TempAnimationList.Select(Item => Item.ToArray()).ToArray();
    #endregion
    m_AnimationCoroutine = null;
    m_CurrentThemeFlag = ThemeFlag.None;
    // A default only; QueryPlay replaces it with the player controller's language.
    m_CurrentLanguage = PictureComposerData.Language.English;
    // One title array and one text array per language value. They are allocated before
    // SetCurrentSpotData, which writes into them.
    m_CurrentSpotTitle = new string[Enum.GetValues(typeof(PictureComposerData.Language)).Length][];
    m_CurrentSpotText = new string[m_CurrentSpotTitle.Length][];
    m_CurrentSpotOldPictures = null;
    for (int LanguageIndex = 0; LanguageIndex < m_CurrentSpotText.Length; LanguageIndex++)
    {
      m_CurrentSpotText[LanguageIndex] = new string[0];
    }
    m_CurrentSpot = null;
    m_NextSpot = null;
    m_CurrentSpotTextIndex = 0;
    m_CurrentSpotTextCount = 0;
    m_CurrentSpotOldPictureIndex = 0;
    m_OldPictureCoroutine = null;
    // Works before Initialize because a null spot never touches the player controller.
    SetCurrentSpotData(null);
    m_SpotTooltipDefaultAlpha = this.SpotTooltipBackground.color.a;
    m_SpotTooltipFadeInCoroutine = null;
    OldPicturePanel.gameObject.SetActive(false);
    this.ModeCanvas.gameObject.SetActive(false);
    TextAreaPanel.gameObject.SetActive(false);
    HomeFilterPanel.gameObject.SetActive(false);
    SleepModeWarningPanel.gameObject.SetActive(false);
    SpotTooltipPanel.gameObject.SetActive(false);
    ExitApplicationButton.gameObject.SetActive(true);
  }

  private void OnDestroy()
  {
    // Leaves without OnQueryDone, since a stopped coroutine skips its cleanup.
    this.StopAnimationCoroutine();
  }

  void OnEnable()
  {
    // The canvas is shown only once Initialize has bound a player controller.
    if (m_PlayerController != null)
    {
      this.ModeCanvas.gameObject.SetActive(true);
    }
  }

  void OnDisable()
  {
    // Any exception while hiding the panels is swallowed, so disabling never fails.
    try
    {
      ModeCanvas.gameObject.SetActive(false);
      TextAreaPanel.gameObject.SetActive(false);
      HomeFilterPanel.gameObject.SetActive(false);
      SleepModeWarningPanel.gameObject.SetActive(false);
    }
    catch
    { }
  }
  #endregion
}
