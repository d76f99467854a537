/*
 * Base class giving each subclass T one shared instance, found in the scene or created on first
 * access. Its static fields are separate for every closed type T.
 */
using UnityEngine;

namespace UnityHelpers
{
public abstract class MonoSingleton<T>: MonoBehaviour
		where T: MonoSingleton<T> {

	protected static bool destroyed = false;

	protected static T self = null;

	public static T instance
	{
		get
		{
			ProvideInstance();
			return self;
		}
	}

	public static void ProvideInstance()
	{
		if (self == null)
		{
			self = FindObjectOfType( typeof( T ) ) as T;
			if ( self == null)
			{
				// Once an instance has been destroyed, no new one is created, so access during
				// teardown yields null.
				if (!destroyed)
				{
					GameObject gameObject = new GameObject ( typeof(T).ToString(), typeof ( T ) );
					self =  gameObject.GetComponent<T>();
					DDebug.LogError("Caution! New object with \"" + typeof(T).ToString() +"\" has been created procedurally. There are no inspector references set, no tag, no layer etc");
				}

				if(self == null)
				{
					DDebug.LogError("Problem during the creation of " + typeof(T).ToString());
				}
			}
		}
	}

	protected virtual void Awake()
	{
		destroyed = false;
		if ( self == null)
		{
			self = this as T;
		}

		// Init runs on whichever object already holds self, which for a later duplicate is the
		// first instance.
		self.Init();
	}

	public virtual void Init() {
	}

	public virtual void OnApplicationQuit()
	{
		self = null;
	}

	public static void DestroyInstance()
	{
		self = null;
	}

	public static bool exists
	{
		get { return self!=null;}
	}

	public virtual void OnDestroy()
	{
		self = null;
		destroyed = true;
	}
}
}
