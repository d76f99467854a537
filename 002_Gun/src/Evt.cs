/// <summary>
/// Dispatches parameterless events and gives generic shortcuts to the typed Evt classes. Each set
/// of type arguments is its own EvtBase instantiation with separate static listener tables. So a
/// listener added through Evt&lt;int&gt; is never reached by Evt&lt;long&gt;.Dispatch under the
/// same name.
/// </summary>
public class Evt : EvtBase<EvtDelegate>
{
	public static void Dispatch(string eventName)
	{
		foreach (EvtDelegate item in Enumerate(eventName))
		{
			item();
		}
	}

	// Evt.Register<T..>(name, listener), Evt.Unregister<T..> and Evt.Dispatch(name, args..) forward to Evt<T..>.
	public static void Register<T1>(string eventName, EvtDelegate<T1> listener)
	{
		Evt<T1>.Register(eventName, listener);
	}

	public static void Unregister<T1>(string eventName, EvtDelegate<T1> listener)
	{
		Evt<T1>.Unregister(eventName, listener);
	}

	public static void Register<T1, T2>(string eventName, EvtDelegate<T1, T2> listener)
	{
		Evt<T1, T2>.Register(eventName, listener);
	}

	public static void Unregister<T1, T2>(string eventName, EvtDelegate<T1, T2> listener)
	{
		Evt<T1, T2>.Unregister(eventName, listener);
	}

	public static void Register<T1, T2, T3>(string eventName, EvtDelegate<T1, T2, T3> listener)
	{
		Evt<T1, T2, T3>.Register(eventName, listener);
	}

	public static void Unregister<T1, T2, T3>(string eventName, EvtDelegate<T1, T2, T3> listener)
	{
		Evt<T1, T2, T3>.Unregister(eventName, listener);
	}

	public static void Register<T1, T2, T3, T4>(string eventName, EvtDelegate<T1, T2, T3, T4> listener)
	{
		Evt<T1, T2, T3, T4>.Register(eventName, listener);
	}

	public static void Unregister<T1, T2, T3, T4>(string eventName, EvtDelegate<T1, T2, T3, T4> listener)
	{
		Evt<T1, T2, T3, T4>.Unregister(eventName, listener);
	}

	/// <summary>
	/// Type arguments are inferred from the values passed, so Dispatch("hit", 3) reaches only
	/// Evt&lt;int&gt; listeners; a listener registered as EvtDelegate&lt;float&gt; needs
	/// Dispatch&lt;float&gt;("hit", 3).
	/// </summary>
	public static void Dispatch<T1>(string eventName, T1 arg)
	{
		Evt<T1>.Dispatch(eventName, arg);
	}

	public static void Dispatch<T1, T2>(string eventName, T1 arg1, T2 arg2)
	{
		Evt<T1, T2>.Dispatch(eventName, arg1, arg2);
	}
}
