/*
 * Base asset for tunable values stored as stepped lists of BalanceProperty. Each public field
 * whose name contains "prop_" is a property; Batch expands every list once into an array of one
 * value per module, keyed by the field name without "prop_". Get then reads from that cache and
 * falls back to the given default when a property has no steps.
 */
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

	public void CreateInit()
	{
		// Collects the names of the public fields containing "prop_" and gives every null list an
		// empty one.
		properties = (from name in (from field in GetType().GetFields()
			select field.Name).ToArray()
			where name.Contains("prop_")
			select name).ToArray();
		foreach (string name in properties)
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
		return GetPropValue(propName, 1, def);
	}

	/// <summary>
	/// moduleIndex is 1-based; values below 1 are raised to 1, and indexes at or past the end
	/// return the last value.
	/// </summary>
	private float GetPropValue(string prop, int moduleIndex, float def)
	{
		if (batch == null)
		{
			Batch();
		}
		float[] valuePerModule = batch[prop];
		if (valuePerModule == null)
		{
			return def;
		}
		if (moduleIndex < 1)
		{
			moduleIndex = 1;
		}
		if (moduleIndex >= valuePerModule.Length)
		{
			return valuePerModule[valuePerModule.Length - 1];
		}
		return valuePerModule[moduleIndex - 1];
	}

	private void Batch()
	{
		batch = new Dictionary<string, float[]>();
		foreach (string fieldName in properties)
		{
			List<BalanceProperty> steps = this.GetValue<List<BalanceProperty>>(fieldName);
			if (steps == null)
			{
				continue;
			}
			// The module count is the _from of the last step. Example: steps (from 1, value 10)
			// and (from 3, value 20) give three slots filled as 10, 10, 20.
			int moduleCount = ((steps.Count > 0) ? steps.Last()._from : 0);
			if (moduleCount == 0 && steps.Count > 0)
			{
				moduleCount = 1;
			}
			// An empty list yields null, which makes GetPropValue return its default.
			float[] valuePerModule = ((moduleCount > 0) ? new float[moduleCount] : null);
			for (int j = 0; j < moduleCount; j++)
			{
				valuePerModule[j] = 0f;
			}
			for (int k = 0; k < steps.Count - 1; k++)
			{
				BalanceProperty step = steps[k];
				BalanceProperty nextStep = steps[k + 1];
				for (int l = step._from - 1; l <= nextStep._from - 2; l++)
				{
					valuePerModule[l] = step._value;
				}
			}
			if (valuePerModule != null)
			{
				valuePerModule[moduleCount - 1] = steps.Last()._value;
			}
			batch.Add(fieldName.Replace("prop_", string.Empty), valuePerModule);
		}
	}
}
