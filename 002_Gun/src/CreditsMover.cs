/*
 * Scrolls a credits label upward and loops it. Awake caches the label and the start position, then
 * deactivates the "LogoDive" object and this one.
 */
using UnityEngine;

public class CreditsMover : MonoBehaviour
{
    UILabelExt label;
    [SerializeField]
    int speed = 1;
    [SerializeField]
    float creditsLoopModifier = 0.8f;
    Vector3 startingLocalPosition;

    private void Awake()
    {
        label = GetComponent<UILabelExt>();
        startingLocalPosition = transform.localPosition;

        Adunion4Unity.Instance.LogGOsChildsName(transform.parent.gameObject);

        GameObject.Find("LogoDive").SetActive(false);
        gameObject.SetActive(false);
    }

    private void Update()
    {

        // This check runs before the move. With a label height of 1000 and a modifier of 0.8, the
        // label snaps back to its start once y passes 800.
        if (transform.localPosition.y > label.height * creditsLoopModifier)
        {
            transform.localPosition = startingLocalPosition;
        }

        transform.localPosition += new Vector3(0f, speed * Time.smoothDeltaTime, 0f);
    }
}
