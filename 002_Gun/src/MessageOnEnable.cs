/*
 * When the object is enabled, calls a public method by name, through reflection, on a component
 * found by its type name on the target, passing the param object as the single argument when one
 * is set.
 */
using UnityEngine;
using System.Reflection;

public class MessageOnEnable : MonoBehaviour 
{
	public GameObject target;
	public GameObject param;
	public string functionName;
	public string componentName;
	
	private bool paused = false;
	
	public void Pause()
	{
		paused = true;
	}
	
	public void Resume()
	{
		paused = false;
	}
	
	void OnEnable()
	{
		// Pause and Resume only gate later enables, so nothing is called while paused.
		if (paused)
		{
			return;
		}
		
		if (target == null)
		{
			return;
		}		
	
		if (functionName == null || functionName == "")
		{
			return;
		}
		
		if (componentName == null || componentName == "")
		{
			return;
		}
		
		Component comp = target.GetComponent(componentName);
		MethodInfo method = comp.GetType().GetMethod(functionName);
		
		if(param == null)
		{
			method.Invoke(comp, null);
		}
		else
		{
			method.Invoke(comp, new object[]{param});
		} 
	}
}
