/*
 * Tracks a streak of consecutive headshot kills and asks for a basic, good or awesome ribbon,
 * depending on its length. Streaks of 1 to 4 give basic, 5 to 9 give good and 10 or more give
 * awesome. Any kill without a headshot resets the streak.
 */
using UnityEngine;


public class HeadshotRibbons : MonoBehaviour 
{	
	private int ribbonCounter;
	
	private const int basicCount = 0;
	private const int goodCount = 5;
	private const int awesomeCount = 10;
	
	void Start () 
	{
		ribbonCounter = 0;
		
		Evt.Register("EnemyHeadshotKill", OnHeadShot);
		Evt.Register("EnemyKillWithoutHeadshot", OnNormalKill);
	}
	
	void OnDestroy () 
	{
		Evt.Unregister("EnemyHeadshotKill", OnHeadShot);
		Evt.Unregister("EnemyKillWithoutHeadshot", OnNormalKill);
	}
	
	private void OnHeadShot()
	{
		ribbonCounter++;
		if(ribbonCounter >= awesomeCount)
		{
			Evt.Dispatch("ShowHeadshotRibbonAwesome");
		}
		else if(ribbonCounter >= goodCount)
		{
			Evt.Dispatch("ShowHeadshotRibbonGood");
		}
		else
		{
			Evt.Dispatch("ShowHeadshotRibbonBasic");
		}
	}
	
	private void OnNormalKill()
	{
		ribbonCounter = 0;
	}
}
