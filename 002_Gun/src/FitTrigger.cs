/*
 * Tracks what touches this trigger by tag and by layer. Scheduled actions are invoked on every
 * stay callback for a matching collider. Scheduled masks turn true on enter or stay and false on
 * exit, and Check reads them. Layer key -1 acts as a catch-all for colliders whose layer has no
 * entry of its own.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FitTrigger : MonoBehaviour
{
    /// <summary>
    /// One action per tag, invoked with the touching object.
    /// </summary>
    Dictionary<string, Action<GameObject> > actions = new Dictionary<string, Action<GameObject> >();
    Dictionary<int, Action<GameObject> > actionsByLayer = new Dictionary<int, Action<GameObject> >();
    /// <summary>
    /// Only tags added by ScheduleMaskByTag are updated; contact with other tags leaves this
    /// unchanged.
    /// </summary>
    Dictionary<string, bool> masks = new Dictionary<string, bool>();
    /// <summary>
    /// Layer flags; key -1 is the catch-all that Schedule registers.
    /// </summary>
    Dictionary<int, bool> masksByLayer = new Dictionary<int, bool>();
    
    void Start()
    {

    }
    
    /// <summary>
    /// A duplicate tag is logged and the first action kept.
    /// </summary>
    public void ScheduleTriggerByTag(Action<GameObject> action, string tag) {
        if (action == null) {
            DDebug.LogError("action is null, tag=" + tag);
        }
        if (actions.ContainsKey(tag)) {
            DDebug.LogError("Action already added: " + tag);
        }
        else {
            actions.Add(tag, action);
        }
    }
    
    public void UnscheduleTriggerByTag(string tag) {
        actions.Remove(tag);
    }
    
    /// <summary>
    /// A duplicate layer is silently ignored and the first action kept. Passing -1 schedules an
    /// action for every layer without its own action.
    /// </summary>
    public void ScheduleTriggerByLayer(Action<GameObject> action, int layer) {
        if (action == null) {
            DDebug.LogError("action is null, layer=" + layer);
        }
        
        if (actionsByLayer.ContainsKey(layer)) {
            return;
        }
        else {
            actionsByLayer.Add(layer, action);
        }
    }
    
    public void UnscheduleTriggerByLayer(int layer) {
        actionsByLayer.Remove(layer);
    }
    
    public void ScheduleMaskByTag(string tag) {
        if (tag != null && !masks.ContainsKey(tag)) {
            masks.Add(tag, false);
        }
    }
    
    public void UnscheduleMaskByTag(string tag) {
        if (tag != null && masks.ContainsKey(tag)) {
            masks.Remove(tag);
        }
    }
    
    public void ScheduleMaskByLayer(int layer) {
        if (!masksByLayer.ContainsKey(layer)) {
            masksByLayer.Add(layer, false);
        }
    }
    
    public void UnscheduleMaskByLayer(int layer) {
        if (masksByLayer.ContainsKey(layer)) {
            masksByLayer.Remove(layer);
        }
    }

    /// <summary>
    /// Registers the catch-all flag, which records contact with colliders whose layer has no flag
    /// of its own.
    /// </summary>
    public void Schedule() {
        if (!masksByLayer.ContainsKey(-1)) {
            masksByLayer.Add(-1, false);
        }
    }

    public void Unschedule() {
        if (masksByLayer.ContainsKey(-1)) {
            masksByLayer.Remove(-1);
        }
    }
    
    /// <summary>
    /// False for a null or unscheduled tag, and false until a matching collider has entered.
    /// </summary>
    public bool Check(string tag) {
        return ( tag != null && masks.ContainsKey(tag) && masks[tag] );
    }

    public bool Check(int layer) {
        return ( masksByLayer.ContainsKey(layer) && masksByLayer[layer] );
    }

    /// <summary>
    /// A tag action and a layer action can both fire for one collider. A layer-specific action
    /// takes precedence over the -1 catch-all.
    /// </summary>
    void OnTriggerStay(Collider other) {
        if (actions.ContainsKey(other.tag)) {
            actions[other.tag].Invoke(other.gameObject);
        }
		if (actionsByLayer.ContainsKey(other.gameObject.layer)) {
			actionsByLayer [other.gameObject.layer].Invoke (other.gameObject);
		} else if (actionsByLayer.ContainsKey (-1)) {
			// for all layers
			actionsByLayer [-1].Invoke (other.gameObject);
		}
        
        if (masks.ContainsKey(other.tag)) {
            masks[other.tag] = true;
        }
        if (masksByLayer.ContainsKey(other.gameObject.layer)) {
            masksByLayer[other.gameObject.layer] = true;
        }
		else {
			// Indexer assignment adds -1 if it is absent, so contact on an unscheduled layer
			// creates the catch-all flag even without Schedule.
			masksByLayer[-1] = true;
		}
    }

    void OnTriggerEnter(Collider other) {
        if (masks.ContainsKey(other.tag)) {
            masks[other.tag] = true;
        }
        if (masksByLayer.ContainsKey(other.gameObject.layer)) {
            masksByLayer[other.gameObject.layer] = true;
        }
		else {
			masksByLayer[-1] = true;
		}
    }
    
    /// <summary>
    /// One exit clears the flag even if other matching colliders are still inside, until their next
    /// stay callback sets it again.
    /// </summary>
    void OnTriggerExit(Collider other) {
        if (masks.ContainsKey(other.tag)) {
            masks[other.tag] = false;
        }
        if (masksByLayer.ContainsKey(other.gameObject.layer)) {
            masksByLayer[other.gameObject.layer] = false;
        }
		else {
			masksByLayer[-1] = false;
		}
    }
}
