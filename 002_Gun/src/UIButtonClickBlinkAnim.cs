/*
 * Gives a button a brief flash on click by fading an overlay child from 0.7 alpha to 0. Start
 * subscribes to whichever click source is present, an NGUI UIButtonDelegate or a uGUI Button. It
 * also builds the overlay to match the button's own UISprite or Image. Each click then runs the
 * matching fade coroutine. OnEnable resets the overlay to transparent, and OnDestroy unsubscribes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIButtonClickBlinkAnim : MonoBehaviour
{
    private GameObject _blink;
    private UITexture _blinkTexture;
    private UISprite _thisUiSprite;
    private Image _blinkImage;
    private Image _thisImage;


    // Use this for initialization
    private void Start()
    {
        if (GetComponent<UIButtonDelegate>() != null)
        {
            GetComponent<UIButtonDelegate>().onClickHandler += OnClickButtonAnimNGUI;
        }
        if (GetComponent<Button>() != null)
        {
            GetComponent<Button>().onClick.AddListener(OnClickButtonAnimUUI);
        }

        _thisUiSprite = GetComponent<UISprite>();
        _thisImage = GetComponent<Image>();

        _blink = new GameObject();
        _blink.transform.SetParent(transform);
        _blink.name = "BlinkButtonAnim";

        // NGUI path: a grey texture copies the sprite's pivot and size, draws two depth steps
        // above it, and starts invisible.
        if (_thisUiSprite != null)
        {
            _blinkTexture = _blink.AddComponent<UITexture>();
            _blinkTexture.mainTexture = PersistentAssets.instance.graphics.GreySquare;
            _blinkTexture.alpha = 0;
            _blinkTexture.pivot = _thisUiSprite.pivot;
            _blinkTexture.SetDimensions((int)_thisUiSprite.localSize.x, (int)_thisUiSprite.localSize.y);
            _blinkTexture.depth = _thisUiSprite.depth + 2;
        }
        else if (_thisImage != null)
        {
            // Adding an Image brings a RectTransform with it. That RectTransform is then stretched
            // to fill the parent with zero offsets.
            _blinkImage = _blink.AddComponent<Image>();
            Color color = _blinkImage.color;
            color.a = 0;
            _blinkImage.color = color;
            RectTransform _blinkRectTransform = _blink.GetComponent<RectTransform>();
            _blinkRectTransform.localScale = Vector3.one;
            _blinkRectTransform.anchorMin = new Vector2(0, 0);
            _blinkRectTransform.anchorMax = new Vector2(1, 1);
            _blinkRectTransform.offsetMax = Vector2.zero;
            _blinkRectTransform.offsetMin = Vector2.zero;
        }

        _blink.transform.localPosition = Vector3.zero;
    }

    private void OnEnable()
    {
        // A blink coroutine stops when the object is deactivated, which can leave the overlay
        // partly visible; this clears it. On the first enable, which runs before Start, both
        // fields are still null and nothing happens.
        if (_blinkImage != null)
        {
            if (_blinkImage.color.a != 0)
            {
                Color color = _blinkImage.color;
                color.a = 0;
                _blinkImage.color = color;
            }
        }

        if (_blinkTexture && _blinkTexture.alpha != 0)
        {
            _blinkTexture.alpha = 0;
        }
    }

    private void OnClickButtonAnimUUI()
    {
        // StartCoroutine cannot run on an inactive GameObject, hence the activeInHierarchy check.
        if (_blinkImage != null && gameObject.activeInHierarchy)
        {
            StartCoroutine(BlinkAlfa());
        }
    }

    private IEnumerator BlinkAlfa()
    {
        Color tempColor = _blinkImage.color;
        // Eight frames, one step each: alpha 0.7, 0.6 and so on down to 0.0.
        for (int i = 7; i >= 0; i--)
        {
            tempColor.a = i / 10f;
            _blinkImage.color = tempColor;
            yield return null;
        }
    }


    private void OnClickButtonAnimNGUI()
    {
        if (_blinkTexture != null)
        {
            StartCoroutine(BlinkNGUIAlfa());
        }
    }

    private IEnumerator BlinkNGUIAlfa()
    {
        // Same eight-frame fade as BlinkAlfa, set through the NGUI texture's alpha.
        for (int i = 7; i >= 0; i--)
        {
            _blinkTexture.alpha = i / 10f;
            yield return null;
        }
    }

    private void OnDestroy()
    {
        if (GetComponent<UIButtonDelegate>() != null)
        {
            GetComponent<UIButtonDelegate>().onClickHandler -= OnClickButtonAnimNGUI;
        }
        if (GetComponent<Button>() != null)
        {
            GetComponent<Button>().onClick.RemoveListener(OnClickButtonAnimUUI);
        }
    }
}
