/// <summary>
/// Calls an event name's listeners, newest first, with one argument.
/// </summary>
public class Evt<T1> : EvtBase<EvtDelegate<T1>>
{
	public static void Dispatch(string eventName, T1 arg)
	{
		foreach (EvtDelegate<T1> item in Enumerate(eventName))
		{
			item(arg);
		}
	}
}
