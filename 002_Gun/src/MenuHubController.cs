/*
 * Toggles a hub menu through an Animator "Shown" bool, keeping its buttons widget active while
 * shown and deactivating it only after the hide animation's length has passed. Awake publishes the
 * static Instance and wires the buttons: the menu button toggles, while the close button, every
 * hub button and the close-hub event all hide. Showing blocks the popup canvas and hiding unblocks
 * it, so the two are meant to alternate.
 */
using UnityEngine;

public class MenuHubController : MonoBehaviour
{
    public static string CLOSE_HUB_EVENT_NAME = "closeHubEvent";
    
    public struct Events
    {
        public const string SHOWN = "MenuHubController.SHOWN";
    }
    
    [SerializeField] UIButtonDelegate menuButton;
    [SerializeField] UIWidget buttonsWidget;
    [SerializeField] UIButtonDelegate[] buttons;
    [SerializeField] UIButtonDelegate closeButton;
    public static UIButtonDelegate MenuButton { get { return Instance.menuButton; } }
    public static UIButtonDelegate[] MenuButtons { get { return Instance.buttons; } }

    bool menuShown;

    Animator anim;
    public static bool BlockSystemBackbutton;
    public static MenuHubController Instance;

    void Awake()
    {
        Instance = this;
        anim = GetComponent<Animator>();

        Evt.Register(CLOSE_HUB_EVENT_NAME, HideMenu);

        foreach (var button in buttons)
        {
            // Picking any hub button also closes the hub.
            button.onClickHandler = HideMenu;
        }

        menuButton.onClickHandler = () =>
        {
            if (menuShown)
            {
                HideMenu();
            }
            else
            {
                ShowMenu();
            }
        };

        closeButton.onClickHandler = HideMenu;
    }

    void OnDestroy()
    {
        Evt.Unregister(CLOSE_HUB_EVENT_NAME, HideMenu);
        Instance = null;
    }
    
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (TopBarAlpha.IsVisible && !BlockSystemBackbutton)
            {
                return;
            }
        }
    }

    void ShowMenu()
    {
        // Cancels a deactivation pending from an earlier hide, so a quick reopen does not switch
        // the widget off while it is being shown.
        if (DeactivationCoroutine != null)
        {
            StopCoroutine(DeactivationCoroutine);
        }

        anim.SetBool("Shown", true);
        buttonsWidget.gameObject.SetActive(true);
        menuShown = true;

        PopupCanvasBlocker.Block();
    }

    private void HideMenu()
    {
        anim.SetBool("Shown", false);
        DeactivationCoroutine = StartCoroutine(DeactivateMenuObjects());
        PopupCanvasBlocker.Unblock();
    }

    Coroutine DeactivationCoroutine;
    System.Collections.IEnumerator DeactivateMenuObjects()
    {
        // Waits for the length of whatever state layer 0 is in at this moment; menuShown stays
        // true until the wait ends, so the menu button still treats the menu as shown during the
        // hide animation.
        yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
        buttonsWidget.gameObject.SetActive(false);
        menuShown = false;
    }

    void Evt_OnShowAnimFinished()
    {
        Evt.Dispatch(Events.SHOWN);
    }
}
