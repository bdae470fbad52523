/*
 * Links a child object back to the SpotController on its direct parent, found once in Awake and
 * exposed as Owner; Owner is null if the parent has none.
 */
using UnityEngine;

public class SpotControllerSensor : MonoBehaviour
{
    #region Private and protected attributes

    private SpotController m_Owner;

    #endregion

    #region Public properties to check or adjust behaviour / settings / appearance

    public SpotController Owner { get { return this.m_Owner; } }

    #endregion

    #region Public methods
    #endregion

    #region Private methods
    #endregion

    #region Unity overrides

    private void Awake()
    {
        this.m_Owner = this.transform.parent.GetComponent<SpotController>();
    }

    #endregion
}
