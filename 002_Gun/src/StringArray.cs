/*
 * A serializable wrapper around a list of strings.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class StringArray {

	public List<string> array;

	public StringArray(List<string> newArray) {
		this.array = newArray;
	}

	/// <summary>
	/// Returns true when both lists have the same count and equal elements at each index, so two
	/// empty lists compare as equal.
	/// </summary>
	public bool CompareTo(StringArray other) {
		if(array.Count == other.array.Count) {
			for(int i = 0; i<array.Count; i++) {
				if(!array[i].Equals(other.array[i])) {
					return false;
				}
			}
			return true;
		} else {
			return false;
		}
	}

}
