/*
 * Runs an idle display mode for the player controller. Initialize localizes the start buttons and
 * information texts; play swings the banner and panels back and forth, cycles the information
 * texts and deactivates the player controller's picture composer. A tour coroutine either waits
 * or, with automatic zoom, keeps moving the camera out to the whole picture and in to a random
 * spot. QueryPause and QueryStop only set m_CurrentQuery; the tour reads it, ends, clears its
 * handle and the query, then raises OnQueryDone with that query.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SleepModeController : MonoBehaviour, PlayerController.NavigationMode.IController
{
    #region Private and protected attributes

    private enum RotationAxis
    {
        X, Y, Z,
    }

    /// <summary>
    /// Angle limits are in degrees and are compared after the angle is brought into -180 to 180.
    /// Speeds are in degrees per second.
    /// </summary>
    public float BannerMinAngleY = -45.0f;
    public float BannerMaxAngleY = -5.0f;
    public float BannerRotationSpeed = 2.5f;
    public float StartPanelMinAngleY = 15.0f;
    public float StartPanelMaxAngleY = 50.0f;
    public float StartPanelRotationSpeed = 10.0f;
    public float InformationPanelMinAngleX = -10.0f;
    /// <summary>
    /// Left at zero, so by default the information panel swings between -10 and 0 degrees.
    /// </summary>
    public float InformationPanelMaxAngleX;
    public float InformationPanelRotationSpeed = 0.25f;
    public float InformationTextDisplayDuration = 10.0f;
    public float BreakDurationOnCurrentSpot = 2.0f;
    public float ZoomOutDuration = 0.5f;
    public float ZoomInDuration = 1.5f;

    private PlayerController m_PlayerController;
    /// <summary>
    /// Undefined while nothing is pending. It holds Pause or Stop while the tour winds down.
    /// </summary>
    private PlayerController.NavigationMode.Query m_CurrentQuery;
    private Coroutine m_AnimationCoroutine;
    private Coroutine m_CyclingInformationCoroutine;
    /// <summary>
    /// Holds one text per start button; entry i is in the language whose index is i.
    /// </summary>
    private string[] m_InformationText;
    /// <summary>
    /// Index of the text on show, kept so GotoNextInformationText can move one past it.
    /// </summary>
    private int m_CurrentInformationTextIndex;
    private static readonly string[] c_ModeNames = new string[] { "Sleep mode", "Mode veille" };

    #endregion

    #region Public properties to check or adjust behaviour / settings / appearance

    public bool IsAvailable;
    public Canvas ModeCanvas;
    public Button[] StartButtons;
    public Transform Banner;
    public Transform StartPanel;
    public Transform InformationPanel;
    public bool AutomaticZoomInOut;

    #endregion

    #region Public IController interface

    bool PlayerController.NavigationMode.IController.IsAvailable { get { return this.IsAvailable; } }

    public string GetModeName(PictureComposerData.Language Language)
    {
        int LanguageIndex = (int)Language;
        // A language index past the end of the name table falls back to the first name.
        return (LanguageIndex < c_ModeNames.Length) ? c_ModeNames[LanguageIndex] : c_ModeNames[0];
    }

    public bool Initialize(PlayerController PlayerController)
    {
        // Only the first call binds a controller; later calls return false and change nothing.
        if (m_PlayerController != null) return false;

        m_PlayerController = PlayerController;
        m_CurrentQuery = PlayerController.NavigationMode.Query.Undefined;

        if (this.StartButtons != null)
        {
            List<string> LocalizedInformationTexts = new List<string>();

            // Button i takes the language whose enum value is i, so the button order decides each
            // button's language.
            for (int i = 0; i < this.StartButtons.Length; i++)
            {
                Text ButtonText = this.StartButtons[i].GetComponentInChildren<Text>(true);
                if (ButtonText != null) ButtonText.text = m_PlayerController.GlobalData.GetText("SleepModeStartButton", (PictureComposerData.Language)i);
                LocalizedInformationTexts.Add(m_PlayerController.GlobalData.GetText("SleepModeInformationText", (PictureComposerData.Language)i));
            }

            m_InformationText = LocalizedInformationTexts.ToArray();
        }

        // Awake hid these panels; they show only once a controller is bound.
        if (this.StartPanel != null) this.StartPanel.gameObject.SetActive(true);
        if (this.InformationPanel != null) this.InformationPanel.gameObject.SetActive(true);

        return true;
    }

    public void ResetResolution()
    {
        // Stopping clears the handle and any pending query first, because QueryPlay refuses while
        // either is set.
        StopAnimationCoroutine();
        QueryPlay();
    }

    /// <summary>
    /// Refused while a pause or stop is pending or a tour is running. An accepted call first stops
    /// the rotation and cycling coroutines of an earlier call, so only one set acts on the
    /// transforms.
    /// </summary>
    public bool QueryPlay()
    {
        if ((m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined) || (m_AnimationCoroutine != null) ||
            (this.m_PlayerController.CameraController == null) || (this.m_PlayerController.CameraController.PictureComposer == null)) return false;

        StopAllCoroutines();
        if (this.Banner != null) StartCoroutine(RotationCoroutine(this.Banner, RotationAxis.Y, BannerMinAngleY, BannerMaxAngleY, BannerRotationSpeed));
        if (this.StartPanel != null) StartCoroutine(RotationCoroutine(this.StartPanel, RotationAxis.Y, StartPanelMinAngleY, StartPanelMaxAngleY, StartPanelRotationSpeed));
        if (this.InformationPanel != null) StartCoroutine(RotationCoroutine(this.InformationPanel, RotationAxis.X, InformationPanelMinAngleX, InformationPanelMaxAngleX, InformationPanelRotationSpeed));

        // QueryPause and QueryStop check this handle to know a tour is running.
        m_AnimationCoroutine = StartCoroutine(AnimationCoroutine(this.m_PlayerController.CameraController.PictureComposer));

        if (m_InformationText.Length >= 1) m_CyclingInformationCoroutine = StartCoroutine(InformationCyclingTextCoroutine());

        this.m_PlayerController.PictureComposer.gameObject.SetActive(false);

        // Play is reported here at once. Pause and Stop are reported by the tour when it ends.
        if (this.OnQueryDone != null) this.OnQueryDone(this, PlayerController.NavigationMode.Query.Play);

        return true;
    }

    public bool QueryPause()
    {
        // Only records the request; the tour acts on it at its next check.
        if ((this.m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined) || (this.m_AnimationCoroutine == null)) return false;

        this.m_CurrentQuery = PlayerController.NavigationMode.Query.Pause;

        return true;
    }

    public bool QueryStop()
    {
        if ((this.m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined) || (this.m_AnimationCoroutine == null)) return false;

        this.m_CurrentQuery = PlayerController.NavigationMode.Query.Stop;

        return true;
    }

    #endregion

    #region Public events

    public event PlayerController.NavigationMode.OnQueryDoneMethod OnQueryDone;

    #endregion

    #region Public methods

    public bool GotoNextInformationText()
    {
        // Returns false while no text cycling has been started.
        if (m_CyclingInformationCoroutine == null) return false;

        // Restarting the coroutine shows the next text at once and restarts its display timer. The
        // index wraps inside the coroutine, so with two texts, 1 goes to 2 and then to 0.
        var NewInformationTextIndex = m_CurrentInformationTextIndex + 1;

        StopCoroutine(m_CyclingInformationCoroutine);
        m_CyclingInformationCoroutine = StartCoroutine(InformationCyclingTextCoroutine(NewInformationTextIndex));

        return true;
    }

    #endregion

    #region Private methods

    private bool StopAnimationCoroutine()
    {
        if (this.m_AnimationCoroutine == null) return false;

        StopCoroutine(this.m_AnimationCoroutine);
        this.m_AnimationCoroutine = null;
        // The stopped tour can no longer report a pending query, so it is dropped.
        this.m_CurrentQuery = PlayerController.NavigationMode.Query.Undefined;

        return true;
    }

    private IEnumerator AnimationCoroutine(PictureComposer PictureComposer)
    {
        // Without automatic zoom the camera stays put and the coroutine only waits for a query.
        if (!AutomaticZoomInOut)
        { // Make the camera waiting for actions
            while (this.m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined) yield return null;
        }
        else
        { // Make the camera move between the picture spots
            PictureCameraController CameraController = m_PlayerController.CameraController;
            Bounds Bounds = CameraController.CameraBounds;

            // Wait first frame
            yield return null;

            do
            {
                CameraController.ResetView();

                float StartTime, EndTime;

                StartTime = Time.time;
                EndTime = StartTime + BreakDurationOnCurrentSpot;
                while ((Time.time <= EndTime) && (this.m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined)) yield return null;

                // Integer Range excludes the upper bound, so the index runs from 0 to SpotCount -
                // 1.
                int SpotIndex = UnityEngine.Random.Range(0, PictureComposer.Data.SpotCount);
                // FrameWholePicture and FrameSpot move the camera at once. Each resulting position
                // is read back and the camera is put back, so only the positions feed the smooth
                // moves below.
                Vector3 SpotReturnPosition = CameraController.transform.position;

                CameraController.FrameWholePicture();
                Vector3 IntermediatePosition = CameraController.transform.position;

                CameraController.FrameSpot(SpotIndex, false);
                Vector3 TargetedPosition = CameraController.transform.position;

                CameraController.transform.position = SpotReturnPosition;

                PictureComposerData.Spot Spot = CameraController.PictureComposer.Data.GetSpot(SpotIndex);
                Bounds BoundsToShow = Bounds;
                if (Spot != null)
                {
                    BoundsToShow = Spot.Area.Bounds;
                    BoundsToShow.SetMinMax(CameraController.PictureComposer.GetWorldPosition(BoundsToShow.min), CameraController.PictureComposer.GetWorldPosition(BoundsToShow.max));
                }

                // Step 0 zooms out to the whole picture over ZoomOutDuration; step 1 zooms in to
                // the spot over ZoomInDuration.
                int Step = 0;
                while (Step < 2)
                {
                    var CameraSource = CameraController.transform;
                    var CurrentTarget = (Step == 0) ? IntermediatePosition : TargetedPosition;
                    var CurrentDuration = (Step == 0) ? ZoomOutDuration : ZoomInDuration;
                    Vector3 Velocity = Vector3.zero;
                    do
                    {
                        // A step ends once the camera is within 0.01 units of its target, or after
                        // a frame in which a query is pending.
                        if ((CurrentTarget - CameraSource.position).magnitude < 1.0e-2f) break;
                        // The velocity is kept between frames, so SmoothDamp eases the move over
                        // the step's duration.
                        CameraSource.position = Vector3.SmoothDamp(CameraSource.position, CurrentTarget, ref Velocity, CurrentDuration);
                        yield return null;
                    } while (this.m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined);
                    // A pending query ends the round without running the remaining step.
                    if (this.m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined) break;
                    ++Step;
                }
            } while (this.m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined);
        }

        // The handle and query are cleared before the event, so a handler can call QueryPlay,
        // which refuses while either is set.
        m_AnimationCoroutine = null;
        PlayerController.NavigationMode.Query Query = this.m_CurrentQuery;
        this.m_CurrentQuery = PlayerController.NavigationMode.Query.Undefined;
        if (this.OnQueryDone != null) this.OnQueryDone(this, Query);
    }

    private IEnumerator RotationCoroutine(Transform NodeToRotate, RotationAxis Axis, float MinAngle, float MaxAngle, float RotationSpeed)
    {
        // Each node starts turning in a random direction.
        float Direction = (UnityEngine.Random.value < 0.5f) ? 1.0f : -1.0f;

        while (true)
        {
            float CurrentAngle = 0.0f;
            switch (Axis)
            {
                case RotationAxis.X:
                    // localEulerAngles gives 0 to 360. The loops below bring the angle into -180
                    // to 180 so that negative limits compare correctly.
                    CurrentAngle = NodeToRotate.localEulerAngles.x;
                    break;
                case RotationAxis.Y:
                    CurrentAngle = NodeToRotate.localEulerAngles.y;
                    break;
                case RotationAxis.Z:
                    CurrentAngle = NodeToRotate.localEulerAngles.z;
                    break;
            }

            // The step scales with frame time: at 2.5 degrees per second and 0.02 s a frame, the
            // angle moves 0.05 degrees.
            CurrentAngle += Direction * RotationSpeed * Time.deltaTime;
            for (; CurrentAngle > 180.0f; CurrentAngle -= 360.0f) { }
            for (; CurrentAngle < -180.0f; CurrentAngle += 360.0f) { }

            // Passing a limit clamps the angle to it and reverses the direction. A node at 0 with
            // limits 15 to 50 snaps to 15 on the first frame and then rises.
            if (CurrentAngle < MinAngle)
            {
                CurrentAngle = MinAngle;
                Direction = 1.0f;
            }
            else if (CurrentAngle > MaxAngle)
            {
                CurrentAngle = MaxAngle;
                Direction = -1.0f;
            }

            switch (Axis)
            {
                case RotationAxis.X:
                    // Only the chosen axis is kept; the other two are reset to zero each frame.
                    NodeToRotate.localEulerAngles = new Vector3(CurrentAngle, 0.0f, 0.0f);
                    break;
                case RotationAxis.Y:
                    NodeToRotate.localEulerAngles = new Vector3(0.0f, CurrentAngle, 0.0f);
                    break;
                case RotationAxis.Z:
                    NodeToRotate.localEulerAngles = new Vector3(0.0f, 0.0f, CurrentAngle);
                    break;
            }

            yield return null;
        }
    }

    private IEnumerator InformationCyclingTextCoroutine(int InitialTextIndex = -1)
    {
        var TextArea = this.InformationPanel.GetComponentInChildren<Text>(true);

        // A negative index picks a random start. Any other index wraps by the text count, so 3
        // with two texts gives 1.
        m_CurrentInformationTextIndex = ((InitialTextIndex < 0) ? UnityEngine.Random.Range(0, m_InformationText.Length) : InitialTextIndex) % m_InformationText.Length;

        while (true)
        {
            TextArea.text = m_InformationText[m_CurrentInformationTextIndex];
            yield return new WaitForSeconds(InformationTextDisplayDuration);
            m_CurrentInformationTextIndex = (m_CurrentInformationTextIndex + 1) % m_InformationText.Length;
        }
    }

    #endregion

    #region Unity overrides

    private void Awake()
    {
        // Hidden until Initialize binds a controller. OnEnable also shows the canvas only once a
        // controller is bound.
        m_PlayerController = null;
        m_CurrentQuery = PlayerController.NavigationMode.Query.Undefined;
        m_AnimationCoroutine = null;
        if (this.StartPanel != null) this.StartPanel.gameObject.SetActive(false);
        if (this.InformationPanel != null) this.InformationPanel.gameObject.SetActive(false);
        this.ModeCanvas.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        StopAnimationCoroutine();
    }

    private void OnEnable()
    {
        // The first enable follows Awake, when no controller is bound yet, so the canvas stays
        // hidden then.
        if (this.m_PlayerController != null) ModeCanvas.gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        // The engine stops the tour with the object, so its handle and query are cleared too.
        StopAnimationCoroutine();
        try { ModeCanvas.gameObject.SetActive(false); } catch { };
    }

    #endregion
}
