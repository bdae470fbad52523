/*
 * Loops a camera animation once the picture composer reports ready. Each pass resets the view,
 * waits two seconds, zooms halfway out, then eases to a random point inside the camera bounds.
 * Start hooks the ready and resolution events and OnDestroy unhooks them. A resolution change
 * restarts the loop only if it was running, and the coroutine handle prevents a second loop.
 */
using UnityEngine;
using System.Collections;

public class TestAnimationController : MonoBehaviour
{
    #region Private and protected attributes

    private Coroutine m_AnimationCoroutine;

    #endregion

    #region Public properties to check or adjust behaviour / settings / appearance

    public PictureCameraController CameraController;

    #endregion

    #region Public methods
    #endregion

    #region Private methods

    private bool StartCameraAnimation()
    {
        // Refuses a second loop, and needs a camera controller that has a picture composer.
        if ((m_AnimationCoroutine != null) || (this.CameraController == null) || (this.CameraController.PictureComposer == null)) return false;

        m_AnimationCoroutine = StartCoroutine(CameraAnimationCoroutine(this.CameraController.PictureComposer));

        return true;
    }

    private bool StopCameraAnimation()
    {
        if (this.m_AnimationCoroutine == null) return false;

        StopCoroutine(this.m_AnimationCoroutine);
        this.m_AnimationCoroutine = null;

        return true;
    }

    private IEnumerator CameraAnimationCoroutine(PictureComposer PictureComposer)
    {
        Bounds Bounds = CameraController.CameraBounds;

        // Wait first frame
        yield return null;

        while (true)
        {
            CameraController.ResetView();

            yield return new WaitForSeconds(2.0f);

            float X = UnityEngine.Random.Range(Bounds.min.x, Bounds.max.x);
            float Y = UnityEngine.Random.Range(Bounds.min.y, Bounds.max.y);
            // The distance is drawn between MinimumDistance and half of MaximumDistance, and the
            // camera sits at -Z.
            float Z = UnityEngine.Random.Range(CameraController.MinimumDistance, CameraController.MaximumDistance * 0.5f);
            // The margin is half the room left once the viewport at that distance is taken from
            // the bounds. With bounds of 20 by 10 and a viewport of 8 by 4, the margin is 6 by 3,
            // so a drawn X of 9 clamps to 6.
            var RemainingMargin = (new Vector2(Bounds.size.x, Bounds.size.y) - CameraController.GetViewportSize(Z)) * 0.5f;
            var FinalTarget = new Vector3(Mathf.Clamp(X, -RemainingMargin.x, RemainingMargin.x), Mathf.Clamp(Y, -RemainingMargin.y, RemainingMargin.y), -Z);

            int Step = 0;
            while (Step < 2)
            {
                var CameraSource = CameraController.transform;
                // Step 0 keeps x and y and moves z halfway toward -MaximumDistance. From z = -4
                // with a maximum of 10, the target z is -7.
                var CurrentTarget = (Step == 0) ? new Vector3(CameraSource.position.x, CameraSource.position.y, Mathf.Lerp(CameraSource.position.z, -CameraController.MaximumDistance, 0.5f)) : FinalTarget;
                var CurrentDuration = (Step == 0) ? 0.5f : 1.5f;
                // There is no exit on query here; the loop runs until StopCameraAnimation or until
                // the object is destroyed. The velocity is kept between frames, so SmoothDamp
                // eases the move over the step's duration.
                var Velocity = Vector3.zero;
                while (true)
                {
                    if ((CurrentTarget - CameraSource.position).magnitude < 1.0e-2f) break;
                    CameraSource.position = Vector3.SmoothDamp(CameraSource.position, CurrentTarget, ref Velocity, CurrentDuration);

                    yield return null;
                }

                ++Step;
            }
        }
    }

    #endregion

    #region Unity overrides

    private void Awake()
    {
        m_AnimationCoroutine = null;
    }

    private void OnDestroy()
    {
        if ((this.CameraController != null) && (this.CameraController.PictureComposer != null))
        {
            this.CameraController.PictureComposer.OnReady -= PictureComposer_OnReady;
            this.CameraController.OnResolutionChanged -= CameraController_OnResolutionChanged;
        }

        // Coroutines stop with the destroyed object, so only the handle is cleared here.
        m_AnimationCoroutine = null;
    }

    private void Start()
    {
        // Without a camera controller or picture composer, no events are hooked and the animation
        // never starts.
        if ((this.CameraController != null) && (this.CameraController.PictureComposer != null))
        {
            this.CameraController.PictureComposer.OnReady += PictureComposer_OnReady;
            this.CameraController.OnResolutionChanged += CameraController_OnResolutionChanged;
        }
    }

    #endregion

    #region Events management

    private void PictureComposer_OnReady(PictureComposer Sender)
    {
        StartCameraAnimation();
    }

    private void CameraController_OnResolutionChanged(PictureCameraController Sender)
    {
        // Restarts only a running loop, so a resolution change before the ready event starts
        // nothing.
        if (StopCameraAnimation()) StartCameraAnimation();
    }

    #endregion
}
