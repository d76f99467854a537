/*
 * Keeps a tree of UINode screens found under this object and switches which views are active when
 * a screen is shown. Link walks the hierarchy and fills lookups by view and by name. ShowNode
 * marks the chain of ancestors being left as hidden and the new chain as visible, applies the
 * result, refreshes registered map buttons and raises events. A stack of earlier screens lets
 * GoBack return, and names queued outside MainMenu are pushed once that scene loads. Only one
 * ShowNode call takes effect per frame, because Update clears the lock it sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gun.Map;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;
using Action = System.Action;

public class UIMap : MonoSingleton<UIMap>
{
	/// <summary>
	/// Dispatched through Evt&lt;string&gt; with the shown node's name at the end of each ShowNode
	/// call that the lock does not block.
	/// </summary>
	public const string UIMAP_SHOW_NODE_EVENT = "UIMapShowNode";

	/// <summary>
	/// Dispatched with the current node's name once the shown view or its parent finishes fading
	/// in, or at once when neither has a UIGenericInOut.
	/// </summary>
	public const string UIMAP_SHOW_NODE_AFTER_INTRO_EVENT = "UIMapShowNodeAfterIntro";

	/// <summary>
	/// Static, so it outlives this instance; Start shows it once and then resets it to
	/// defaultDefaultView.
	/// </summary>
	public static string defaultView = string.Empty;

	public string defaultDefaultView = string.Empty;

	public string defaultTmpParent = string.Empty;

	public object defaultCustomData;

	private Dictionary<object, object> _sharedData = new Dictionary<object, object>();

	/// <summary>
	/// Node names requested while another scene is active; LevelLoadedCallback pushes them to
	/// history when MainMenu loads.
	/// </summary>
	private static List<string> nodesToAddToHistory = new List<string>();

	private UINode current;

	private Dictionary<GameObject, UINode> nodes = new Dictionary<GameObject, UINode>();

	private Dictionary<string, UINode> nodesByName = new Dictionary<string, UINode>();

	private Dictionary<string, UIMapButton> buttons = new Dictionary<string, UIMapButton>();

	/// <summary>
	/// Created in Awake; GoBack pops it, and ShowNode pushes the previous node only when that node
	/// tracks history.
	/// </summary>
	private Stack<UINode> history;

	public static List<GameObject> hiddingObjects = new List<GameObject>();

	public Action OnNodeChanged;

	/// <summary>
	/// Set by the first ShowNode in a frame and cleared in Update, so further ShowNode calls in the
	/// same frame return without doing anything.
	/// </summary>
	private bool locked;

	public static Dictionary<object, object> sharedData
	{
		get
		{
			return UnityHelpers.MonoSingleton<UIMap>.instance._sharedData;
		}
	}

	public string CurrentView
	{
		get
		{
			return (!(current != null)) ? "unknown" : current.name;
		}
	}

	public string CurrentViewParent
	{
		get
		{
			return (!(current != null)) ? "unknown" : current.parent.name;
		}
	}

	public static void SetSharedData(object key, object value)
	{
		// Overwrites the value for an existing key and adds it otherwise, so a second call with
		// the same key replaces the first.
		Dictionary<object, object> dictionary = sharedData;
		if (dictionary.ContainsKey(key))
		{
			dictionary[key] = value;
		}
		else
		{
			dictionary.Add(key, value);
		}
	}

	public static object GetSharedData(object key)
	{
		object result = null;
		sharedData.TryGetValue(key, out result);
		return result;
	}

	public static object PopSharedData(object key)
	{
		object result = null;
		// Removes the entry, so the value can be read only once; a missing key returns null.
		if (sharedData.TryGetValue(key, out result))
		{
			sharedData.Remove(key);
		}
		return result;
	}

	private void Update()
	{
		locked = false;
	}

	public static bool NodeExists(string nodeName)
	{
		UINode value = null;
		UnityHelpers.MonoSingleton<UIMap>.instance.nodesByName.TryGetValue(nodeName, out value);
		return value != null && value.view != null;
	}

	public static T GetReceiver<T>(string nodeName) where T : MonoBehaviour
	{
		UINode value = null;
		UnityHelpers.MonoSingleton<UIMap>.instance.nodesByName.TryGetValue(nodeName, out value);
		if (value != null)
		{
			if (value.receiver != null)
			{
				T val = value.receiver as T;
				return val;
			}
			return null;
		}
		return null;
	}

	public static void AddNodeToHistoryStack(string uiNodeName)
	{
		// In MainMenu the node is pushed at once and unknown names are ignored; in any other scene
		// the name is only queued.
		if (SceneHelpers.IsCurrentScene("MainMenu"))
		{
			UINode value = null;
			UnityHelpers.MonoSingleton<UIMap>.instance.nodesByName.TryGetValue(uiNodeName, out value);
			if (value != null)
			{
				UnityHelpers.MonoSingleton<UIMap>.instance.history.Push(value);
			}
		}
		else
		{
			nodesToAddToHistory.Add(uiNodeName);
		}
	}

	public void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
	{
		// Scene names are compared case-insensitively; queued names are replayed in the order they
		// were added, and the queue is then emptied.
		if (scene.name.ToLower() == "MainMenu".ToLower())
		{
			for (int i = 0; i < nodesToAddToHistory.Count; i++)
			{
				AddNodeToHistoryStack(nodesToAddToHistory[i]);
			}
			nodesToAddToHistory.Clear();
		}
	}

	public static void GoBack()
	{
		if (UnityHelpers.MonoSingleton<UIMap>.instance.history.Count > 0)
		{
			UINode uINode = UnityHelpers.MonoSingleton<UIMap>.instance.history.Pop();
			// Passes addToHistory false so going back does not push the screen being left, and
			// shows the node under its own parent; an empty history falls back to mainScreen.
			UnityHelpers.MonoSingleton<UIMap>.instance.ShowNode(uINode, uINode.parent, false, null, false, false);
		}
		else
		{
			UnityHelpers.MonoSingleton<UIMap>.instance.ShowObject("mainScreen", false);
		}
	}

	public static void Show(GameObject obj, GameObject parent)
	{
		UnityHelpers.MonoSingleton<UIMap>.instance.ShowObject(obj, parent);
	}

	public static void Show(GameObject obj, string parent)
	{
		UnityHelpers.MonoSingleton<UIMap>.instance.ShowObject(obj, parent);
	}

	public static void Show(GameObject obj)
	{
		UnityHelpers.MonoSingleton<UIMap>.instance.ShowObject(obj, string.Empty);
	}

	public static void Show(string name, string parent = null)
	{
		Debug.Log("+++ UIMap.Show : " + name);
		UnityHelpers.MonoSingleton<UIMap>.instance.ShowObject(name, parent, false, null, false);
		// Besides showing the node, this asks the ad callback helper for delayed calls on crates
		// and arsenalUI; every other name, crates included, hides the video icon.
		if(name.Equals("crates"))
		{
			AdVedioCallBack.Instance.ShowDelayFullScreen("13");
		}
		if (name.Equals("arsenalUI"))
		{
			AdVedioCallBack.Instance.ShowDelayIcon(AdVedioCallBack.IconType.Bullet);
			AdVedioCallBack.Instance.ShowDelayFullScreen("11");
        }
		else
		{
			Adunion4Unity.Instance.HiddenVideoIcon();
		}
	}

	public static void Show(UIMapScreens name, string parent = null)
	{
		UnityHelpers.MonoSingleton<UIMap>.instance.ShowObject(name.ToString(), parent, false, null, false);
	}

	public static void Show(UIMapScreens name, bool tmpHideParent)
	{
		UnityHelpers.MonoSingleton<UIMap>.instance.ShowObject(name.ToString(), null, false, null, tmpHideParent);
    }

    public static void RegisterButton(UIMapButton button)
	{
		UnityHelpers.MonoSingleton<UIMap>.instance.RegisterMapButton(button);
	}

	public void ShowObject(string nodeName, bool immediate = false)
	{
		ShowObject(nodeName, string.Empty, immediate, null, false);
	}
          
	public void ShowObject(string nodeName, string parent, bool immediate = false, object customData = null, bool tmpHideParent = false)
	{
		// An unknown node is logged and nothing changes; an unknown parent is logged too, but the
		// node is still shown with no temporary parent.
		if (!nodesByName.ContainsKey(nodeName))
		{
			DDebug.LogError("UIMap Error KeyNotFoundException: currView: " + CurrentView + " curr scene: " + SceneManager.GetActiveScene().name + " node name: " + nodeName + " nodesByName.Count: " + nodesByName.Count, LogTags.defaultTag);
			return;
		}
		UINode uINode = null;
		if (!string.IsNullOrEmpty(parent))
		{
			if (nodesByName.ContainsKey(parent))
			{
				uINode = nodesByName[parent];
			}
			else
			{
				DDebug.LogError("UIMap Error parent \"" + parent + "\" not found in dictionary. CurrView: " + CurrentView + " curr scene: " + SceneManager.GetActiveScene().name + " node name: " + nodeName + " nodesByName.Count: " + nodesByName.Count, LogTags.defaultTag);
			}
		}
		ShowNode(nodesByName[nodeName], uINode, immediate, customData, tmpHideParent, true);
	}

	public void ShowObject(GameObject obj, GameObject parent)
	{
		// These overloads index the dictionaries directly, so an unregistered object or parent
		// name throws KeyNotFoundException.
		ShowNode(nodes[obj], (!(parent == null)) ? nodes[parent] : null, false, null, false, true);
	}

	public void ShowObject(GameObject obj, string parent)
	{
		ShowNode(nodes[obj], (!string.IsNullOrEmpty(parent)) ? nodesByName[parent] : null, false, null, false, true);
	}

	public void ShowNode(UINode showNode, UINode parent, bool immediate = false, object customData = null, bool tmpHideParent = false, bool addToHistory = true)
	{
		if (locked)
		{
			return;
		}
		locked = true;
		Dictionary<UINode, bool> nodeVisibility = new Dictionary<UINode, bool>();
		Dictionary<string, UINode> newPathNodesByName = new Dictionary<string, UINode>();
		// Pushes the previous node only if it differs from showNode, the caller asks for history,
		// it has trackHistory, and showNode is not in its exception list.
		if (current != null && current != showNode && addToHistory && current.trackHistory && (current.trackHistoryExceptions == null || !current.trackHistoryExceptions.Contains(showNode)))
		{
			history.Push(current);
		}
		UINode oldChainNode = current;
		// popParent clears each temporary parent as it walks, so a temporary link lasts only until
		// the next switch.
		while (oldChainNode != null)
		{
			nodeVisibility.Add(oldChainNode, false);
			oldChainNode = oldChainNode.popParent;
		}
		// Set after the old chain is walked, so a node shown again under a new parent does not
		// lose that parent during the walk.
		showNode.tmpParent = parent;
		UINode newChainNode = showNode;
		bool visible = true;
		while (newChainNode != null)
		{
			if (nodeVisibility.ContainsKey(newChainNode))
			{
				nodeVisibility[newChainNode] = visible;
			}
			else
			{
				nodeVisibility.Add(newChainNode, visible);
			}
			// Decides whether the next ancestor is visible. It always is when this node has a
			// temporary parent; otherwise it is hidden if this node has hideParent, or if this is
			// showNode shown with tmpHideParent. Example: showNode A with hideParent, under B
			// under C, gives A true, B false, C true unless B also has hideParent.
			visible = (!(newChainNode.tmpParent != null)) ? ((showNode != newChainNode || !tmpHideParent) && !newChainNode.hideParent) : true;
			if (!string.IsNullOrEmpty(newChainNode.name))
			{
				// Dictionary.Add throws if two nodes on the chain share a name.
				newPathNodesByName.Add(newChainNode.name, newChainNode);
			}
			newChainNode = newChainNode.getParent;
		}
		current = showNode;
		MonoBehaviour receiver = showNode.receiver;
		if (customData != null && receiver)
		{
			// Looks up a public method named SetCustomData on the receiver by reflection and calls
			// it with the one argument; receivers without that method never get the data.
			MethodInfo method = receiver.GetType().GetMethod("SetCustomData");
			if (method != null)
			{
				method.Invoke(showNode.receiver, new object[]
				{
					customData
				});
			}
		}
		// The first pass collects views about to be turned on, so a view that hides through
		// UIGenericInOut.Hide is given the list of views coming in.
		List<GameObject> viewsToShow = new List<GameObject>();
		foreach (KeyValuePair<UINode, bool> keyValuePair in nodeVisibility)
		{
			UINode key = keyValuePair.Key;
			GameObject view = key.view;
			visible = keyValuePair.Value;
			if (view.activeSelf != visible && visible)
			{
				viewsToShow.Add(view);
			}
		}
		foreach (KeyValuePair<UINode, bool> keyValuePair in nodeVisibility)
		{
			UINode key = keyValuePair.Key;
			GameObject view = key.view;
			visible = keyValuePair.Value;
			if (view.activeSelf != visible)
			{
				UIGenericInOut component = view.GetComponent<UIGenericInOut>();
				if (!visible && component != null)
				{
					component.Hide(viewsToShow);
				}
				else
				{
					view.SetActive(visible);
				}
			}
			// Every visible named node dispatches its name with the immediate flag, even if its
			// view was already active.
			string name = key.name;
			if (visible && !string.IsNullOrEmpty(name))
			{
				Evt<bool>.Dispatch(name, immediate);
			}
		}
		foreach (KeyValuePair<UINode, bool> keyValuePair in nodeVisibility)
		{
			string name = keyValuePair.Key.name;
			if (buttons.ContainsKey(name))
			{
				// A button for a node on the new chain stays selected even when hideParent hides
				// that node; buttons for nodes only on the old chain are deselected.
				buttons[name].selected = ((!newPathNodesByName.ContainsKey(name)) ? keyValuePair.Value : true);
			}
		}
		Evt<string>.Dispatch(UIMAP_SHOW_NODE_EVENT, showNode.name);
		if (OnNodeChanged != null)
		{
			OnNodeChanged();
		}
		// Hooks the intro callback on showNode's UIGenericInOut, otherwise on its registered
		// parent's (not the temporary one), otherwise fires it at once with null.
		UIGenericInOut uiInOut = showNode.view.GetComponent<UIGenericInOut>();
		if (uiInOut != null)
		{
			uiInOut.OnFadeInFinish = onViewToShowIntroFinished;
		}
		else
		{
			uiInOut = (showNode.parent != null) ? showNode.parent.view.GetComponent<UIGenericInOut>() : null;
			if (showNode.parent != null && uiInOut != null)
			{
				uiInOut.OnFadeInFinish = onViewToShowIntroFinished;
			}
			else
			{
				onViewToShowIntroFinished(null);
			}
		}
	}

	private void onViewToShowIntroFinished(UIGenericInOut input)
	{
		if (input != null)
		{
			// Clears the callback so it fires once per fade-in.
			input.OnFadeInFinish = null;
		}
		if (current != null)
		{
			// Uses current at the moment the fade ends, which is the newest node if another one
			// was shown meanwhile.
			Evt<string>.Dispatch(UIMAP_SHOW_NODE_AFTER_INTRO_EVENT, current.name);
		}
	}

	public void RegisterMapButton(UIMapButton button)
	{
		// The first button for a view name wins. The key is the name at registration and does not
		// follow later ViewName changes.
		if (!buttons.ContainsKey(button.ViewName))
		{
			buttons.Add(button.ViewName, button);
		}
	}

	public override void Init()
	{
		Link(base.transform);
		Evt<UIMap>.Dispatch("Awake", this);
	}

	protected override void Awake()
	{
		base.Awake();
		// Subscribes to scene loads so queued history names get flushed; OnDestroy removes the
		// handler.
		SceneManager.sceneLoaded += LevelLoadedCallback;
		history = new Stack<UINode>();
	}

	private void Start()
	{
		// The static defaultView wins over the instance default. Example: code sets defaultView
		// before this map starts; Start shows that node immediately and then resets defaultView to
		// defaultDefaultView, so the next start uses the instance default.
		if (string.IsNullOrEmpty(defaultView) && !string.IsNullOrEmpty(defaultDefaultView))
		{
			defaultView = defaultDefaultView;
		}
		if (!string.IsNullOrEmpty(defaultView))
		{
			ShowObject(defaultView, defaultTmpParent, true, defaultCustomData, false);
			defaultView = defaultDefaultView;
		}
	}

	private void Link(Transform tr)
	{
		// Depth-first walk. Each child UINode gets as parent the UINode on its direct parent
		// transform, or null if that transform has none, and children register before their
		// parent.
		UINode component = tr.GetComponent<UINode>();
		foreach (Transform tr2 in tr)
		{
			UINode component2 = tr2.GetComponent<UINode>();
			if (component2)
			{
				component2.parent = component;
			}
			Link(tr2);
		}
		if (component && component.view)
		{
			// A repeated view is logged, and the Add after it then throws; nodesByName.Add also
			// throws on a repeated name.
			if (nodes.ContainsKey(component.view))
			{
				DDebug.LogError("Duplicate key " + component.view, LogTags.defaultTag);
			}
			nodes.Add(component.view, component);
			nodesByName.Add(component.name, component);
			MonoBehaviour[] components = component.view.GetComponents<MonoBehaviour>();
			for (int i = 0; i < components.Length; i++)
			{
				// Hands the node to every MonoBehaviour on the view through the SetValue helper,
				// under the name uinode.
				components[i].SetValue("uinode", component);
			}
			if (component.forceInit)
			{
				// Activating and then deactivating runs the view's Awake and OnEnable once while
				// leaving it hidden.
				component.view.SetActive(true);
				component.view.SetActive(false);
			}
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		SceneManager.sceneLoaded -= LevelLoadedCallback;
		OnNodeChanged = null;
	}
}
