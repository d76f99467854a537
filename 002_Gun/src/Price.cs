using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using Galnovia;

/// <summary>
/// What goods cost: an amount in game currency (soft, hard) or in real money, with the store's
/// texts for real money. float.MaxValue as the amount means the price is not set yet.
/// </summary>
[Serializable]
public class Price
{
    private const string KEY_BASE = "PRICE_";
    private const string CURRENCY_TYPE_KEY = "_CT";
    private const string VALUE_KEY = "_V";
    private const string STRING_VALUE_KEY = "_SV";
    private const string FORMATTED_KEY = "_FV";
    private const string CURRENCY_CODE_KEY = "_CC";
    private const string CURRENCY_SYMBOL_KEY = "_CS";

    /// <summary>
    /// Shown for a real-money price the store has not priced yet.
    /// </summary>
    private const string NOT_PRICED_TEXT = "BUY";

    [SerializeField]
    private Currency _currencyType;

    [SerializeField]
    private float _value = float.MaxValue;

    [SerializeField]
    private string _stringValue = string.Empty;

    [SerializeField]
    private string _formattedStringValue = string.Empty;

    [SerializeField]
    private string _currencyCode = string.Empty;

    [SerializeField]
    private string _currencySymbol = string.Empty;

    public Price()
    {
    }

    public Price(Currency currencyType, float value)
    {
        _currencyType = currencyType;
        _value = value;
    }

    public Currency CurrencyType
    {
        get { return _currencyType; }
        set { _currencyType = value; }
    }

    public float Value
    {
        get { return _value; }
        set { _value = value; }
    }

    /// <summary>
    /// The plain amount as text, e.g. the store's "4.99". Setting a text that reads as a number
    /// sets Value too.
    /// </summary>
    public string StringValue
    {
        get { return string.IsNullOrEmpty(_stringValue) && IsValueSet() ? _value.ToString(CultureInfo.InvariantCulture) : _stringValue; }
        set
        {
            _stringValue = value ?? string.Empty;
            float parsed;
            if (TryParseAmount(_stringValue, out parsed))
            {
                _value = parsed;
            }
        }
    }

    /// <summary>
    /// The text shown on buttons: the store's text once set; otherwise the amount (with the
    /// currency symbol for real money), or "BUY" for real money not priced yet.
    /// </summary>
    public string FormattedStringValue
    {
        get
        {
            if (!string.IsNullOrEmpty(_formattedStringValue))
            {
                return _formattedStringValue;
            }
            if (_currencyType == Currency.real)
            {
                return string.IsNullOrEmpty(_stringValue) ? NOT_PRICED_TEXT : _currencySymbol + _stringValue;
            }
            return IsValueSet() ? _value.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }
        set { _formattedStringValue = value ?? string.Empty; }
    }

    public string CurrencyCode
    {
        get { return _currencyCode; }
        set { _currencyCode = value ?? string.Empty; }
    }

    public string CurrencySymbol
    {
        get { return _currencySymbol; }
        set { _currencySymbol = value ?? string.Empty; }
    }

    public bool IsValueSet()
    {
        return _value != float.MaxValue;
    }

    public Price Clone()
    {
        return (Price)MemberwiseClone();
    }

    public override string ToString()
    {
        return _currencyType + " " + FormattedStringValue;
    }

    public static void RemoveSave(string key)
    {
        key = KEY_BASE + key;

        // The root key marks that a save exists, as for VirtualGoodsPack.
        if (PersistentData.HasKey(key))
        {
            PersistentData.DeleteKey(key);
            PersistentData.DeleteKey(key + CURRENCY_TYPE_KEY);
            PersistentData.DeleteKey(key + VALUE_KEY);
            PersistentData.DeleteKey(key + STRING_VALUE_KEY);
            PersistentData.DeleteKey(key + FORMATTED_KEY);
            PersistentData.DeleteKey(key + CURRENCY_CODE_KEY);
            PersistentData.DeleteKey(key + CURRENCY_SYMBOL_KEY);
            PersistentData.Save();
        }
    }

    public static void Save(Price price, string key)
    {
        if (price == null)
        {
            DDebug.LogError("Attempt to save null price with key : " + key, LogTags.defaultTag);
            return;
        }

        RemoveSave(key);
        key = KEY_BASE + key;

        PersistentData.SetString(key, key);
        PersistentData.SetInt(key + CURRENCY_TYPE_KEY, (int)price._currencyType);
        PersistentData.SetFloat(key + VALUE_KEY, price._value);
        PersistentData.SetString(key + STRING_VALUE_KEY, price._stringValue);
        PersistentData.SetString(key + FORMATTED_KEY, price._formattedStringValue);
        PersistentData.SetString(key + CURRENCY_CODE_KEY, price._currencyCode);
        PersistentData.SetString(key + CURRENCY_SYMBOL_KEY, price._currencySymbol);
        PersistentData.Save();
    }

    /// <summary>
    /// Null if no save found.
    /// </summary>
    public static Price LoadSaved(string key)
    {
        key = KEY_BASE + key;

        if (!PersistentData.HasKey(key))
        {
            return null;
        }

        Price result = new Price();
        result._currencyType = (Currency)PersistentData.GetInt(key + CURRENCY_TYPE_KEY);
        result._value = PersistentData.GetFloat(key + VALUE_KEY, float.MaxValue);
        result._stringValue = PersistentData.GetString(key + STRING_VALUE_KEY);
        result._formattedStringValue = PersistentData.GetString(key + FORMATTED_KEY);
        result._currencyCode = PersistentData.GetString(key + CURRENCY_CODE_KEY);
        result._currencySymbol = PersistentData.GetString(key + CURRENCY_SYMBOL_KEY);
        return result;
    }

    /// <summary>
    /// Reads the amount out of a store text such as "$4.99" or "4,99 zł"; a text with both
    /// separators is left unread.
    /// </summary>
    private static bool TryParseAmount(string text, out float amount)
    {
        StringBuilder digits = new StringBuilder();
        foreach (char c in text)
        {
            if (char.IsDigit(c) || c == '.' || c == ',')
            {
                digits.Append(c);
            }
        }
        string number = digits.ToString().Trim('.', ',');
        if (number.IndexOf(',') >= 0 && number.IndexOf('.') < 0)
        {
            number = number.Replace(',', '.');
        }
        return float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out amount) && number.Length > 0;
    }
}
