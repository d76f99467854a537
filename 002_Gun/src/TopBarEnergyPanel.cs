/*
 * Draws the energy bar in the top bar. Start builds one image step per point of maximum energy by
 * cloning the first child. Each frame it repaints the "current/max" label and the step colours
 * only when the energy value changes. While energy is zero, the same label also shows a countdown
 * to the next point. Clicking the panel opens the not-enough-energy buy popup unless energy is
 * already full.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBarEnergyPanel : MonoBehaviour
{
    public Text energyLabel;

    [SerializeField]
    private GameObject EnergyStepsParent;

    [SerializeField]
    private Animator EnergyAnimator;

    private Image[] energySteps;

    public Color blue;
    public Color grey;
    public Color red;

    long previousSeconds = -1;
    int previousEnergy = -1;

    bool forceUpdate;

    /// <summary>
    /// Rebuilds the steps from the first child. The other children are destroyed and maxEnergy - 1
    /// copies are placed side by side, so the array index matches the energy point it stands for.
    /// </summary>
    public void Start()
    {
        int maxEnergy = DailyChallengeController.GetMaxEnergy();
        energySteps = new Image[maxEnergy];

        Image firstStep = EnergyStepsParent.transform.GetChild(0).GetComponent<Image>();
        firstStep.transform.localScale = new Vector3(1f, firstStep.transform.localScale.y, firstStep.transform.localScale.z);

        // The steps share 120 units with a 2-unit gap. For a maximum of 5, each step is 22 wide
        // and step i sits i * 24 to the right of the first.
        float width = 120f / maxEnergy - 2;

        RectTransform rectTransform = firstStep.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);

        // Starts at 1, so the first step stays as the template for the copies.
        for(int childIndex = 1; childIndex < EnergyStepsParent.transform.childCount; childIndex++)
        {
            Destroy(EnergyStepsParent.transform.GetChild(childIndex).gameObject);
        }

        energySteps[0] = firstStep;

        for(int i = 1; i < maxEnergy; ++i)
        {
            GameObject copy = Instantiate(firstStep.gameObject);
            copy.transform.SetParent(EnergyStepsParent.transform);
            copy.transform.localScale = firstStep.transform.localScale;

            RectTransform copyRectTransform = copy.GetComponent<RectTransform>();
            copyRectTransform.sizeDelta = new Vector2(width, copyRectTransform.sizeDelta.y);
            copyRectTransform.anchoredPosition = new Vector3(rectTransform.anchoredPosition.x + i * (width + 2), rectTransform.anchoredPosition.y);

            energySteps[i] = copy.GetComponent<Image>();
        }
    }

    private void OnEnable()
    {
        // No real energy value equals int.MinValue, so the next UpdateEnergyLabel always repaints
        // after re-enabling, and because energy is above it, the "used" animation is not
        // triggered.
        previousEnergy = int.MinValue;
    }

    private void Update()
    {
        // The countdown is written before UpdateEnergyLabel. That method overwrites the label only
        // on a change, so at zero the timer text stays visible except on the frame energy drops to
        // zero.
        if(DailyChallengeController.GetCurrentEnergy() == 0)
        {
            UpdateTimer();
        }
        UpdateEnergyLabel();
    }

    private void UpdateEnergyLabel()
    {
        int energy = DailyChallengeController.GetCurrentEnergy();
        int maxEnergy = DailyChallengeController.GetMaxEnergy();
        bool isSpending = energy < previousEnergy;

        // Skips repainting while energy is unchanged, unless forceUpdate has been set.
        if(energy == previousEnergy && !forceUpdate)
        {
            return;
        }

        if(energy < previousEnergy)
        {
            EnergyAnimator.SetTrigger("EnergyUsedTrigger");
        }

        energyLabel.text = energy + "/" + maxEnergy;

        // Filled steps turn red once energy is 3 or less. With 2 of 5 energy, steps 0 and 1 are
        // red and steps 2 to 4 are grey.
        for(int i = 0; i < energySteps.Length; ++i)
        {
            energySteps[i].color = i < energy ?
                (energy > 3 ? blue : red) : grey;
        }

        forceUpdate = false;
        previousEnergy = energy;
    }

    private void UpdateTimer()
    {
        long timeUntilNextEnergyInSeconds = DailyChallengeController.GetTimeUntilNextEnergy();

        // A zero or negative wait shows "00:00" instead of the formatted time.
        if(timeUntilNextEnergyInSeconds <= 0)
        {
            if(energyLabel != null)
            {
                energyLabel.text = "00:00";
            }
            return;
        }

        // The label text is rebuilt only when the remaining seconds change, not on every frame.
        if(timeUntilNextEnergyInSeconds != previousSeconds)
        {
            previousSeconds = timeUntilNextEnergyInSeconds;

            // Hours are not shown: 3725 seconds gives 62 minutes, taken mod 60, and displays as
            // "02:05".
            long seconds = timeUntilNextEnergyInSeconds % 60;
            long minutes = (timeUntilNextEnergyInSeconds / 60) % 60;

            if(energyLabel != null)
            {
                energyLabel.text = minutes.ToString("D2") + ":" + seconds.ToString("D2");
            }
        }
    }


    /// <summary>
    /// Responsible of handling "top-bar-energy" go click events.
    /// Shows NotEnoughEnergyPopup, if necessary.
    /// </summary>
    public void OnClick()
    {
        NGUITools.PlaySound(UUI.instance.Menu01ButtonSound);
        // The popup is offered only while energy is below maximum.
        if (DailyChallengeController.GetCurrentEnergy() < DailyChallengeController.GetMaxEnergy())
        {
            var energyPopupDelegate = new PopupLoader.PopupDelegate<NotEnoughEnergyPopup>(energy => {
                energy.ShowBuyPopup();
            });
            PopupLoader.Instance.GetPopup(energyPopupDelegate);
        }
    }

    void ShowCounter()
    {

    }

    void HideCounter()
    {

    }
}
