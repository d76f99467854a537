/*
 * Sets a value on this object's UIProgressBar. The bar is looked up on every call, and nothing
 * happens when none is attached.
 */
using UnityEngine;

public class SetProgressBarValue : MonoBehaviour {

    public void SetValue(float value)
    {
        UIProgressBar progressBar = GetComponent<UIProgressBar>();
        if (progressBar != null)
        {
            progressBar.value = value;
        }
    }
}
