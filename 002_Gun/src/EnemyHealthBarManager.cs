/*
 * Owns a pool of health bar clones made from the EnemyHealthBar under this object. It drives each
 * clone's Refresh from its own Update and hands bars to enemies on request. Awake registers the
 * manager in one of two static slots, enemy or ally, chosen by enemyHealthbars.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHelpers;

public class EnemyHealthBarManager : MonoBehaviour {

	public static EnemyHealthBarManager EnemyHealthBarManagerInstance {get; private set;}
	public static EnemyHealthBarManager AllyHealthBarManagerInstance {get; private set;}
	
	public int healthBarPoolSize;
	public List<EnemyHealthBar> healthBars;

	public bool enemyHealthbars;

	private EnemyHealthBar blueprint = null;
	
	void Awake()
	{
		// The blueprint is kept out of the list, so it is never refreshed or assigned; only its
		// clones are.
		blueprint = GetComponentInChildren<EnemyHealthBar>();
		
		healthBars = new List<EnemyHealthBar>(healthBarPoolSize);
		for(int i = 0; i < healthBarPoolSize; ++i) 
		{
			healthBars.Add((EnemyHealthBar)Instantiate(blueprint));
			// Clones share the blueprint's parent and copy its world position, rotation and local
			// scale.
			healthBars[i].transform.parent = blueprint.transform.parent;
			healthBars[i].transform.position = blueprint.transform.position;
			healthBars[i].transform.rotation = blueprint.transform.rotation;
			healthBars[i].transform.localScale = blueprint.transform.localScale;		
		}

		if(enemyHealthbars)
		{
			EnemyHealthBarManagerInstance = this;
		}
		else
		{
			AllyHealthBarManagerInstance = this;		
		}
	}
	
	void OnDestroy()
	{
		// Both slots are cleared, whichever one this instance filled.
		EnemyHealthBarManagerInstance = null;
		AllyHealthBarManagerInstance = null;
	}

	public void Update()
	{
		for(int i = 0; i < healthBars.Count; ++i) 
		{
			healthBars[i].Refresh(this);
		}
	}

	public void AssignHealthBar(Enemy enemy, bool dontHide = false)
	{
		var availableId = -1;
		if(!enemy.dontShowHealthBar)
		{
			// An enemy that already has a bar returns early. Otherwise the loop keeps overwriting
			// availableId, so the highest free index wins.
			for(int i = 0; i < healthBars.Count; ++i) 
			{
				if(healthBars[i].Enemy == enemy)
				{
					return;
				}
				else if(healthBars[i].Enemy == null)
				{
					availableId = i;
				}
			}
			
			if(availableId >= 0)
			{
				healthBars[availableId].AssignEnemy(enemy, dontHide);
			}
			else
			{
				// An exhausted pool grows without limit, and the new clone gets the parent and
				// transform copy done in Awake.
				healthBars.Add((EnemyHealthBar)Instantiate(blueprint));
				healthBars.Last().transform.parent = blueprint.transform.parent;
				healthBars.Last().transform.position = blueprint.transform.position;
				healthBars.Last().transform.rotation = blueprint.transform.rotation;
				healthBars.Last().transform.localScale = blueprint.transform.localScale;
				healthBars.Last().AssignEnemy(enemy, dontHide);
			}
		}
	}
}
