using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

[Serializable]
public class Balance : ScriptableObject
{
	public string[] properties;

	[NonSerialized]
	private Dictionary<string, float[]> batch;

	/// <summary>
	/// Collects every public field whose name contains "prop_" and makes sure each holds a list.
	/// </summary>
	public void CreateInit()
	{
		properties = (from name in (from field in GetType().GetFields()
			select field.Name).ToArray()
			where name.Contains("prop_")
			select name).ToArray();
		string[] array = properties;
		foreach (string name in array)
		{
			List<BalanceProperty> value = this.GetValue<List<BalanceProperty>>(name);
			if (value == null)
			{
				value = new List<BalanceProperty>();
				this.SetValue(name, value);
			}
		}
	}

	public float GetDefault(string propName)
	{
		return this.GetValue<float>("def_" + propName);
	}

	public float Get(string propName, float def)
	{
		// Always module 1, so this returns the value in effect at the first module.
		return GetPropValue(propName, 1, def);
	}

	private float GetPropValue(string prop, int moduleIndex, float def)
	{
		if (batch == null)
		{
			Batch();
		}
		// Keys drop the "prop_" prefix. An unknown name throws, and an empty list yields null and
		// returns def.
		float[] array = batch[prop];
		if (array == null)
		{
			return def;
		}
		if (moduleIndex < 1)
		{
			moduleIndex = 1;
		}
		if (moduleIndex >= array.Length)
		{
			return array[array.Length - 1];
		}
		return array[moduleIndex - 1];
	}

	private void Batch()
	{
		batch = new Dictionary<string, float[]>();
		string[] array = properties;
		foreach (string text in array)
		{
			List<BalanceProperty> value = this.GetValue<List<BalanceProperty>>(text);
			if (value == null)
			{
				continue;
			}
			// Expands the steps into one value per module. Steps (from 1, 5) and (from 3, 8) give
			// [5, 5, 8].
			int num = ((value.Count > 0) ? value.Last()._from : 0);
			// A last step with _from 0 still gets a one-entry table.
			if (num == 0 && value.Count > 0)
			{
				num = 1;
			}
			float[] array2 = ((num > 0) ? new float[num] : null);
			for (int j = 0; j < num; j++)
			{
				array2[j] = 0f;
			}
			for (int k = 0; k < value.Count - 1; k++)
			{
				BalanceProperty balanceProperty = value[k];
				BalanceProperty balanceProperty2 = value[k + 1];
				for (int l = balanceProperty._from - 1; l <= balanceProperty2._from - 2; l++)
				{
					array2[l] = balanceProperty._value;
				}
			}
			if (array2 != null)
			{
				array2[num - 1] = value.Last()._value;
			}
			batch.Add(text.Replace("prop_", string.Empty), array2);
		}
	}
}
