/*
 * Animates two UI strips, found by the names topStrip and bottomStrip, between two marker
 * positions, alternating direction on each run through a static flag. On the first run, a copy of
 * each strip's destination marker is made, named original, and placed at the strip's current
 * position to record where it started. Each strip then moves for 2 s with exponential easing. A
 * Schedule started on each strip calls MarkAsChangedRecursive and is aborted when that strip's
 * move ends. The command completes at once without waiting for the animation.
 */
using UnityEngine;
using UnityHelpers;

[System.Serializable]
public class EnemyCommandTogglMovieStrips : EnemyCommand
{
	/// <summary>
	/// Static, so the direction alternates across every instance and run, not per enemy.
	/// </summary>
	static bool toggle = false;
	public static string CommandName()
    {
        return "ToggleMovieStrips"; 
    }

    protected override EnemyCommand InitClone(EnemyCommand other)
    {
        return other;
    }

    public override void StartCommand(Enemy enemy)
    {
        base.StartCommand(enemy);

		GameObject topStrip, bottomStrip;
		// GameObject.Find only returns active objects; both strips must be found, since their
		// parents are read right away.
		topStrip = GameObject.Find ("topStrip");
		bottomStrip = GameObject.Find ("bottomStrip");
		GameObject topStripParent = topStrip.transform.parent.gameObject;
		GameObject bottomStripParent = bottomStrip.transform.parent.gameObject;

		GameObject topStripDest = topStripParent.FindGameObjectWithNameInChilds ("destination");
		GameObject bottomStripDest = bottomStripParent.FindGameObjectWithNameInChilds ("destination");
		
		GameObject topStripOriginal = topStripParent.FindGameObjectWithNameInChilds ("original");
		GameObject bottomStripOriginal = bottomStripParent.FindGameObjectWithNameInChilds ("original");
		
		
		// Both originals absent means first use; the copies stay in the hierarchy, so later runs
		// reuse the recorded start positions.
		if(topStripOriginal == null && bottomStripOriginal == null)
		{
			// Not yet created, create
			topStripOriginal = GameObject.Instantiate(topStripDest) as GameObject;
			topStripOriginal.transform.parent = topStripDest.transform.parent; 
			topStripOriginal.transform.position = topStrip.transform.position;
			topStripOriginal.name = "original";
			
			bottomStripOriginal = GameObject.Instantiate(bottomStripDest)as GameObject;
			bottomStripOriginal.transform.parent = bottomStripDest.transform.parent; 
			bottomStripOriginal.transform.position = bottomStrip.transform.position;
			bottomStripOriginal.name = "original";
		}
			
		Vector3 topStripDestLocalPosition = topStripDest.transform.localPosition;
		Vector3 topStripOriginalLocalPosition = bottomStrip.transform.parent.gameObject.FindGameObjectWithNameInChilds ("destination").transform.localPosition;
			
		Vector3 bottomStripDestLocalPosition = topStripOriginal.transform.localPosition;
		Vector3 bottomStripOriginalLocalPosition = bottomStripOriginal.transform.localPosition;
		
		if (topStrip && bottomStrip) 
		{
			// A Schedule per strip runs MarkAsChangedRecursive on it; the sequences below abort
			// each one when that strip's move finishes.
			Schedule animationSchedulTop = new Schedule (new Call (delegate() 
			{
				MarkAsChangedRecursive(topStrip);
			}));
			Schedule animationSchedulBottom = new Schedule (new Call (delegate() 
			{
				MarkAsChangedRecursive (bottomStrip);
			}));
			
			ActionEase topEase, bottomEase;
			
			// A true toggle moves with EaseExponentialIn and a false one with EaseExponentialOut,
			// each a 2 s move to a local position.
			if(toggle)
			{
				topEase = new EaseExponentialIn(new MoveLocalTo (bottomStripDestLocalPosition, 2f, true));
				bottomEase = new EaseExponentialIn(new MoveLocalTo (bottomStripOriginalLocalPosition, 2f, true));
			}
			else 
			{
				topEase = new EaseExponentialOut(new MoveLocalTo (topStripDestLocalPosition, 2f, true));
				bottomEase = new EaseExponentialOut(new MoveLocalTo (topStripOriginalLocalPosition, 2f, true));
			}
				
			// Flipped before the moves start, so the next run takes the other branch.
			toggle = !toggle;
			
			animationSchedulTop.Start(topStrip);
			animationSchedulBottom.Start(bottomStrip);
				
			new Sequence (topEase, new Call (delegate() 
			{
				animationSchedulTop.Abort ();					
			})).Start(topStrip);
			
			new Sequence (bottomEase, new Call (delegate()
			{
				animationSchedulBottom.Abort();
			})).Start(bottomStrip);
		}
					
		// Set immediately; the strips keep moving for 2 s after the command reports done.
		isDone = true;
    }

	/// <summary>
	/// Visits obj and its whole hierarchy depth first; marking each NGUI UIWidget changed makes it
	/// refresh while its transform moves.
	/// </summary>
	public static void MarkAsChangedRecursive(GameObject obj)
	{
		UIWidget widg = obj.GetComponent<UIWidget>();
		if (widg != null)
		{
			widg.MarkAsChanged();
		}
		
		foreach(Transform child in obj.transform)
		{
			MarkAsChangedRecursive(child.gameObject);
		}
	}



    public override void FixedUpdate()
    {
    }
}
