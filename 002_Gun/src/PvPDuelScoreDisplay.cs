/*
 * Shows PvP duel scores as text. Each SetScore call replaces the label with one "name: value" line
 * per entry, in dictionary order; for example, {A: 3} gives "A: 3".
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

public class PvPDuelScoreDisplay : MonoBehaviour,IPvPScore 
{
	[SerializeField] 
	private UILabel _displayLabel=null;
	
	public void Awake()
	{
		_displayLabel.text = "";
	}
	
	public void SetScore(Dictionary<string,float> scores)
	{
		_displayLabel.text ="";
		
		foreach (KeyValuePair<string,float> kv in scores)
		{
			_displayLabel.text += kv.Key + ": " + kv.Value + "\n";
		}
	}
}
