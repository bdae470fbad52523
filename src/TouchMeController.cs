/*
 * Runs one shared marker that flashes over a randomly picked registered target to prompt a touch.
 * Targets add and remove themselves through static methods that act on the first instance to wake,
 * and only that instance runs the flash coroutine. Each cycle draws targets without repeats until
 * the pool is used up, moves the marker to the target's center, and shows the root node for its
 * type. It may also fill a tooltip in the current language, then fades the icon in and out and
 * parks the marker far off-screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TouchMeController : MonoBehaviour
{
    /// <summary>
    /// Values are used as indices into TargetTypeRootNodes and the cached icon images, so the root
    /// node array must be ordered like this enum.
    /// </summary>
    [System.Serializable]
    public enum TargetType
    {
        Button = 0,
        Spot,
        Region,
        ButtonWithTooltip
    };

    /// <summary>
    /// Set by the first instance to wake; every static method returns false while it is null.
    /// </summary>
    private static TouchMeController s_Singleton = null;

    public Transform[]  TargetTypeRootNodes;
    public Text[]       TooltipSideTexts;
    /// <summary>
    /// Seconds waited before every cycle, including cycles where no target is registered.
    /// </summary>
    public float        DelayBetweenTwoFlash = 4.0f;
    private Coroutine   m_MainCoroutine;
    private Image[]     m_IconImages;

    /// <summary>
    /// m_TouchMeTargets holds every registered target; m_RemainingTouchMeTargets is the pool not
    /// yet flashed in the current round, refilled from the full list when it runs out.
    /// </summary>
    private List<TouchMeTarget> m_TouchMeTargets = null;
    private List<TouchMeTarget> m_RemainingTouchMeTargets = null;

    private PictureComposerData.Language m_CurrentLanguage;

    private Transform   m_MainCanvasTransform;

    /// <summary>
    /// Returns false with no controller, a null target or a duplicate; otherwise adds the target to
    /// both lists so it can be picked before the next refill.
    /// </summary>
    public static bool RegisterTarget(TouchMeTarget Target)
    {
        if ((s_Singleton == null) || (Target == null)) return false;
        if (s_Singleton.m_TouchMeTargets.Contains(Target)) return false;

        s_Singleton.m_TouchMeTargets.Add(Target);
        if (!s_Singleton.m_RemainingTouchMeTargets.Contains(Target))
        {
            s_Singleton.m_RemainingTouchMeTargets.Add(Target);
        }
        return true;
    }

    /// <summary>
    /// Removing it from the remaining pool as well keeps a destroyed target from being drawn later
    /// in the round.
    /// </summary>
    public static bool UnregisterTarget(TouchMeTarget Target)
    {
        if ((s_Singleton == null) || (Target == null)) return false;
        if (!s_Singleton.m_TouchMeTargets.Contains(Target)) return false;

        s_Singleton.m_TouchMeTargets.Remove(Target);
        s_Singleton.m_RemainingTouchMeTargets.Remove(Target);
        return true;
    }

    /// <summary>
    /// Only stores the index used to pick a tooltip string on the next ButtonWithTooltip flash;
    /// text already shown is not changed.
    /// </summary>
    public static bool SetLanguage(PictureComposerData.Language Language)
    {
        if (s_Singleton == null) return false;

        s_Singleton.CurrentLanguage = Language;

        return true;
    }

    public PictureComposerData.Language CurrentLanguage
    {
        get { return m_CurrentLanguage; }
        set { m_CurrentLanguage = value; }
    }

    private IEnumerator AnimateTouchMeCoroutine ()
    {
        // Reused buffer for GetWorldCorners, refilled with the four world-space corners each
        // cycle.
        Vector3[] Edges = new Vector3[4];

        while (true)
        {
            yield return new WaitForSeconds(DelayBetweenTwoFlash);

            if (m_TouchMeTargets.Count > 0)
            {

                // ====================
                //   Select target
                // ====================

                TouchMeTarget Target    = null;
                // Each pass removes one random candidate. Inactive ones are dropped for this
                // round, and the loop yields a frame before trying again, so it keeps waiting
                // until some target is active.
                while (true)
                {
                    int Rand = 0;
                    try
                    {
                        // Random.Range with ints excludes the upper bound. With an empty pool it
                        // returns 0 and the indexer throws; the empty catch absorbs that and the
                        // pool is refilled below.
                        Rand    = Random.Range(0, m_RemainingTouchMeTargets.Count);
                        Target  = m_RemainingTouchMeTargets[Rand];
                        m_RemainingTouchMeTargets.RemoveAt(Rand);

                        if (Target.gameObject.activeInHierarchy) break;
                    }
                    catch   {}

                    if (m_RemainingTouchMeTargets.Count == 0)
                    {
                        // ToList makes a new list, so later removals leave the full registry
                        // untouched.
                        m_RemainingTouchMeTargets = m_TouchMeTargets.ToList();
                    }

                    yield return null;
                }

                // ========================
                //   Set position & type
                // ========================

                if (Target.RectTransform != null)
                {
                    Target.RectTransform.GetWorldCorners(Edges);
                    // Averaging the four corners gives the rect's center even when rotated or
                    // scaled, e.g. corner x values 0, 0, 100, 100 give x 50.
                    transform.position = ((Edges[0] + Edges[1] + Edges[2] + Edges[3]) * 0.25f);
                }
                else
                {
                    transform.position = Target.transform.position;
                }

                for (int i = 0; i < TargetTypeRootNodes.Length; ++i)
                {
                    if (TargetTypeRootNodes[i] != null)
                    {
                        // Only the node whose index equals the target's enum value is shown, e.g.
                        // Region shows node 2.
                        TargetTypeRootNodes[i].gameObject.SetActive(i == (int)Target.TargetType);
                    }
                }

                // ============================
                //   Special type of tooltips
                // ============================

                if (Target.TargetType == TargetType.ButtonWithTooltip)
                {
                    // Compares against the topmost transform found in Awake to decide which half
                    // the marker is on.
                    bool IsLeftSide = (transform.position.x < m_MainCanvasTransform.position.x);
                    // Falls back to an empty string when the target has no texts or none at the
                    // current language index.
                    string Text = ((Target.TooltipTexts != null) && ((int)m_CurrentLanguage < Target.TooltipTexts.Length)
                        ? Target.TooltipTexts[(int)m_CurrentLanguage] : string.Empty);

                    foreach (Text TooltipText in TooltipSideTexts)
                    {
                        bool IsLeftText = (TooltipText.transform.localPosition.x < 0.0f);
                        // Shows only texts on the side opposite the marker, so a marker left of
                        // center shows the text placed at positive local x.
                        TooltipText.gameObject.SetActive(IsLeftSide != IsLeftText);
                        TooltipText.text = Text;
                    }
                }

                // ============================
                //   Play animation
                // ============================

                if (m_IconImages[(int)Target.TargetType] != null)
                {
                    Image IconImage     = m_IconImages[(int)Target.TargetType];
                    Color StartColor    = IconImage.color;
                    Color EndColor      = StartColor;
                    const float Duration    = 0.2F;

                    // Step 0 fades alpha from 0 to 1 over 0.2 s and then holds for 0.5 s; step 1
                    // fades back to 0, about 0.9 s in all.
                    for (int Step = 0; Step < 2; ++Step)
                    {
                        float StartTime = Time.time;
                        float EndTime   = StartTime + Duration;

                        if (Step == 0)
                        {
                            StartColor.a    = 0.0F;
                            EndColor.a      = 1.0F;
                        }
                        else
                        {
                            StartColor.a    = 1.0F;
                            EndColor.a      = 0.0F;
                        }

                        while (Time.time <= EndTime)
                        {
                            // InverseLerp clamps to 0..1, e.g. 0.1 s into a 0.2 s fade gives 0.5.
                            float Ratio = Mathf.InverseLerp(StartTime, EndTime, Time.time);
                            IconImage.color = Color.Lerp(StartColor, EndColor, Ratio);

                            yield return null;
                        }

                        if (Step == 0)
                        {
                            yield return new WaitForSeconds(0.5F);
                        }
                    }
                }
                else
                {
                    yield return new WaitForSeconds(1.0f);
                }

                // ============================
                //       Hide touch me
                // ============================

                transform.position = new Vector3(-1000.0F, -1000.0F, -1000.0F);
                // The marker is moved far away rather than deactivated, because deactivating this
                // GameObject would stop the running coroutine; every type node is then hidden.
                for (int i = 0; i < TargetTypeRootNodes.Length; ++i)
                {
                    if (TargetTypeRootNodes[i] != null)
                    {
                        TargetTypeRootNodes[i].gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    // Use this for initialization
    void Awake ()
    {
        // Every instance creates its lists, but only the first becomes the singleton and starts
        // the coroutine; later instances stay idle.
        m_TouchMeTargets            = new List<TouchMeTarget>();
        m_RemainingTouchMeTargets   = new List<TouchMeTarget>();
        m_MainCoroutine = null;

        // === Not singleton ===

        if (s_Singleton == null)
        {
            s_Singleton    = this;
            m_MainCoroutine = StartCoroutine(AnimateTouchMeCoroutine());

            // Starts parked off-screen so nothing shows before the first flash.
            s_Singleton.transform.position = new Vector3(-1000.0F, -1000.0F, -1000.0F);
        }

        // ================================
        //   Make sure we will never fail
        // ================================

        int EnumCount = System.Enum.GetValues(typeof(TargetType)).Length;

        // Creates or pads the array so every enum index exists; missing slots are null and
        // skipped, e.g. two assigned nodes become four with two nulls.
        if (TargetTypeRootNodes == null)
        {
            TargetTypeRootNodes = new Transform[EnumCount];
        }
        else if (TargetTypeRootNodes.Length < EnumCount)
        {
            TargetTypeRootNodes = TargetTypeRootNodes.Concat( new Transform[EnumCount - TargetTypeRootNodes.Length] ).ToArray();
        }

        // ===========================
        //   Disable every root node
        // ===========================
        
        m_IconImages = new Image[TargetTypeRootNodes.Length];
        // Hides every type node up front and caches each node's Image, which the fade animates.
        for (int i = 0; i < TargetTypeRootNodes.Length; ++i)
        {
            if (TargetTypeRootNodes[i] != null)
            {
                TargetTypeRootNodes[i].gameObject.SetActive(false);

                // Cache all icon images
                m_IconImages[i] = TargetTypeRootNodes[i].GetComponent<Image>();
            }
        }

        // Get main canvas
        m_MainCanvasTransform = transform;
        // Walks to the root of the hierarchy, whose position is the reference for the tooltip side
        // test.
        while (m_MainCanvasTransform.parent != null)
            m_MainCanvasTransform = m_MainCanvasTransform.parent;
    }

    private void OnDestroy()
    {
        // Only the singleton clears the static reference and stops the coroutine, so destroying
        // another instance leaves the active one running.
        if (this == s_Singleton)
        {
            s_Singleton = null;

            if (m_MainCoroutine != null)
            {
                StopCoroutine(m_MainCoroutine);
                m_MainCoroutine = null;
            }
        }
    }
}
