/*
 * Marks an object as a flash candidate, caching its RectTransform, registering with
 * TouchMeController on Start and unregistering when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouchMeTarget : MonoBehaviour
{
    public TouchMeController.TargetType TargetType;
    public string[] TooltipTexts = null;

    private RectTransform m_RectTranform;

    public RectTransform RectTransform { get { return m_RectTranform; } }

    // Use this for initialization
	void Awake ()
    {
        m_RectTranform = GetComponent<RectTransform>();
	}

    private void OnDestroy()
    {
        TouchMeController.UnregisterTarget(this);
    }

    void Start()
    {
        // Start runs after every scene Awake, so the controller's singleton is set by then.
        TouchMeController.RegisterTarget(this);
    }
}
