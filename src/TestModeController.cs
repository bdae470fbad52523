/*
 * Tours the camera over the picture. After play, each round resets the view, pauses, zooms out to
 * the whole picture, outlines a random spot's bounds, zooms in to the spot and fades the outline
 * out. QueryPause and QueryStop only set the pending query. The tour checks it between phases,
 * then removes the outline, clears its handle and the query, and reports that query through
 * OnQueryDone. QueryPlay reports Play at once.
 */
using UnityEngine;
using System.Collections;

public class TestModeController : MonoBehaviour, PlayerController.NavigationMode.IController
{
    #region Private and protected attributes

    private PlayerController m_PlayerController;
    /// <summary>
    /// Undefined while nothing is pending. QueryPause or QueryStop sets it, and the end of the tour
    /// clears it.
    /// </summary>
    private PlayerController.NavigationMode.Query m_CurrentQuery;
    private Coroutine m_AnimationCoroutine;
    private static readonly string[] c_ModeNames = new string[] { "Sleep mode", "Mode veille" };

    #endregion

    #region Public properties to check or adjust behaviour / settings / appearance

    public bool IsAvailable;
    public float BreakDurationOnCurrentSpot = 2.0f;
    public float ZoomOutDuration = 0.5f;
    public float ZoomInDuration = 1.5f;
    public float BoundsFadeOutDuration = 1.5f;

    #endregion

    #region Public IController interface

    bool PlayerController.NavigationMode.IController.IsAvailable { get { return this.IsAvailable; } }

    public string GetModeName(PictureComposerData.Language Language)
    {
        int LanguageIndex = (int)Language;
        // A language index past the end of the table falls back to the first name.
        return (LanguageIndex < c_ModeNames.Length) ? c_ModeNames[LanguageIndex] : c_ModeNames[0];
    }

    public bool Initialize(PlayerController PlayerController)
    {
        // Only the first call binds a controller.
        if (m_PlayerController != null) return false;

        m_PlayerController = PlayerController;
        m_CurrentQuery = PlayerController.NavigationMode.Query.Undefined;

        return true;
    }

    public void ResetResolution()
    {
        // Stopping clears the handle and any pending query, so the QueryPlay that follows is not
        // refused.
        StopAnimationCoroutine();
        QueryPlay();
    }

    public bool QueryPlay()
    {
        if ((m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined) || (m_AnimationCoroutine != null) ||
            (this.m_PlayerController.CameraController == null) || (this.m_PlayerController.CameraController.PictureComposer == null)) return false;

        this.m_AnimationCoroutine = StartCoroutine(AnimationCoroutine(this.m_PlayerController.CameraController.PictureComposer));

        // Play is reported as soon as the tour starts. Pause and Stop are reported by the tour
        // when it ends.
        if (this.OnQueryDone != null) this.OnQueryDone(this, PlayerController.NavigationMode.Query.Play);

        return true;
    }

    public bool QueryPause()
    {
        // A pause or stop is only recorded here; the tour reaches it at its next check.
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
        PictureCameraController CameraController = m_PlayerController.CameraController;
        Bounds Bounds = CameraController.CameraBounds;

        // Wait first frame
        yield return null;

        while (true)
        {
            CameraController.ResetView();

            float StartTime, EndTime;

            StartTime = Time.time;
            EndTime = StartTime + BreakDurationOnCurrentSpot;
            while ((Time.time <= EndTime) && (this.m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined)) yield return null;
            // A query that arrives during the break ends the tour before any move.
            if (this.m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined) break;

            // Integer Range excludes the upper bound, so the index runs from 0 to SpotCount - 1.
            int SpotIndex = UnityEngine.Random.Range(0, PictureComposer.Data.SpotCount);
            Vector3 SpotReturnPosition = CameraController.transform.position;

            CameraController.FrameWholePicture();
            Vector3 IntermediatePosition = CameraController.transform.position;

            CameraController.FrameSpot(SpotIndex, false);
            Vector3 TargetedPosition = CameraController.transform.position;

            // The framing calls move the camera at once. Their positions are read back and the
            // camera is restored, so the moves below can ease between them.
            CameraController.transform.position = SpotReturnPosition;

            PictureComposerData.Spot Spot = CameraController.PictureComposer.Data.GetSpot(SpotIndex);
            Bounds BoundsToShow = Bounds;
            // Without a spot, the whole camera bounds are outlined. Otherwise the corners of the
            // spot area are mapped through GetWorldPosition.
            if (Spot != null)
            {
                BoundsToShow = Spot.Area.Bounds;
                BoundsToShow.SetMinMax(CameraController.PictureComposer.GetWorldPosition(BoundsToShow.min), CameraController.PictureComposer.GetWorldPosition(BoundsToShow.max));
            }

            int Step = 0;
            while (Step < 2)
            {
                var CameraSource = CameraController.transform;
                var CurrentTarget = (Step == 0) ? IntermediatePosition : TargetedPosition;
                Vector3 Velocity = Vector3.zero;
                // A query does not cut a move short. The move runs until the camera is within 0.01
                // units of the target, and the query is checked afterwards.
                while (true)
                {
                    if ((CurrentTarget - CameraSource.position).magnitude < 1.0e-2f) break;
                    CameraSource.position = Vector3.SmoothDamp(CameraSource.position, CurrentTarget, ref Velocity, (Step == 0) ? ZoomOutDuration : ZoomInDuration);
                    yield return null;
                }

                // The outline appears once the camera has zoomed out, before the zoom in.
                if (Step == 0) m_PlayerController.SetDrawBounds(0, "Target spot", BoundsToShow, Color.white, true, true);

                if (this.m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined) break;
                ++Step;
            }

            if (this.m_CurrentQuery == PlayerController.NavigationMode.Query.Undefined)
            {
                // The outline is set again, with the fifth argument false, before its alpha fades.
                m_PlayerController.SetDrawBounds(0, "Target spot", BoundsToShow, Color.white, false, true);

                StartTime = Time.time;
                EndTime = StartTime + BoundsFadeOutDuration;
                // Alpha falls linearly from 1 to 0 across BoundsFadeOutDuration. The shadow layers
                // share their items, so the shadow is scaled by ShadowIntensity; for example
                // halfway with an intensity of 0.4 gives 0.2.
                while (Time.time <= EndTime)
                {
                    float CurrentValue = 1.0f - (Mathf.InverseLerp(StartTime, EndTime, Time.time));
                    m_PlayerController.UpdateDrawColorAlpha(0, "Target spot", CurrentValue);
                    m_PlayerController.UpdateDrawColorAlpha(CameraDirectDraw.ShadowLayer, "Target spot", CurrentValue * m_PlayerController.ShadowIntensity);
                    yield return null;
                }
                // The fade always runs to its end, even if a query arrives meanwhile. The outline
                // is then removed and the query checked.
                m_PlayerController.UnsetDraw("Target spot");
                if (this.m_CurrentQuery != PlayerController.NavigationMode.Query.Undefined) break;
                continue;
            }
            // Reached only when a query ended the zoom steps.
            break;

        }

        // Removes the outline on every exit path, including a query during the break or a zoom.
        m_PlayerController.UnsetDraw("Target spot");
        // The handle and query are cleared before the event, so a handler may call QueryPlay again
        // at once.
        m_AnimationCoroutine = null;
        PlayerController.NavigationMode.Query Query = this.m_CurrentQuery;
        this.m_CurrentQuery = PlayerController.NavigationMode.Query.Undefined;
        if (this.OnQueryDone != null) this.OnQueryDone(this, Query);
    }

    #endregion

    #region Unity overrides

    private void Awake()
    {
        m_PlayerController = null;
        m_CurrentQuery = PlayerController.NavigationMode.Query.Undefined;
        m_AnimationCoroutine = null;
    }

    private void OnDestroy()
    {
        // Stops a running tour; no OnQueryDone is raised for it.
        StopAnimationCoroutine();
    }

    #endregion
}
