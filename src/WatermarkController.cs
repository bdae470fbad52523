/*
 * Cycles the Text component on this object through the configured strings, showing each for its
 * own Duration in seconds. Without a Text component the coroutine ends at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WatermarkController : MonoBehaviour
{
    [System.Serializable]
    public class Information
    {
        public string Text;
        public float Duration = 0.0f;
    }

    public Information[] Informations;

    private IEnumerator AnimateContent ()
    {
        Text UIText = GetComponent<Text>();
        if (UIText == null)
        {
            yield break;
        }

        int Index = 0;
        while (true)
        {
            UIText.text = Informations[Index].Text;
            yield return new WaitForSeconds(Informations[Index].Duration);

            // Next index
            Index = (Index + 1) % Informations.Length;
        }
    }

    // Use this for initialization
    void Awake()
    {
        StartCoroutine(AnimateContent());
    }
}
