using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GotoSceneController : MonoBehaviour
{
	public string SceneName;
    public float DelayBeforePlay;
	public Transform LoadingAnimatedObjectByRotation;

	/// <summary>
	/// Loads the scene in the background but only activates it when loading is done and
	/// DelayBeforePlay seconds have passed, whichever comes later.
	/// </summary>
	IEnumerator LoadingCoroutine()
	{
		//
		// Get starting time
		float StartTime = Time.time;
		float EndTime = StartTime + this.DelayBeforePlay;
		//
		// Load async
		AsyncOperation AsyncLoad = SceneManager.LoadSceneAsync(this.SceneName);
		// With activation held back, progress stops at 0.9, which is why the loop below waits for
		// 0.9 and not 1.
		AsyncLoad.allowSceneActivation = false;
		while (AsyncLoad.progress < 0.9f)
		{
			//
			// Update loading progress
			float Progress = AsyncLoad.progress;
			//
			// Check for loader
			if (this.LoadingAnimatedObjectByRotation != null)
			{
				//
				// Rotate loader
				this.LoadingAnimatedObjectByRotation.transform.eulerAngles = new Vector3(0f, 0f,
					Mathf.Lerp(0f, -360f, Progress));
			}
			//
			// Wait until next frame
			yield return null;
		}
		//
		// Wait until FakeLoad animation is complete
		while (Time.time <= EndTime)
		{
			//
			// Wait for next frame to render
			yield return null;
		}
		//
		// Start scene now
		AsyncLoad.allowSceneActivation = true;
	}
	// Use this for initialization
	void Awake()
	{
		//
		// Load scene
		StartCoroutine(this.LoadingCoroutine());
	}
}
