/*
 * Shows the assigned blur image for as long as this component exists and hides it again when it is
 * destroyed; an unassigned image is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlurController : MonoBehaviour
{
	public Image BlurImage;
	public Image BackgroundImage;

    void Awake()
	{
		// Enable blur image
		if (BlurImage != null)
		{
			BlurImage.gameObject.SetActive(true);
		}
	}

	void OnDestroy()
	{
		// Disable blur image
		if (BlurImage != null)
		{
			BlurImage.gameObject.SetActive(false);
		}
	}
}
