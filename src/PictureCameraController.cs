/*
 * Frames a perspective camera on the picture built by a PictureComposer, or on one of its spots,
 * by moving the camera back along negative z until the chosen area fits the view. The whole
 * picture is framed when the composer raises OnReady, and again whenever Update sees the camera's
 * pixel size change, which is then reported through OnResolutionChanged. Each framing recomputes
 * the maximum distance, the viewport size at that distance and CameraBounds, and GetViewportSize
 * relies on these values.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PictureCameraController : MonoBehaviour
{
    public float MinimumDistance = 0.5f;

    public PictureComposer PictureComposer;

    public float MaximumDistance { get { return m_MaximumDistance; } }
    /// <summary>
    /// Box the camera may move in: x and y span the framed area, and z runs from -MaximumDistance
    /// to -MinimumDistance.
    /// </summary>
    public Bounds CameraBounds { get { return m_CameraBounds; } }

    public float ViewportRatio { get { return m_Camera.aspect; } }

    public delegate void OnResolutionChangedMethod(PictureCameraController Sender);
    public event OnResolutionChangedMethod OnResolutionChanged;

    private Camera m_Camera;
    private Vector2 m_CameraSize;
    private Vector2 m_ViewportSizeAtMaximumDistance;
    /// <summary>
    /// Distance at which the framed area just fits the view; it is 50 until the first framing.
    /// </summary>
    private float m_MaximumDistance;
    private Bounds m_CameraBounds;

    public void ResetView()
    {
        // Only the rotation is reset; the position stays where the last framing put it.
        transform.localRotation = Quaternion.identity;
    }

    public Vector2 GetViewportSize(float Distance)
    {
        if (PictureComposer == null || !PictureComposer.IsReady)
            return Vector2.zero;

        // Visible size grows linearly with distance: an area framed as 4 x 2.67 at a maximum
        // distance of 2.31 shows 2 x 1.33 at 1.155.
        float Ratio = Distance / m_MaximumDistance;

        return new Vector2(m_ViewportSizeAtMaximumDistance.x * Ratio, m_ViewportSizeAtMaximumDistance.y * Ratio);
    }

    public void FrameWholePicture()
    {
        SetCameraView(PictureComposer.transform.position, PictureComposer.PictureBounds);
    }

    public bool FrameSpot(int Index, bool IncludeTextArea)
    {
        // When GetSpot returns null, the overload below returns false and the view is left
        // unchanged.
        return FrameSpot(PictureComposer.Data.GetSpot(Index), IncludeTextArea);
    }

    public bool FrameSpot(PictureComposerData.Spot Spot, bool IncludeTextArea)
    {
        if (Spot == null)
            return false;

        var AreaBounds = Spot.Area.Bounds;

        // Growing the area to include the text sub-area keeps the spot's caption in frame as well.
        if (IncludeTextArea)
            AreaBounds.Encapsulate(Spot.TextSubArea.Bounds);

        return FrameBounds(AreaBounds);
    }

    public bool FrameBounds(Bounds AreaBounds)
    {
        // Spot bounds are in relative 0..1 picture coordinates and are converted to positions
        // relative to the composer before framing, as the whole picture's bounds are.
        AreaBounds.SetMinMax(PictureComposer.GetLocalPosition(AreaBounds.min), PictureComposer.GetLocalPosition(AreaBounds.max));

        SetCameraView(PictureComposer.transform.position, AreaBounds);

        return true;
    }

    private void PictureComposer_OnReady(PictureComposer Sender)
    {
        FrameWholePicture();
    }

    private void SetCameraView(Vector3 Origin, float CenterX, float CenterY, float SizeX, float SizeY)
    {
        SetCameraView(Origin, new Bounds(new Vector3(CenterX, CenterY), new Vector3(SizeX, SizeY)));
    }

    private void SetCameraView(Vector3 Origin, Vector3 Center, Vector3 Size)
    {
        SetCameraView(Origin, new Bounds(Center, Size));
    }

    private void SetCameraView(Vector3 Origin, Bounds AreaBounds)
    {
        var AreaRatio = AreaBounds.size.x / AreaBounds.size.y;

        var HalfFieldOfView = m_Camera.fieldOfView * Mathf.Deg2Rad * 0.5f;

        // Distance that fits the area's height: with a 60° field of view, tan(30°) ≈ 0.577, so a 4
        // x 2 area with a half-height of 1 needs about 1.73.
        m_MaximumDistance = AreaBounds.extents.y / Mathf.Tan(HalfFieldOfView);

        // When the camera is narrower than the area (for example aspect 1.5 against ratio 2), the
        // width is the limit, so the distance grows by 2 / 1.5 to about 2.31 and the viewport
        // becomes 4 x 2.67; otherwise the height fits exactly and extra width shows at the sides.
        if (m_Camera.aspect < AreaRatio)
        {
            m_MaximumDistance *= AreaRatio / m_Camera.aspect;
            m_ViewportSizeAtMaximumDistance = new Vector2(AreaBounds.size.x, AreaBounds.size.x / m_Camera.aspect);
        }
        else
        {
            m_ViewportSizeAtMaximumDistance = new Vector2(AreaBounds.size.y * m_Camera.aspect, AreaBounds.size.y);
        }

        m_CameraBounds.SetMinMax(
            new Vector3(AreaBounds.min.x, AreaBounds.min.y, -m_MaximumDistance),
            new Vector3(AreaBounds.max.x, AreaBounds.max.y, -MinimumDistance));

        // The camera is centred on the area in x and y, sits at -MaximumDistance in z, and is
        // offset by the composer's position.
        transform.position = Origin + new Vector3(m_CameraBounds.center.x, m_CameraBounds.center.y, -m_MaximumDistance);
    }

    void Awake()
    {
        m_Camera = GetComponent<Camera>();

        m_CameraSize = m_Camera.pixelRect.size;

        m_MaximumDistance = 50.0f;
        m_CameraBounds = new Bounds(Vector3.zero, Vector3.zero);
        // Placeholder bounds until the first framing, in the same z order as the framing's.
        m_CameraBounds.SetMinMax(new Vector3(0.0f, 0.0f, -m_MaximumDistance), new Vector3(0.0f, 0.0f, -MinimumDistance));
        m_ViewportSizeAtMaximumDistance = Vector2.zero;
    }

    void OnDestroy()
    {
        if (PictureComposer != null)
            PictureComposer.OnReady -= PictureComposer_OnReady;
    }

    void Start()
    {
        // The handler is attached in Start and removed in OnDestroy, so the composer does not keep
        // calling a destroyed controller.
        if (PictureComposer != null)
            PictureComposer.OnReady += PictureComposer_OnReady;
    }

    void Update()
    {
        if (PictureComposer != null)
        {
            // The cached pixel size is compared every frame to catch resolution and window
            // changes; the picture is reframed as a whole before listeners are told, so any spot
            // framing is dropped.
            if (!m_Camera.pixelRect.size.Equals(m_CameraSize))
            {
                m_CameraSize = m_Camera.pixelRect.size;

                PictureComposer_OnReady(PictureComposer);

                if (OnResolutionChanged != null)
                    OnResolutionChanged(this);
            }
        }
    }
}
