using System.Reflection;
using UnityEngine;

/// <summary>
/// On click, calls functionName on the component named componentName of target (this object when
/// no target is set). Does nothing while disabled.
/// </summary>
public class UIButtonMessageParam : MonoBehaviour
{
    public GameObject target;

    public string componentName = string.Empty;

    public string functionName = string.Empty;

    private void OnClick()
    {
        if (!enabled || string.IsNullOrEmpty(functionName))
        {
            return;
        }
        GameObject go = target != null ? target : gameObject;
        foreach (MonoBehaviour component in go.GetComponents<MonoBehaviour>())
        {
            if (component == null || component.GetType().Name != componentName)
            {
                continue;
            }
            MethodInfo method = component.GetType().GetMethod(functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(component, null);
                return;
            }
        }
        DDebug.LogError("UIButtonMessageParam: no " + componentName + "." + functionName + "() on " + go.name, LogTags.defaultTag);
    }
}
