/*
 * Holds the picture spot a spot object shows and passes click, enter and leave notifications to
 * subscribers through events that other code raises.
 */
using UnityEngine;

public class SpotController : MonoBehaviour
{
    #region Private and protected attributes
    #endregion

    #region Public properties to check or adjust behaviour / settings / appearance

    public Transform AreaQuad;

    private PictureComposerData.Spot m_Spot;
    /// <summary>
    /// The spot can be set only once. The first assignment also tags any child TouchMeTarget as a
    /// region or a spot target, and later assignments are ignored.
    /// </summary>
    public PictureComposerData.Spot Spot
    {
        get { return this.m_Spot; }
        set
        {
            if (this.m_Spot == null)
            {
                this.m_Spot = value;
                TouchMeTarget TouchMeTarget = this.GetComponentInChildren<TouchMeTarget>(true);
                if (TouchMeTarget != null) TouchMeTarget.TargetType = this.m_Spot.IsRegion ? TouchMeController.TargetType.Region : TouchMeController.TargetType.Spot;
            }
        }
    }

    #endregion

    #region Public events

    public delegate void OnEventMethod(SpotController Sender);
    public event OnEventMethod OnClick;
    public void RaiseClickEvent()
    {
        // The null check skips raising the event when nobody has subscribed.
        if (this.OnClick != null) this.OnClick(this);
    }
    public event OnEventMethod OnEnter;
    public void RaiseEnterEvent()
    {
        if (this.OnEnter != null) this.OnEnter(this);
    }
    public event OnEventMethod OnLeave;
    public void RaiseLeaveEvent()
    {
        if (this.OnLeave != null) this.OnLeave(this);
    }

    #endregion

    #region Public methods
    #endregion

    #region Private methods
    #endregion

    #region Unity overrides

    private void Awake()
    {
        // Cleared so each instance starts without a spot and accepts its first assignment.
        this.m_Spot = null;
    }

    #endregion
}
