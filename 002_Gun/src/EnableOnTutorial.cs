/*
 * Keeps its GameObject active or inactive according to tutorial progress. With enabled true it is
 * active only before the tutorial is passed, and with false only after. Update re-applies that
 * state whenever activeSelf drifts from it.
 */
using UnityEngine;

public class EnableOnTutorial : MonoBehaviour {

    public bool enabled = true;
    private bool shouldBeEnabled = true;

    private void Awake() {
        Detect();
        EnableDisable();
    }

    private void OnEnable() {
        Detect();
    }

    private void Detect() {
        if(TutorialManager.TutorialPassed()) {
            shouldBeEnabled = !enabled;
        } else {
            shouldBeEnabled = enabled;
        }
    }

    private void CheckWrongState() {
        if(gameObject.activeSelf != shouldBeEnabled)
            EnableDisable();
    }

    private void EnableDisable() {
        gameObject.SetActive(shouldBeEnabled);
    }

    private void Update() {
        CheckWrongState();
    }
}
