/*
 * Stores the layout data for a picture made of a grid of tile textures: rectangular spots in
 * normalized 0..1 coordinates, each with per-language titles and short texts and optional masks,
 * plus lists of old pictures and movies per spot built from tab-separated lines.
 * SetupOldPictureData adds entries from those lines, and UpdateOldPictureTexts later rewrites only
 * their legend texts. Initialize must run before RowCount, ColumnCount and IsValid mean anything,
 * because the row and column counts are not serialized. Initialize derives the grid size from the
 * texture names, hands each spot its mask textures and alpha array from SpotMasks, and fills each
 * non-region spot's four direction-indexed neighbour lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Video;
using UnityEngine.Networking;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "New Picture Composer Data", menuName = "Data/Picture Composer")]
public class PictureComposerData:ScriptableObject
{
    /// <summary>
    /// Page break markup: GetTitles and GetShortTexts split the stored text on it, and each
    /// resulting piece is one page.
    /// </summary>
    private static readonly string[] c_PageBreakMarkups = new string[] { "<pagebreak>" };
    /// <summary>
    /// Line break markup: titles turn it into a space, while short texts turn it into a blank line.
    /// </summary>
    private static readonly string[] c_LineBreakMarkups = new string[] { "<linebreak>" };
    /// <summary>
    /// Static, so it is shared by every asset; FirstTitle and FirstShortText read their text in
    /// this language.
    /// </summary>
    public static Language SelectedGlobalLanguage = Language.English;
    /// <summary>
    /// The integer value of each direction indexes the four neighbour lists in Spot and the four
    /// sorted lists in Initialize, so the order and the count of four must stay in step with those
    /// arrays.
    /// </summary>
    public enum Direction
    {
        Up,
        Right,
        Down,
        Left
    };
    /// <summary>
    /// The integer value of each language indexes the title and short text arrays of Spot. Stored
    /// arrays shorter than the enum give empty text on read and are grown by the setters.
    /// </summary>
    public enum Language
    {
        English,
        French,
        Dutch,
        German
    };
    [Serializable]
    public class Area
    {
        [SerializeField]
        private float m_Left;
        [SerializeField]
        private float m_Right;
        [SerializeField]
        private float m_Top;
        [SerializeField]
        private float m_Bottom;

        public float Left
        {
            get { return m_Left; }
            set
            {
                m_Left = Mathf.Clamp01(value);
            }
        }

        public float Right
        {
            get { return m_Right; }
            set
            {
                m_Right = Mathf.Clamp01(value);
            }
        }

        public float Top
        {
            get { return m_Top; }
            set
            {
                m_Top = Mathf.Clamp01(value);
            }
        }

        public float Bottom
        {
            get { return m_Bottom; }
            set
            {
                m_Bottom = Mathf.Clamp01(value);
            }
        }

        /// <summary>
        /// Maps x to Left and y to Bottom; z is dropped on set and is 0 on get.
        /// </summary>
        public Vector3 Minimum
        {
            get { return new Vector3(m_Left, m_Bottom, 0.0f); }
            set
            {
                m_Left = Mathf.Clamp01(value.x);
                m_Bottom = Mathf.Clamp01(value.y);
            }
        }

        public Vector3 Maximum
        {
            get { return new Vector3(m_Right, m_Top, 0.0f); }
            set
            {
                m_Right = Mathf.Clamp01(value.x);
                m_Top = Mathf.Clamp01(value.y);
            }
        }

        public Vector3 Size
        {
            get { return new Vector3(m_Right - m_Left, m_Top - m_Bottom, 0.0f); }
        }

        /// <summary>
        /// Setting goes through Minimum and Maximum, so each edge is clamped on its own. For
        /// example, x from -0.2 to 0.5 gives Left 0 and Right 0.5, which moves the centre from 0.15
        /// to 0.25.
        /// </summary>
        public Bounds Bounds
        {
            get { return new Bounds(Center, Size); }
            set
            {
                Minimum = value.min;
                Maximum = value.max;
            }
        }

        public Vector3 Center
        {
            get { return new Vector3((m_Right + m_Left) * 0.5f, (m_Top + m_Bottom) * 0.5f, 0.0f); }
        }

        /// <summary>
        /// Half of Size on each axis.
        /// </summary>
        public Vector3 Extends
        {
            get { return new Vector3((m_Right - m_Left) * 0.5f, (m_Top - m_Bottom) * 0.5f, 0.0f); }
        }

        /// <summary>
        /// Defaults to the whole unit square.
        /// </summary>
        public Area()
        {
            m_Left = 0.0f;
            m_Right = 1.0f;
            m_Top = 1.0f;
            m_Bottom = 0.0f;
        }
    }
    [Serializable]
    public class SpotMask
    {
        public string SpotIdentifier;
        public Texture[] Textures;
    }
    [Serializable]
    public class OldPictureData
    {
        public Sprite Sprite;
        public string SpriteUrl;
        public string[] LegendTexts;
    }
    [Serializable]
    public class OldMovieData
    {
        public VideoClip Video;
        public string VideoUrl;
        public string[] LegendTexts;
    }
    [Serializable]
    public class SpotOldPicture
    {
        public string SpotIdentifier;
        public OldPictureData[] Data;
        public OldMovieData[] MovieData;
    }
    [Serializable]
    public class RegionData
    {
        public string SpotIdentifier;
        public Color MainColor;
    }
    [SerializeField]
    private Area m_MarginArea = new Area();
    [SerializeField]
    private List<Spot> m_Spots = new List<Spot>();
    /// <summary>
    /// Not serialized: these counts are zero after loading until a successful Initialize sets them.
    /// </summary>
    private int m_RowCount;
    private int m_ColumnCount;

    /// <summary>
    /// Grid tiles; each name must contain at least two non-negative integer parts separated by
    /// dots, and the last two are read as the zero-based row and column.
    /// </summary>
    public Texture[] Textures;
    public SpotMask[] SpotMasks;
    public SpotOldPicture[] SpotOldPictures;
    public RegionData[] Regions;

    /// <summary>
    /// Leaves an empty array rather than null, so UpdateOldPictureTexts keeps returning true and
    /// SetupOldPictureData starts from nothing.
    /// </summary>
    public void ClearOldPictureData()
    {
        SpotOldPictures = new SpotOldPicture[]{};
    }

    /// <summary>
    /// Appends one picture or movie entry per usable line to the matching spot, creating the spot
    /// entry if needed. Lines with fewer than five tab-separated fields, or whose first field lacks
    /// a recognised prefix, are skipped. Feeding the same lines twice adds the entries twice.
    /// Returns false only for null input.
    /// </summary>
    public bool SetupOldPictureData(IEnumerable<string> CsvContent, bool ForMovie)
    {
        if (CsvContent == null)
        {
            return false;
        }

        // The local list shadows the field. New spot entries reach the field only at the end of
        // the method.
        List<SpotOldPicture> SpotOldPictures = (this.SpotOldPictures != null) ? this.SpotOldPictures.ToList() : new List<SpotOldPicture>();
        foreach (string Line in CsvContent)
        {
            string SpotIdentifier;
            // Field 0 is both the identifier source and the stored URL; fields 1 to 4 are the
            // legend texts.
            string[] Fields = Line.Split('\t');
            if (Fields.Length >= 5)
            {
                SpotIdentifier = Fields[0].Trim();
                if (SpotIdentifier.StartsWith("Spot.ZONE."))
                {
                    // Keeps only the third dot part, so "Spot.ZONE.7.x" gives "7", and
                    // "Spot.ZONE." gives an empty identifier.
                    string[] SubFields = SpotIdentifier.Split('.').Skip(2).Take(1).ToArray();
                    if (SubFields.Length < 1)
                    {
                        continue;
                    }
                    SpotIdentifier = string.Join(".", SubFields);
                }
                else
                if (SpotIdentifier.StartsWith("Spot."))
                {
                    // Keeps the second and third dot parts, so "Spot.A.B.C" gives "A.B", while
                    // "Spot.A" has only one part and the line is skipped.
                    string[] SubFields = SpotIdentifier.Split('.').Skip(1).Take(2).ToArray();
                    if (SubFields.Length < 2)
                    {
                        continue;
                    }
                    SpotIdentifier = string.Join(".", SubFields);
                }
                else
                {
                    continue;
                }
                SpotOldPicture SpotOldPicture = SpotOldPictures.FirstOrDefault((Item) => { return Item.SpotIdentifier.Equals(SpotIdentifier); });
                if (SpotOldPicture == null)
                {
                    SpotOldPicture = new SpotOldPicture()
                    {
                        SpotIdentifier = SpotIdentifier,
                        Data = new OldPictureData[] { },
                        MovieData = new OldMovieData[] { }
                    };
                    SpotOldPictures.Add(SpotOldPicture);
                }
                if (!ForMovie)
                {
                    // The array is rebuilt for every line because arrays cannot grow; existing
                    // spot entries get their new array here, inside the loop.
                    List<OldPictureData> OldPictureData = (SpotOldPicture.Data != null) ? SpotOldPicture.Data.ToList() : new List<OldPictureData>();
                    OldPictureData.Add(new OldPictureData()
                    {
                        SpriteUrl = Fields[0],
                        Sprite = null,
                        LegendTexts = new string[4] { Fields[4].Trim(), Fields[1].Trim(), Fields[2].Trim(), Fields[3].Trim() }
                    });
                    SpotOldPicture.Data = OldPictureData.ToArray();
                }
                else
                {
                    List<OldMovieData> OldMovieData = (SpotOldPicture.MovieData != null) ? SpotOldPicture.MovieData.ToList() : new List<OldMovieData>();
                    OldMovieData.Add(new OldMovieData()
                    {
                        VideoUrl = Fields[0],
                        Video = null,
                        LegendTexts = new string[4] { Fields[4].Trim(), Fields[1].Trim(), Fields[2].Trim(), Fields[3].Trim() }
                    });
                    SpotOldPicture.MovieData = OldMovieData.ToArray();
                }
            }
        }

        // Writes back the list, which now includes any spot entries created in the loop.
        this.SpotOldPictures = SpotOldPictures.ToArray();

        return true;
    }

    /// <summary>
    /// Uses the same identifier rules as SetupOldPictureData but never adds entries. It only
    /// replaces the legend texts of entries whose URL equals the line's raw first field. Returns
    /// false when the input is null or no old picture data exists yet.
    /// </summary>
    public bool UpdateOldPictureTexts(IEnumerable<string> CsvContent, bool ForMovie)
    {
        if (CsvContent == null || SpotOldPictures == null)
        {
            return false;
        }

        foreach (string Line in CsvContent)
        {
            string[] Fields = Line.Split('\t');
            if (Fields.Length >= 5)
            {
                string SpotIdentifier = Fields[0].Trim();
                if (SpotIdentifier.StartsWith("Spot.ZONE."))
                {
                    string[] SubFields = SpotIdentifier.Split('.').Skip(2).Take(1).ToArray();
                    if (SubFields.Length < 1)
                    {
                        continue;
                    }
                    SpotIdentifier = string.Join(".", SubFields);
                }
                else
                if (SpotIdentifier.StartsWith("Spot."))
                {
                    string[] SubFields = SpotIdentifier.Split('.').Skip(1).Take(2).ToArray();
                    if (SubFields.Length < 2)
                    {
                        continue;
                    }
                    SpotIdentifier = string.Join(".", SubFields);
                }
                else
                {
                    continue;
                }

                SpotOldPicture SpotOldPicture = SpotOldPictures.FirstOrDefault((Item) => { return Item.SpotIdentifier.Equals(SpotIdentifier); });
                if (SpotOldPicture != null)
                {
                    if (!ForMovie)
                    {
                        // Compares against the untrimmed field, so a line must carry exactly the
                        // same first field, including whitespace, as the line that created the
                        // entry.
                        OldPictureData OldPictureData = SpotOldPicture.Data.FirstOrDefault((Item) => { return Item.SpriteUrl.Equals(Fields[0]); });
                        if (OldPictureData != null)
                        {
                            OldPictureData.LegendTexts = new string[4] { Fields[4].Trim(), Fields[1].Trim(), Fields[2].Trim(), Fields[3].Trim() };
                        }
                    }
                    else
                    {
                        OldMovieData OldMovieData = SpotOldPicture.MovieData.FirstOrDefault((Item) => { return Item.VideoUrl.Equals(Fields[0]); });
                        if (OldMovieData != null)
                        {
                            OldMovieData.LegendTexts = new string[4] { Fields[4].Trim(), Fields[1].Trim(), Fields[2].Trim(), Fields[3].Trim() };
                        }
                    }
                }
            }
        }

        return true;
    }

    #region Init
    /// <summary>
    /// True only after Initialize has found at least one row and one column.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return (m_RowCount > 0) && (m_ColumnCount > 0);
        }
    }

    public int RowCount
    {
        get
        {
            return m_RowCount;
        }
    }

    public int ColumnCount
    {
        get
        {
            return m_ColumnCount;
        }
    }

    public Area Margin
    {
        get
        {
            return m_MarginArea;
        }
    }

    [Serializable]
    public class Spot
    {
        [SerializeField]
        private Area m_Area;
        [SerializeField]
        private Area m_TextSubArea;
        [SerializeField]
        private string m_Identifier;
        [SerializeField]
        private string[] m_Title;
        [SerializeField]
        [Multiline]
        private string[] m_ShortText;
        [SerializeField]
        private bool m_IsRegion;

        [NonSerialized]
        private Texture m_IMaskTexture;
        [NonSerialized]
        private Texture m_BMaskTexture;
        [NonSerialized]
        private byte[] m_MaskArray;
        [NonSerialized]
        private Vector2Int m_MaskArraySize;

        /// <summary>
        /// Four lists indexed by Direction, ordered nearest first.
        /// </summary>
        [NonSerialized]
        private List<Spot>[] m_NearestSpots;

        public Spot()
        {
            m_Area = new Area();
            m_TextSubArea = new Area();
            m_Identifier = string.Empty;
            m_IsRegion = false;
            // One empty string per language; the Select replaces the nulls of the new array.
            m_Title = new string[System.Enum.GetValues(typeof(Language)).Length];
            m_Title = m_Title.Select((Value) => { return string.Empty; }).ToArray();
            // ToArray gives short texts their own array, so editing one kind of text never changes
            // the other.
            m_ShortText = m_Title.ToArray();
            m_IMaskTexture = null;
            m_BMaskTexture = null;
            m_MaskArray = null;
            m_MaskArraySize = Vector2Int.zero;
            m_NearestSpots = new List<Spot>[] { new List<Spot>(), new List<Spot>(), new List<Spot>(), new List<Spot>() };
        }

        public Area Area
        {
            get { return m_Area; }
        }

        public Area TextSubArea
        {
            get { return m_TextSubArea; }
        }

        public string Identifier
        {
            get
            {
                return m_Identifier;
            }
            set
            {
                m_Identifier = string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
            }
        }

        /// <summary>
        /// Everything before the last dot: "A.B.C" gives "A.B", and "A" gives an empty string.
        /// Initialize uses it to group sibling spots.
        /// </summary>
        public string ParentIdentifier
        {
            get
            {
                if (string.IsNullOrEmpty(m_Identifier))
                {
                    return string.Empty;
                }
                int Dot = m_Identifier.LastIndexOf('.');
                return (Dot != -1) ? m_Identifier.Substring(0, Dot) : string.Empty;
            }
        }

        public bool IsRegion { get { return m_IsRegion; } }

        public string FirstTitle
        {
            get { return GetTitle(SelectedGlobalLanguage, 0); }
        }

        /// <summary>
        /// Clamps out-of-range page indexes to the first or last page. Split always returns at
        /// least one element, so the clamped index is always valid.
        /// </summary>
        public string GetTitle(Language Language, int PageIndex)
        {
            string[] Titles = GetTitles(Language);
            if (PageIndex < 0)
            {
                PageIndex = 0;
            }
            else
            if (PageIndex >= Titles.Length)
            {
                PageIndex = Titles.Length - 1;
            }
            return Titles[PageIndex];
        }

        /// <summary>
        /// For example, "One&lt;linebreak&gt;Two&lt;pagebreak&gt;Three" gives the pages "One Two"
        /// and "Three". A language past the array's end gives one empty page.
        /// </summary>
        public string[] GetTitles(Language Language)
        {
            string Text = (((int)Language) < m_Title.Length) ? m_Title[((int)Language)] : string.Empty;
            foreach (string Markup in c_LineBreakMarkups)
            {
                Text = Text.Replace(Markup, " ");
            }
            return Text.Split(c_PageBreakMarkups, StringSplitOptions.None);
        }

        /// <summary>
        /// Returns the raw stored text, markups included, for editing.
        /// </summary>
        public string Editor_GetTitle(Language Language)
        {
            if (((int)Language) >= m_Title.Length)
            {
                return string.Empty;
            }
            return m_Title[((int)Language)];
        }

        /// <summary>
        /// Grows the array with empty strings until the language index exists: a length of 2 with
        /// German (index 3) adds two entries. Values are trimmed, and null becomes empty.
        /// </summary>
        public void SetTitles(Language Language, string Value)
        {
            if (((int)Language) >= m_Title.Length)
            {
                List<string> NewTitles = new List<string>(m_Title);
                while ((NewTitles.Count - 1) < (int)Language)
                {
                    NewTitles.Add(string.Empty);
                }
                m_Title = NewTitles.ToArray();
            }
            m_Title[((int)Language)] = string.IsNullOrEmpty(Value) ? string.Empty : Value.Trim();
        }

        public string FirstShortText
        {
            get { return GetShortText(SelectedGlobalLanguage, 0); }
        }

        public string GetShortText(Language Language, int PageIndex)
        {
            string[] ShortTexts = GetShortTexts(Language);
            if (PageIndex < 0)
            {
                PageIndex = 0;
            }
            else
            if (PageIndex >= ShortTexts.Length)
            {
                PageIndex = ShortTexts.Length - 1;
            }
            return ShortTexts[PageIndex];
        }

        public string[] GetShortTexts(Language Language)
        {
            // Builds pages from the stored short text. Paragraph tags are surrounded by blank
            // lines and runs of newlines are collapsed to two. Line breaks become blank lines,
            // blank lines touching a page break are removed, and leading newlines are stripped.
            // For example, "Intro<linebreak><pagebreak>More" gives the pages "Intro" and "More".
            System.Text.StringBuilder Builder = new System.Text.StringBuilder((((int)Language) < m_ShortText.Length) ? m_ShortText[((int)Language)] : string.Empty);
            Builder.Replace("<histo>", "\n\n<histo>\n\n");
            Builder.Replace("<art>", "\n\n<art>\n\n");
            int InitialLength;
            // Repeats until the length stops changing, because one pass can leave triples: five
            // newlines take three passes to reach two.
            do
            {
                InitialLength = Builder.Length;
                Builder.Replace("\n\n\n", "\n\n");
            } while (Builder.Length != InitialLength);
            // Runs after the collapse loop, so newlines produced here are not collapsed.
            foreach (string Markup in c_LineBreakMarkups)
            {
                Builder.Replace(Markup, "\n\n");
            }
            foreach (string Markup in c_PageBreakMarkups)
            {
                Builder.Replace("\n\n" + Markup, Markup);
            }
            foreach (string Markup in c_PageBreakMarkups)
            {
                Builder.Replace(Markup + "\n\n", Markup);
            }
            // Only leading newlines are removed, such as those added before a tag at the very
            // start; trailing ones stay.
            while ((Builder.Length >= 1) && (Builder[0] == '\n'))
            {
                Builder.Remove(0, 1);
            }
            return Builder.ToString().Split(c_PageBreakMarkups, StringSplitOptions.None);
        }

        public string Editor_GetShortText(Language Language)
        {
            if (((int)Language) >= m_ShortText.Length)
            {
                return string.Empty;
            }
            return m_ShortText[((int)Language)];
        }

        public void SetShortTexts(Language Language, string Value)
        {
            if (((int)Language) >= m_ShortText.Length)
            {
                List<string> NewShortTexts = new List<string>(m_ShortText);
                while ((NewShortTexts.Count - 1) < (int)Language)
                {
                    NewShortTexts.Add(string.Empty);
                }
                m_ShortText = NewShortTexts.ToArray();
            }
            m_ShortText[((int)Language)] = string.IsNullOrEmpty(Value) ? string.Empty : Value.Trim();
        }

        public void SetRegionFlag(bool IsRegion)
        {
            m_IsRegion = IsRegion;
        }

        /// <summary>
        /// Set-once: only the first non-null value is kept. Later assignments, including null, are
        /// ignored, so a second Initialize keeps the first mask.
        /// </summary>
        public Texture IMaskTexture
        {
            get
            {
                return m_IMaskTexture;
            }
            set
            {
                if ((m_IMaskTexture == null) && (value != null))
                {
                    m_IMaskTexture = value;
                }
            }
        }

        /// <summary>
        /// Same set-once rule as IMaskTexture.
        /// </summary>
        public Texture BMaskTexture
        {
            get
            {
                return m_BMaskTexture;
            }
            set
            {
                if ((m_BMaskTexture == null) && (value != null))
                {
                    m_BMaskTexture = value;
                }
            }
        }

        /// <summary>
        /// TestMaskArray reads Pixels row by row, Width entries per row and Height rows, at index y
        /// times Width plus x.
        /// </summary>
        public void SetMaskArray(int Width, int Height, byte[] Pixels)
        {
            m_MaskArraySize = new Vector2Int(Width, Height);
            m_MaskArray = Pixels;
        }

        /// <summary>
        /// A zero size means no array was set, so the normalized test reports no hit.
        /// </summary>
        public bool IsMaskArrayAvailable
        {
            get { return (m_MaskArraySize.x >= 1) && (m_MaskArraySize.y >= 1); }
        }

        /// <summary>
        /// Alpha equal to the threshold counts as a hit; coordinates outside the array count as a
        /// miss.
        /// </summary>
        public bool TestMaskArray(int ix, int iy, byte AlphaThreshold = 128)
        {
            if (
                (ix < 0) || (ix >= m_MaskArraySize.x) ||
                (iy < 0) || (iy >= m_MaskArraySize.y) ||
                (m_MaskArray[iy * m_MaskArraySize.x + ix] < AlphaThreshold)
                )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hit test at normalized coordinates over a window of about Size by Size pixels, clipped
        /// to the array. For example, a 100 by 50 mask with rx 0.5, ry 0.5 and Size 3 checks x
        /// 49..51 and y 24..26. Size 1 or 0 checks one pixel. At rx 1 the window clips to the last
        /// column.
        /// </summary>
        public bool TestMaskArray(float rx, float ry, int Size = 3, byte AlphaThreshold = 128)
        {
            if (!IsMaskArrayAvailable)
            {
                return false;
            }
            int cx = (int)(rx * m_MaskArraySize.x);
            int cy = (int)(ry * m_MaskArraySize.y);
            int x0 = Mathf.Max(0, cx - (Size / 2));
            int x1 = Mathf.Min(cx + (Size / 2), m_MaskArraySize.x - 1);
            int y0 = Mathf.Max(0, cy - (Size / 2));
            int y1 = Mathf.Min(cy + (Size / 2), m_MaskArraySize.y - 1);
            for (int iy = y0; iy <= y1; iy++)
            {
                for (int ix = x0; ix <= x1; ix++)
                {
                    if (TestMaskArray(ix, iy, AlphaThreshold))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the sequence now, replacing whatever the list held.
        /// </summary>
        public void SetNearestSpots(Direction Direction, IEnumerable<Spot> OtherSpots)
        {
            m_NearestSpots[((int)Direction)].Clear();
            m_NearestSpots[((int)Direction)].AddRange(OtherSpots);
        }

        /// <summary>
        /// Returns the internal list itself, not a copy.
        /// </summary>
        public IEnumerable<Spot> GetNearestSpots(Direction Direction)
        {
            return m_NearestSpots[((int)Direction)];
        }
    }

    public IEnumerable<Spot> Spots
    {
        get { return m_Spots; }
    }

    public int SpotCount
    {
        get { return m_Spots.Count; }
    }

    /// <summary>
    /// Gives null for an out-of-range index.
    /// </summary>
    public Spot GetSpot(int Index)
    {
        if ((Index < 0) || (Index >= m_Spots.Count))
        {
            return null;
        }
        return m_Spots[Index];
    }

    /// <summary>
    /// Returns false, leaving the previous counts, when there are no textures, a texture is null, a
    /// name has fewer than two numbers, or the count does not fill the grid. For example, names
    /// ending ".0.0", ".0.1", ".1.0", ".1.1" give 2 rows and 2 columns. It then gives every spot
    /// its masks and every non-region spot its neighbours.
    /// </summary>
    public bool Initialize()
    {
        int Rows = 0;
        int Columns = 0;
        if ((Textures == null) || (Textures.Length == 0))
        {
            return false;
        }
        foreach (Texture Texture in Textures)
        {
            if (Texture == null)
            {
                return false;
            }
            // Non-numeric and negative parts are dropped: "pic_1.0.2" gives [0, 2] and "x.5.y.3"
            // gives [5, 3].
            int[] Decomp = Texture.name.Split('.').Select((Part) =>
            {
                int ConvertedValue;
                return int.TryParse(Part, out ConvertedValue) ? ConvertedValue : -1;
            }).Where((Value) => { return Value >= 0; }).ToArray();
            if (Decomp.Length < 2)
            {
                return false;
            }
            int Row = Decomp[Decomp.Length - 2];
            int Column = Decomp[Decomp.Length - 1];
            // Indexes are zero-based, so the largest index plus one is the count.
            Row++;
            Column++;
            if (Row > Rows)
            {
                Rows = Row;
            }
            if (Column > Columns)
            {
                Columns = Column;
            }
        }
        // Only the total is compared with Rows times Columns.
        if (Textures.Length != Rows * Columns)
        {
            return false;
        }
        m_RowCount = Rows;
        m_ColumnCount = Columns;

        foreach (Spot Spot in m_Spots)
        {
            // The first mask whose identifier equals the spot's identifier exactly is used.
            SpotMask SpotMask = SpotMasks.FirstOrDefault((Item) => { return Item.SpotIdentifier.Equals(Spot.Identifier); });
            if (SpotMask != null)
            {
                if (SpotMask.Textures.Length >= 1)
                {
                    Spot.IMaskTexture = SpotMask.Textures[0];
                    if (SpotMask.Textures.Length >= 2)
                    {
                        if (SpotMask.Textures[1] is Texture2D)
                        {
                            Texture2D SrcTexture = SpotMask.Textures[1] as Texture2D;
                            Spot.SetMaskArray(SrcTexture.width, SrcTexture.height, SrcTexture.GetPixels32().Select((Pixel) => { return Pixel.a; }).ToArray());
                        }
                    }
                    if (SpotMask.Textures.Length >= 3)
                    {
                        Spot.BMaskTexture = SpotMask.Textures[2];
                    }
                }
            }
            else
            {
                Debug.LogWarningFormat("Spot {0} doesn't any mask !", Spot.Identifier);
            }

            if (!Spot.IsRegion)
            {
                // One sorted list per direction, keyed by distance; spots at the same distance
                // share one list in insertion order.
                SortedList<float, List<Spot>>[] SortedSpots = new SortedList<float, List<Spot>>[]
                {
                    new SortedList<float, List<Spot>>(),
                    new SortedList<float, List<Spot>>(),
                    new SortedList<float, List<Spot>>(),
                    new SortedList<float, List<Spot>>()
                };
                {
                    // Two passes: sibling spots (same parent) are ranked by distance along the
                    // motion axis, then the others by straight-line distance plus the largest
                    // sibling distance. For example, siblings at 0.1 and 0.3 give a maximum of
                    // 0.3, so another spot at 0.05 is keyed 0.35 and listed after both. The
                    // maximum spans all four directions.
                    float MaxRowSpotDistance = 0.0f;
                    for (int Step = 0; Step < 2; Step++)
                    {
                        foreach (Spot OtherSpot in m_Spots.Where((Item) => { return (!Item.IsRegion) && (Item.Identifier != Spot.Identifier) && (((Step == 0) && (Item.ParentIdentifier == Spot.ParentIdentifier)) || ((Step == 1) && (Item.ParentIdentifier != Spot.ParentIdentifier))); }))
                        {
                            // Direction in which OtherSpot lies as seen from Spot.
                            Direction MotionDirection = GetMotionDirection(Spot, OtherSpot);
                            float Distance;
                            float DeltaX = Mathf.Abs(Spot.Area.Center.x - OtherSpot.Area.Center.x);
                            float DeltaY = Mathf.Abs(Spot.Area.Center.y - OtherSpot.Area.Center.y);
                            if (Step == 0)
                            {
                                if ((MotionDirection == Direction.Left) || (MotionDirection == Direction.Right))
                                {
                                    Distance = DeltaX;
                                }
                                else
                                {
                                    Distance = DeltaY;
                                }
                            }
                            else
                            {
                                Distance = Mathf.Sqrt((DeltaX * DeltaX) + (DeltaY * DeltaY));
                            }
                            if (Step == 0)
                            {
                                if (Distance > MaxRowSpotDistance)
                                {
                                    MaxRowSpotDistance = Distance;
                                }
                            }
                            else
                            {
                                Distance += MaxRowSpotDistance;
                            }
                            List<Spot> SpotList;
                            if (!SortedSpots[((int)MotionDirection)].TryGetValue(Distance, out SpotList))
                            {
                                SpotList = new List<Spot>();
                                SortedSpots[((int)MotionDirection)].Add(Distance, SpotList);
                            }
                            SpotList.Add(OtherSpot);
                        }
                    }
                }
                for (int iDirection = 0; iDirection < 4; iDirection++)
                {
                    // Flattens each sorted list, so neighbours come nearest first.
                    Spot.SetNearestSpots((Direction)iDirection, SortedSpots[iDirection].Values.SelectMany((Item) => { return Item; } ));
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Vertical separation is tested before horizontal, so a spot entirely above wins Up even when
    /// it is also to the right. For example, Spot1 spanning y 0.2..0.4 and Spot2 with Bottom 0.5
    /// gives Up. Overlapping areas fall back to comparing centre x, and equal centres give Left.
    /// </summary>
    private static Direction GetMotionDirection(Spot Spot1, Spot Spot2)
    {
        float L1 = Spot1.Area.Left;
        float R1 = Spot1.Area.Right;
        float L2 = Spot2.Area.Left;
        float R2 = Spot2.Area.Right;
        float B1 = Spot1.Area.Bottom;
        float T1 = Spot1.Area.Top;
        float B2 = Spot2.Area.Bottom;
        float T2 = Spot2.Area.Top;
        if (B2 > T1)
        {
            return Direction.Up;
        }
        if (T2 < B1)
        {
            return Direction.Down;
        }
        if (L2 > R1)
        {
            return Direction.Right;
        }
        if (R2 < L1)
        {
            return Direction.Left;
        }
        float CX1 = Spot1.Area.Center.x;
        if (Spot2.Area.Center.x > CX1)
        {
            return Direction.Right;
        }
        return Direction.Left;
    }
    /// <summary>
    /// Leaves the row and column counts and the old picture data untouched.
    /// </summary>
    public void ClearSpots()
    {
        m_Spots.Clear();
    }

    /// <summary>
    /// Rejects null and returns false; duplicates are accepted.
    /// </summary>
    public bool AddSpot(Spot Spot)
    {
        if (Spot == null)
        {
            return false;
        }
        m_Spots.Add(Spot);
        return true;
    }

    public bool RemoveSpot(int Index)
    {
        if ((Index < 0) || (Index >= m_Spots.Count))
        {
            return false;
        }
        m_Spots.RemoveAt(Index);
        return true;
    }
    #endregion
}
