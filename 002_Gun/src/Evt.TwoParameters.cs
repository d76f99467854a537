/// <summary>
/// Calls an event name's listeners, newest first, with two arguments.
/// </summary>
public class Evt<T1, T2> : EvtBase<EvtDelegate<T1, T2>>
{
	public static void Dispatch(string eventName, T1 arg1, T2 arg2)
	{
		foreach (EvtDelegate<T1, T2> item in Enumerate(eventName))
		{
			item(arg1, arg2);
		}
	}
}
