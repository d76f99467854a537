/*
 * Holds an enemy's ordered list of waypoints, answers whether any waypoint carries a given
 * command, and can rebuild the list as copies with commands swapped or cut it down to one
 * waypoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemyPath :MonoBehaviour
{
    [SerializeField]
    public List<WayPoint> _points;

    public List<WayPoint> Points
    {
        // Creates the list on first access, so Points is never null.
        get{ return _points ?? (_points = new List<WayPoint>());}
    }

	/// <summary>
	/// Each waypoint's Destroy also destroys the command it holds.
	/// </summary>
	void OnDestroy()
	{
		if(_points != null && _points.Count > 0)
		{
			foreach(var wp in _points)
			{
				wp.Destroy();
			}
			_points.Clear();
		}
	}

	/// <summary>
	/// Compares commands by reference, not by content.
	/// </summary>
	public bool HasSpecificAction( EnemyCommandCustom command )
	{
		foreach(var waypoint in _points)
		{
			if(waypoint.command == command)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Builds fresh copies of every waypoint and puts replacedTo only on the copies whose command
	/// matched; the old waypoint objects are not destroyed here.
	/// </summary>
	public void ChangeWaypoints(EnemyCommandCustom originalCommand, EnemyCommandCustom replacedTo)
	{
		var newWayPoints = new List<WayPoint>(_points.Count);
		for(int i = 0; i < _points.Count; i++)
		{
			var newWayPoint = _points[i].Copy();
			if(_points[i].command == originalCommand)
			{
				newWayPoint.command = replacedTo;
			}
			newWayPoints.Add(newWayPoint);
		}
		_points = newWayPoints;
	}

	/// <summary>
	/// Keeps only a copy of the first waypoint, now carrying newCommand; the list must have at
	/// least one point.
	/// </summary>
	public void SetWaypoint(EnemyCommandCustom newCommand)
	{
		var waypoint = _points[0].Copy();
		_points.Clear();
		waypoint.command= newCommand;
		_points.Add(waypoint);
	}
}
