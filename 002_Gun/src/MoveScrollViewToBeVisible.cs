/*
 * On click, pushes the assigned scroll view horizontally by setting its momentum.
 */
using UnityEngine;

public class MoveScrollViewToBeVisible : MonoBehaviour
{
    public UIScrollView scrollView;
    public float momentum = -50.0f;

    private void OnClick()
    {
        scrollView.currentMomentum = new Vector3(momentum, 0.0f);
    }
}
