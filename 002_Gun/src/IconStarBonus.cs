/*
 * Exposes the star bonus icon's Animator and UISprite through static members so other scripts can
 * shake, tint and desaturate it without a reference. Awake fills the statics and OnDestroy clears
 * them. Play and Stop log an error when no Animator is set, while Desaturate, Saturate and
 * GetAnimateParameterFormAnimator use the references directly.
 */
using UnityEngine;

public class IconStarBonus : MonoBehaviour
{
    private static readonly Color saturatedColor = Color.white;
    private static readonly Color desaturatedColor = new Color(0.7f, 0.7f, 0.7f, 0.9f);

    public static Animator anim;
    public static UISprite sprite;

    private const int saturated = 1;
    private const int desaturated = 0;

    /// <summary>
    /// Cached id of the material's _Saturation float, set in Awake and written with the saturated
    /// (1) or desaturated (0) constant.
    /// </summary>
    private static int saturationShaderProperty;

	void Awake ()
    {
        sprite = GetComponent<UISprite>();
        anim = GetComponent<Animator>();
        saturationShaderProperty = Shader.PropertyToID("_Saturation");
    }

    private void OnDestroy()
    {
        anim = null;
        sprite = null;
    }

    /// <summary>
    /// Sets the Animator's Animate bool, which GlowStarBonus polls to know when to restart the
    /// shake.
    /// </summary>
    public static void Play(string name)
    {
        if (anim != null)
        {
            anim.SetBool("Animate", true);
        }
        else
        {
            DDebug.LogError("No animator or animator requested before reference has been set");
        }
    }

    public static void Stop()
    {
        if (anim != null)
        {
            anim.SetBool("Animate", false);
        }
        else
        {
            DDebug.LogError("No animator or animator requested before reference has been set");
        }
    }

    public static void Desaturate()
    {
        sprite.color = desaturatedColor;
        sprite.material.SetFloat(saturationShaderProperty, desaturated);
    }

    public static void Saturate()
    {
        sprite.color = saturatedColor;
        sprite.material.SetFloat(saturationShaderProperty, saturated);
    }

    public static bool GetAnimateParameterFormAnimator()
    {
        return anim.GetBool("Animate");
    }
}
