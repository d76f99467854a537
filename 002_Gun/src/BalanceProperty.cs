/*
 * A single step: _value applies from the 1-based module _from onward.
 */
using System;

[Serializable]
public class BalanceProperty
{
	public float _value;

	public int _from = 1;
}
