/*
 * Describes one point on an enemy path, with its command, radius and a position that is stored
 * relative to the owning path's transform when there is one.
 */
using UnityEngine;

public class WayPoint : ScriptableObject
{
    public EnemyCommandCustom command;
    public bool isSelected;
    public EnemyPath container;

	private float radiusPrivate = 0.5f;
    public float radius
    {
        get{ return radiusPrivate; }
        set
        {
          	radiusPrivate = value;  
        }
    }

	public Vector3 position = Vector3.zero;
	/// <summary>
	/// With a container at (10,0,0), setting Position to (12,1,0) stores (2,1,0), and reading it
	/// back gives (12,1,0) again.
	/// </summary>
	public Vector3 Position
	{
		get
		{
			if(container == null)
			{
				return position;
			}
			return container.gameObject.transform.position + position;
		}
		set
		{
			if(container == null)
			{
				position = value;
			}
			else
			{
				position = value - container.gameObject.transform.position;
			}
		}
	}

    public void Init()
    {
    }

	public void Destroy()
	{
		// Destroys the held command before destroying this asset through Unity's static Destroy.
		if(command )
		{
			command.Destroy();
			command = null;
		}
		Destroy( this );
	}

	public WayPoint Copy()
	{
		var waypointNew = CreateInstance<WayPoint>();
		waypointNew.Init();
		// The copy shares the same command object instead of duplicating it.
		waypointNew.command = command;
		// The container is set before Position so the world position is converted back into an
		// offset from the same container.
		waypointNew.container = container;
		waypointNew.Position = Position;
		waypointNew.radius = radius;
		waypointNew.name = name;
		
		return waypointNew;
	}
}
