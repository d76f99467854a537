/*
 * Resolves a localization key into display text, expands `{name}` placeholders in it, and writes
 * the result to whichever label components sit on the same object. Placeholders are filled from
 * the localization table first and then from per-instance special values. SetKey and
 * SetSpecialValue store their input and re-run OnLocalize, and Start runs it once. The value
 * setter is a separate path that writes a raw string into a label, into an input's default text,
 * or into a sprite name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

public class UUIExtendedLocalize : MonoBehaviour
{

  public string key;

  private string prefixToAdd;

  private string sufixToAdd;

  /// <summary>
  /// Lazy match: "{a} and {b}" gives two matches, "{a}" and "{b}", not one match spanning both. At
  /// least one character is required, so "{}" never matches.
  /// </summary>
  private const string pattern = @"\{.+?\}";

  /// <summary>
  /// Runtime placeholder values, consulted only when the localization table has no entry for the
  /// placeholder name.
  /// </summary>
  private DictionaryStringString specialKeys = new DictionaryStringString();

  public bool HasSpecialKey(string key)
  {
    return specialKeys.HasSpecialKey(key);
  }

  public string GetSpecialKeyValue(string key)
  {
    return specialKeys.GetSpecialKeyValue(key);
  }

  public void SetSpecialKeyValue(string key, string value)
  {
    specialKeys.SetSpecialKeyValue(key, value);
  }
  public void SetKey(string newKey)
  {
    key = newKey;
    OnLocalize();
  }

  public string value
  {
    set
    {
      // Null or empty strings are ignored, so the current text or sprite stays as it is.
      if (!String.IsNullOrEmpty(value))
      {
        UIWidget widget = GetComponent<UIWidget>();
        UILabel lbl = widget as UILabel;
        UISprite sp = widget as UISprite;

        if (lbl != null)
        {
          UIInput input = NGUITools.FindInParents<UIInput>(lbl.gameObject);

          // When the label belongs to an input field, the value becomes the input's default text
          // instead of being written straight into the label.
          if (input != null && input.label == lbl)
          {
            input.defaultText = value;
          }
          else
          {
            lbl.text = value;
          }
        }
        else if (sp != null)
        {
          sp.spriteName = value;
          // Resizes the sprite to the native size of its new image.
          sp.MakePixelPerfect();
        }
      }
    }
  }

  protected bool mStarted = false;

  void Start()
  {
    mStarted = true;
    OnLocalize();
  }

  public void SetSpecialValue(string key, string value)
  {
    SetSpecialKeyValue(key, value);
    OnLocalize();
  }

  /// <summary>
  /// Localize the widget on demand. Call this only when you change the key for this label!
  /// </summary>
  public void OnLocalize()
  {
    Text text = GetComponent<Text>();
    UIWidget widget = GetComponent<UIWidget>();
    UILabel lbl = widget as UILabel;

    UIText txt = GetComponent<UIText>();

    // With no key set, the label's current text is used as the key and stored, so later calls
    // reuse it.
    if (string.IsNullOrEmpty(key) && lbl != null)
      key = lbl.text;

    string finalResult = string.Empty;
    string toSearch;


    // If the key is still empty, finalResult stays empty and nothing is written at the end.
    if (!string.IsNullOrEmpty(key))
    {
      toSearch = Localization.Get(key, true);

      if (toSearch != null)
      {
        finalResult = toSearch;
      }
      else
      {
        // A null lookup result stops here and leaves the widget showing its current text.
        return;
      }
    }

    MatchCollection mc = Regex.Matches(finalResult, pattern);
    foreach (Match m in mc)
    {
      string result = m.Value;
      result = result.Replace("{", string.Empty);
      result = result.Replace("}", string.Empty);

      // The localization table wins over special keys: if "{score}" exists in both, the
      // translation is used.
      if (Localization.Exists(result))
      {
        finalResult = finalResult.Replace(m.Value, Localization.Get(result, true));
      }
      else if (specialKeys.HasSpecialKey(result))
      {
        string value = specialKeys.GetSpecialKeyValue(result);
        // A special value may contain placeholders of its own; these are resolved only against
        // localization, one level deep.
        MatchCollection mcValue = Regex.Matches(value, pattern);

        if (mcValue.Count == 0)
        {
          finalResult = finalResult.Replace(m.Value, value);
        }
        else
        {
          foreach (Match mValue in mcValue)
          {
            string finalKey = mValue.Value.Replace("{", string.Empty).Replace("}", string.Empty);
            value = value.Replace(mValue.Value, Localization.Get(finalKey, true));
          }

          finalResult = finalResult.Replace(m.Value, value);
        }
      }
      else if ( result[0]=='_' )
      {
          finalResult = finalResult.Replace(m.Value, string.Empty);
      }
    }

    if (!string.IsNullOrEmpty(prefixToAdd) || !string.IsNullOrEmpty(sufixToAdd))
    {
      finalResult = prefixToAdd + finalResult + sufixToAdd;
    }

    // An empty result leaves every target component unchanged.
    if (!String.IsNullOrEmpty(finalResult))
    {
      if (lbl != null)
        lbl.text = finalResult;
      if (txt != null)
        txt.text = finalResult;
      if (text != null)
        text.text = finalResult;
    }
  }
}
