public class Evt : EvtBase<EvtDelegate>
{
	/// <summary>
	/// Calls every listener for the name; an unknown name does nothing.
	/// </summary>
	public static void Dispatch(string eventName)
	{
		foreach (EvtDelegate item in Enumerate(eventName))
		{
			item();
		}
	}
}
