/// <summary>
/// Calls the listeners registered under an event name, last-registered first, passing five
/// arguments.
/// </summary>
public class Evt<T1, T2, T3, T4, T5> : EvtBase<EvtDelegate<T1, T2, T3, T4, T5>>
{
	public static void Dispatch(string eventName, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
	{
		foreach (EvtDelegate<T1, T2, T3, T4, T5> item in Enumerate(eventName))
		{
			item(arg1, arg2, arg3, arg4, arg5);
		}
	}
}
