/*
 * Receives a whole score table keyed by string, with float values.
 */
using System.Collections.Generic;


public interface IPvPScore
{
	void SetScore(Dictionary<string, float> scores);
}
