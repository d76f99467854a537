using UnityEngine;
using System.Text;

public class Breadcrumbs : MonoBehaviour
{
	static StringBuilder breadcrumbs = new StringBuilder();
	const string separator = "<-";
	const string crashlyticsKey = "Breadcrumbs";

	public static void Leave(string breadcrumb)
	{
        #if !UNITY_EDITOR

		breadcrumbs.Insert(0, separator);
		breadcrumbs.Insert(0, breadcrumb);

        #endif

		Fabric.Crashlytics.Crashlytics.SetKeyValue(crashlyticsKey, breadcrumbs.ToString());
	}
}
