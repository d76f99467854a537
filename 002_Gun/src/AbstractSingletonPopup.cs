using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;

/// <summary>
/// Singleton Popup base class. Inherited popups are singly instaniated by PopupLoader and found with instance, used adter instaniation to get correct singleton.
/// </summary>
/// <typeparam name="T">Popup prefab</typeparam>
public abstract class AbstractSingletonPopup<T> : AbstractPopup where T : AbstractSingletonPopup<T>
{
    public static T instance
    {
        get
        {
            lock(_lock)
            {
                if(_instance == null)
                {
                    // Fallback search when no Awake has run yet; stays null if none exists in the
                    // scene.
                    _instance = (T)FindObjectOfType(typeof(T));
                }

				return _instance;
	        }
 		}
    }

    private static T _instance;
	private static object _lock= new object();

    protected virtual void Awake()
    {
		if(_instance == null)
        {
            _instance = this as T;
        }

       // Init runs on the stored instance, so a second copy's Awake initialises the first one
       // again.
       _instance.Init();
    }

    public virtual void OnApplicationQuit()
    {
		// release reference on exit
		_instance=null;
    }
    
	public static void DestroyInstance()
	{
		_instance=null;
	}

    public virtual void Init() { }

    public static bool exists
    {
        get
        {
            return _instance != null;
        }
    }
}
