/*
 * Builds a picture from a grid of textured chunk instances and provides masks that cover
 * everything around a chosen spot. Start calls CreateGrid, which checks Data and the prefab and
 * then runs a coroutine. Over several frames, the coroutine destroys any previous grid, creates
 * one unit-sized chunk per texture at the row and column read from the texture's name, loads
 * caption texts into Data, and activates the chunks. It then stores the grid and raises OnReady.
 * IsReady, PictureBounds and the relative-to-local and relative-to-world conversions all depend on
 * the bounds set during that build. ShowSpotMask and ShowSpotBorder place the five inner masks and
 * the border mask over a SpotController and fade them in through coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PictureComposer : MonoBehaviour
{
    public GameObject ChunckPrefab;
    public PictureComposerData Data;
    /// <summary>
    /// Used in the order top, left, centre, right, bottom: index 2 follows the spot and the other
    /// four fill the picture around it.
    /// </summary>
    public MeshRenderer[] IMasks;
    public MeshRenderer BMask;

    /// <summary>
    /// Stays false until the build coroutine finishes, and is false again during a rebuild, because
    /// m_Grid is cleared first.
    /// </summary>
    public bool IsReady { get { return m_Grid != null; } }
    public Vector2 PictureResolution { get { return m_PictureResolution; } }
    public Bounds PictureBounds
    {
        get
        {
            // Margin values are fractions measured from the bottom-left corner, so Right and Top
            // are positions, not widths: for a picture 4 wide with min -2, Left 0.1 and Right 0.9
            // give x from -1.6 to 1.6.
            var MinX = m_PictureBounds.min.x + m_PictureBounds.size.x * Data.Margin.Left;
            var MaxX = m_PictureBounds.min.x + m_PictureBounds.size.x * Data.Margin.Right;
            var MinY = m_PictureBounds.min.y + m_PictureBounds.size.y * Data.Margin.Bottom;
            var MaxY = m_PictureBounds.min.y + m_PictureBounds.size.y * Data.Margin.Top;

            return new Bounds() { min = new Vector3(MinX, MinY, 0.0f), max = new Vector3(MaxX, MaxY, 0.0f) };
        }
    }

    /// <summary>
    /// Relative 0..1 picture coordinates map to local units: for 4 columns and 3 rows, the bounds
    /// min is (-2, -1.5), so (0.5, 0.5) gives (0, 0) and (1, 1) gives (2, 1.5).
    /// </summary>
    public Vector3 GetLocalPosition(float RelativeX, float RelativeY) { return new Vector3(m_PictureBounds.min.x + m_PictureBounds.size.x * RelativeX, m_PictureBounds.min.y + m_PictureBounds.size.y * RelativeY, 0.0f); }
    public Vector3 GetLocalPosition(Vector3 RelativePosition) { return new Vector3(m_PictureBounds.min.x + m_PictureBounds.size.x * RelativePosition.x, m_PictureBounds.min.y + m_PictureBounds.size.y * RelativePosition.y, 0.0f); }
    /// <summary>
    /// The world versions only add the composer's position; its rotation and scale are not applied.
    /// </summary>
    public Vector3 GetWorldPosition(float RelativeX, float RelativeY) { return transform.position + new Vector3(m_PictureBounds.min.x + m_PictureBounds.size.x * RelativeX, m_PictureBounds.min.y + m_PictureBounds.size.y * RelativeY, 0.0f); }
    public Vector3 GetWorldPosition(Vector3 RelativePosition) { return transform.position + new Vector3(m_PictureBounds.min.x + m_PictureBounds.size.x * RelativePosition.x, m_PictureBounds.min.y + m_PictureBounds.size.y * RelativePosition.y, 0.0f); }

    public int RowCount { get { return Data != null ? Data.RowCount : 0; } }
    public int ColumnCount { get { return Data != null ? Data.ColumnCount : 0; } }

    public delegate void OnReadyMethod(PictureComposer Sender);
    public event OnReadyMethod OnReady;

    private GameObject[,] m_Grid;
    private Vector2 m_PictureResolution;
    private Bounds m_PictureBounds;

    private Transform[] m_IMasks;
    private Material[] m_IMaskMaterials;
    private Transform m_BMask;

    /// <summary>
    /// Target alpha for each inner mask's fade; Awake sets every entry to 0.5.
    /// </summary>
    private float[] m_MaximumAlpha_IMaskMaterials;

    private Material m_CenterIMaskMaterial;
    private Material m_BMaskMaterial;

    /// <summary>
    /// Kept so that a new fade can stop the running one first; otherwise two coroutines would write
    /// alpha to the same materials.
    /// </summary>
    private Coroutine m_IMasksFadeInCoroutine;
    private Coroutine m_BMaskFadeInCoroutine;

    public bool ShowSpotMask(SpotController SpotController) { return ShowSpotMask(SpotController, true); }
    public void HideSpotMask() { ShowSpotMask(null, false); }

    public bool ShowSpotBorder(SpotController SpotController) { return ShowSpotBorder(SpotController, true); }
    public void HideSpotBorder() { ShowSpotBorder(null, false); }

    private bool ShowSpotMask(SpotController SpotController, bool Visible)
    {
        if (Visible)
        {
            // Returns false and leaves the masks untouched when there is no spot or the spot has
            // no inner mask texture.
            if (SpotController == null || SpotController.Spot.IMaskTexture == null)
                return false;

            // The centre mask follows the spot by moving its parent, while the child's scale takes
            // the size of the spot's area quad.
            m_IMasks[2].parent.position = SpotController.transform.position;
            m_IMasks[2].localScale = new Vector3(SpotController.AreaQuad.localScale.x, SpotController.AreaQuad.localScale.y, 1.0f);
            m_CenterIMaskMaterial.mainTexture = SpotController.Spot.IMaskTexture;

            // The gaps between the spot's rendered bounds and the picture's edges set the size of
            // the four surrounding masks.
            var SpotBounds = m_IMasks[2].GetComponent<Renderer>().bounds;
            // The spot bounds are in world space, so the picture bounds are moved there too.
            var PictureWorldBounds = new Bounds(transform.position + m_PictureBounds.center, m_PictureBounds.size);

            var LeftDistance = SpotBounds.min.x - PictureWorldBounds.min.x;
            var RightDistance = PictureWorldBounds.max.x - SpotBounds.max.x;
            var TopDistance = PictureWorldBounds.max.y - SpotBounds.max.y;
            var BottomDistance = SpotBounds.min.y - PictureWorldBounds.min.y;

            // The top and bottom masks span the full picture width and sit halfway into the gap
            // above or below the spot; the left and right masks take the spot's height, so
            // together the four cover the picture outside the spot.
            m_IMasks[0].parent.position = new Vector3(PictureWorldBounds.center.x, m_IMasks[2].parent.position.y + TopDistance * 0.5f + SpotBounds.extents.y, PictureWorldBounds.center.z);
            m_IMasks[0].localScale = new Vector3(PictureWorldBounds.size.x, TopDistance, 1.0f);
            m_IMasks[1].parent.position = new Vector3(m_IMasks[2].parent.position.x - LeftDistance * 0.5f - SpotBounds.extents.x, m_IMasks[2].parent.position.y, PictureWorldBounds.center.z);
            m_IMasks[1].localScale = new Vector3(LeftDistance, m_IMasks[2].localScale.y, 1.0f);
            m_IMasks[3].parent.position = new Vector3(m_IMasks[2].parent.position.x + RightDistance * 0.5f + SpotBounds.extents.x, m_IMasks[2].parent.position.y, PictureWorldBounds.center.z);
            m_IMasks[3].localScale = new Vector3(RightDistance, m_IMasks[2].localScale.y, 1.0f);
            m_IMasks[4].parent.position = new Vector3(PictureWorldBounds.center.x, m_IMasks[2].parent.position.y - BottomDistance * 0.5f - SpotBounds.extents.y, PictureWorldBounds.center.z);
            m_IMasks[4].localScale = new Vector3(PictureWorldBounds.size.x, BottomDistance, 1.0f);

            if (m_IMasksFadeInCoroutine != null)
            {
                StopCoroutine(m_IMasksFadeInCoroutine);
                m_IMasksFadeInCoroutine = null;
            }

            m_IMasksFadeInCoroutine = StartCoroutine(FadeInForIMasks(0.5f));
        }

        // Hiding only deactivates the masks; their positions, scales and texture stay as last set.
        foreach (var IMask in m_IMasks)
            IMask.gameObject.SetActive(Visible);

        return true;
    }

    private IEnumerator FadeInForIMasks(float Duration)
    {
        foreach (var IMaskMaterial in m_IMaskMaterials)
        {
            // Every inner mask starts fully transparent, so each fade begins from zero even if the
            // previous one was cut short.
            IMaskMaterial.color = new Color(IMaskMaterial.color.r, IMaskMaterial.color.g, IMaskMaterial.color.b, 0.0f);
        }

        float StartTime = Time.time;
        float EndTime = StartTime + Duration;

        while (true)
        {
            // Progress comes from Time.time and is clamped to 0..1 by InverseLerp: 0.25 s into a
            // 0.5 s fade gives 0.5, so an inner mask with maximum 0.5 is at alpha 0.25.
            float Lerp = Mathf.InverseLerp(StartTime, EndTime, Time.time);

            for (int i = 0; i < m_IMaskMaterials.Length; i++)
            {
                var Color = m_IMaskMaterials[i].color;

                Color.a = Mathf.Lerp(0.0f, m_MaximumAlpha_IMaskMaterials[i], Lerp);

                m_IMaskMaterials[i].color = Color;
            }

            // The loop breaks only after writing the values for progress 1, so the final alpha is
            // set exactly before the coroutine clears its handle.
            if (Lerp >= 1.0f)
                break;

            yield return null;
        }

        m_IMasksFadeInCoroutine = null;
    }

    private bool ShowSpotBorder(SpotController SpotController, bool Visible)
    {
        if (Visible)
        {
            if (SpotController == null || SpotController.Spot.BMaskTexture == null)
                return false;

            m_BMask.parent.position = SpotController.transform.position;
            m_BMask.localScale = new Vector3(SpotController.AreaQuad.localScale.x, SpotController.AreaQuad.localScale.y, 1.0f);
            m_BMaskMaterial.mainTexture = SpotController.Spot.BMaskTexture;

            if (m_BMaskFadeInCoroutine != null)
            {
                StopCoroutine(m_BMaskFadeInCoroutine);
                m_BMaskFadeInCoroutine = null;
            }

            m_BMaskFadeInCoroutine = StartCoroutine(FadeInForBMask(0.5f));
        }

        m_BMask.gameObject.SetActive(Visible);

        return true;
    }

    private IEnumerator FadeInForBMask(float Duration)
    {
        m_BMaskMaterial.color = new Color(m_BMaskMaterial.color.r, m_BMaskMaterial.color.g, m_BMaskMaterial.color.b, 0.0f);

        float StartTime = Time.time;
        float EndTime = StartTime + Duration;

        while (true)
        {
            float Lerp = Mathf.InverseLerp(StartTime, EndTime, Time.time);

            Color Color = m_BMaskMaterial.color;

            // Unlike the inner masks, the border fades up to full opacity.
            Color.a = Mathf.Lerp(0.0f, 1.0f, Lerp);

            m_BMaskMaterial.color = Color;

            if (Lerp >= 1.0f)
                break;

            yield return null;
        }

        m_BMaskFadeInCoroutine = null;
    }

    private bool CreateGrid()
    {
        // Data must initialise and be valid, and the prefab needs a Renderer in its children; a
        // true result only means the build coroutine was started, not that the grid exists.
        if (Data == null || !Data.Initialize())
            return false;

        if (ChunckPrefab == null || ChunckPrefab.GetComponentInChildren<Renderer>() == null || !Data.IsValid)
        {
            return false;
        }

        StartCoroutine(CreateGridCoroutine());

        return true;
    }

    private IEnumerator CreateGridCoroutine()
    {
        // Clean previous generated chuncks

        if (m_Grid != null)
        {
            // Clearing m_Grid before destroying the chunks makes IsReady false for the whole
            // rebuild.
            var PreviousGrid = m_Grid;

            m_Grid = null;

            Debug.Log("Destroying previous grid");

            var Rows = PreviousGrid.GetLength(0);
            var Columns = PreviousGrid.GetLength(1);

            for (int Row = 0; Row < Rows; Row++)
            {
                for (int Column = 0; Column < Columns; Column++)
                {
                    // Each chunk's material is a copy made during the build, so it is destroyed
                    // along with its chunk.
                    Destroy(PreviousGrid[Row, Column].GetComponentInChildren<Renderer>().sharedMaterial);
                    Destroy(PreviousGrid[Row, Column]);
                }
            }

            yield return null;
        }

        Debug.LogFormat("New grid size : ({0} , {1})", RowCount, ColumnCount);

        GameObject[,] Grid;
        Vector2 PictureResolution = Vector2.zero;

        // Calculate grid position from grid center

        float DeltaX = (0.5f - (ColumnCount) * 0.5f);
        // These offsets centre the unit-sized chunks on the composer: with 4 columns DeltaX is
        // -1.5, so the column centres fall at -1.5, -0.5, 0.5 and 1.5 and the chunks span -2..2,
        // matching m_PictureBounds set after the loop.
        float DeltaY = (0.5f - (RowCount) * 0.5f);

        Debug.LogFormat("Creating new grid from position ({0:0.0}, {1:0.0}, 0.0)", DeltaX, DeltaY);

        Grid = new GameObject[RowCount, ColumnCount];

        // Instanciate all chuncks of the grid. Also calculate total image size from textures sizes

        foreach (var Texture in Data.Textures)
        {
            // Yielding once per texture spreads the instantiation over several frames.
            yield return null;

            // A missing texture ends the coroutine here: m_Grid stays null, OnReady is never
            // raised, and chunks created so far stay inactive.
            if (Texture == null)
                yield break;

            // find grid coordinates from texture name

            var Indexes = Texture.name.Split('.').Select(Part =>
            {
                // Name parts that are not non-negative integers are dropped, and the last two
                // numbers are taken as row and column, so a name like "chunk.2.5" places the
                // texture at row 2, column 5.
                int ConvertedValue;
                return int.TryParse(Part, out ConvertedValue) ? ConvertedValue : -1;
            }).Where(Value => (Value >= 0)).ToArray();

            // A name with fewer than two numbers also ends the build without a grid.
            if (Indexes.Length < 2)
                yield break;

            int Row = Indexes[Indexes.Length - 2];
            int Column = Indexes[Indexes.Length - 1];

            // instanciate new chunck

            Grid[Row, Column] = GameObject.Instantiate(ChunckPrefab, transform);

            // Row 0 is placed at the top: with 3 rows DeltaY is -1, so row 0 lands at y = 1 and
            // row 2 at y = -1.
            Grid[Row, Column].transform.localPosition = new Vector3(DeltaX + Column, DeltaY + (RowCount - 1 - Row), 0.0f);
            // Chunks stay hidden until the loop below shows all of them at once.
            Grid[Row, Column].SetActive(false);

            var Renderer = Grid[Row, Column].GetComponentInChildren<Renderer>();

            // Each chunk gets its own material copy, so setting its texture does not change the
            // shared prefab material; the copy is destroyed with the grid.
            Renderer.material = new Material(Renderer.sharedMaterial);
            Renderer.material.mainTexture = Texture;

            // Only row 0 adds widths and only column 0 adds heights, so the resolution is the top
            // row's width by the first column's height.
            if (Row == 0)
                PictureResolution.x += Texture.width;

            if (Column == 0)
                PictureResolution.y += Texture.height;
        }

        m_PictureBounds.SetMinMax(new Vector3(-ColumnCount * 0.5f, -RowCount * 0.5f, 0.0f), new Vector3(ColumnCount * 0.5f, RowCount * 0.5f, 0.0f));

        yield return null;

        Debug.LogFormat("New grid created for the picture ({0} x {1})", PictureResolution.x, PictureResolution.y);

        // compatibility with old spot captions and texts

        string[] SplittingStrings = new string[] { "\r\n", "\n", "\r" };

        // Both caption files are optional resources; each is split into non-empty lines and passed
        // to Data, the picture captions with false and the movie captions with true.
        var PictureCaptions = Resources.Load<TextAsset>("pictures/captions");

        if (PictureCaptions != null)
            Data.UpdateOldPictureTexts(PictureCaptions.text.Split(SplittingStrings, StringSplitOptions.RemoveEmptyEntries), false);

        var MovieCaptions = Resources.Load<TextAsset>("movies/captions");

        if (MovieCaptions != null)
            Data.UpdateOldPictureTexts(MovieCaptions.text.Split(SplittingStrings, StringSplitOptions.RemoveEmptyEntries), true);

        // show result of all texts loading in the console

        Debug.LogFormat("Captions for \"old pictures\" embedded : {0} items ", Data.SpotOldPictures.Length);
        Debug.LogFormat("Titles and texts for spots embedded : {0} items ", Data.SpotCount);

        // display the new created grid

        for (int Row = 0; Row < RowCount; Row++)
        {
            // All chunks are activated together, only after the captions have loaded.
            for (int Column = 0; Column < ColumnCount; Column++)
            {
                Grid[Row, Column].SetActive(true);
            }
        }

        // The grid and resolution are set only now, so IsReady turns true just before OnReady is
        // raised; the camera controller frames the picture from this event.
        m_Grid = Grid;
        m_PictureResolution = PictureResolution;

        if (OnReady != null)
            OnReady(this);
    }

    void Awake()
    {
        m_Grid = null;
        m_PictureResolution = Vector2.zero;
        m_PictureBounds = new Bounds(Vector3.zero, Vector3.zero);

        // IMasks[2] is the centre mask whose texture changes for each spot; shared materials are
        // used, so colour and texture changes reach every renderer that uses them.
        m_CenterIMaskMaterial = IMasks[2].sharedMaterial;
        m_IMasks = IMasks.Select(Item => Item.transform).ToArray();
        m_IMaskMaterials = IMasks.Select(Item => Item.sharedMaterial).ToArray();
        m_BMask = BMask.transform;
        m_BMaskMaterial = BMask.sharedMaterial;
        m_MaximumAlpha_IMaskMaterials = m_IMaskMaterials.Select(Item => 0.5f).ToArray();

        m_IMasksFadeInCoroutine = null;
        m_BMaskFadeInCoroutine = null;

        // Both masks start hidden; hiding needs no spot and always returns true.
        HideSpotMask();
        HideSpotBorder();
    }

    void Start()
    {
        // The build coroutine yields at least once before raising OnReady, so components that
        // subscribe in their Start on the same frame still receive the event.
        CreateGrid();
    }
}
