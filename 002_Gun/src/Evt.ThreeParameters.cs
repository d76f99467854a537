/// <summary>
/// Calls an event name's listeners, newest first, with three arguments.
/// </summary>
public class Evt<T1, T2, T3> : EvtBase<EvtDelegate<T1, T2, T3>>
{
	public static void Dispatch(string eventName, T1 arg1, T2 arg2, T3 arg3)
	{
		foreach (EvtDelegate<T1, T2, T3> item in Enumerate(eventName))
		{
			item(arg1, arg2, arg3);
		}
	}
}
