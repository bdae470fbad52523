/*
 * Quits the application as soon as this component's Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitApplication : MonoBehaviour
{
	void Start()
	{
		Application.Quit();
	}
}
