/*
 * Stores animation clips, each keyed by a list of substate strings plus a random flag and a
 * variant number. These are kept as four parallel lists that share one index, and AddState,
 * RemoveState, InitRuntime and Sort change all four together so entries stay aligned. GetState and
 * GetStates pick clips by comparing a query list position by position with each entry's substates.
 * InitRuntime thins out duplicate random entries once per instance, and UnloadAnimationsExcept
 * nulls clips but keeps their entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Debug = DDebug;

[Serializable]
public class AnimationStateSet : ScriptableObject
{
    /// <summary>
    /// A single space marks a substate position as any value: GetState treats a stored Default as
    /// matching whatever the query holds.
    /// </summary>
    public const string Default = " ";
    public bool isClone = false;
    /// <summary>
    /// Not serialized, so a freshly loaded or newly created instance starts with false and
    /// InitRuntime will prune it.
    /// </summary>
    [NonSerialized]
    private bool inited = false;
    /// <summary>
    /// One clip per entry; its index keys _states, _randoms and _variants, and its length defines
    /// Count.
    /// </summary>
    [SerializeField]
    private List<AnimationClip>		_complexStates = new List<AnimationClip>();
	[SerializeField]
	private List<StringArray>	_states = new List<StringArray>();
    [SerializeField]
    private List<bool>    _randoms = new List<bool>();
    [SerializeField]
    private List<int>     _variants = new List<int>();
    public AnimationStateSet()
    {
    }

    public int	Count
    {
        get { return _complexStates == null ? 0 : _complexStates.Count; }
    }

    /// <summary>
    /// Builds a new instance from new List copies of all four lists, so adding, removing or
    /// reordering entries on the clone leaves this set's lists as they were.
    /// </summary>
    public AnimationStateSet Clone()
    {
        AnimationStateSet clone = ScriptableObject.CreateInstance<AnimationStateSet>();
        clone._complexStates    = new List<AnimationClip>(_complexStates);
		clone._states           = new List<StringArray>(_states);
        clone._randoms          = new List<bool>(_randoms);
        clone._variants         = new List<int>(_variants);
        clone.isClone = true;
        return clone;
    }

    /// <summary>
    /// The parameterless method doesn't take an argument, so this call resolves to the inherited
    /// static Object.Destroy and destroys this instance.
    /// </summary>
    public void Destroy()
    {
        Destroy(this);
    }

    /// <summary>
    /// Groups random-flagged entries whose substates StringArray.CompareTo matches, keeps one per
    /// group at random and removes the rest from all four lists. Example: entries 1, 3 and 4 match;
    /// if the pick is group position 1, entry 3 stays and 1 and 4 go.
    /// </summary>
    public void InitRuntime()
    {
        if (inited)
            return;
        // Pads _randoms and _variants with false and 0 up to the clip count before they are
        // indexed.
        RepairRandomsCount();
        var removes = new List<int>();
        // Indices already placed in a group, so a later matching entry doesn't start a second
        // group.
        var alreadyExecuted = new List<int>();
        for (int i = 0, c = _states.Count; i < c; ++i)
        {
			bool rnd = _randoms[i];
            if (rnd && !alreadyExecuted.Contains(i))
            {
                var paramsList = new List<int>();
                paramsList.Add(i);
                alreadyExecuted.Add(i);
                for (int j = i + 1; j < c; ++j)
                {
					bool compr = _randoms[j];
					if ((rnd == compr) && _states[i].CompareTo(_states[j]))
					{
						paramsList.Add(j);
						alreadyExecuted.Add(j);
					}
                }
                // Several equal parameter lists. Keep one with random index.
				if (paramsList.Count > 1)
				{
					// The int overload of Random.Range excludes the upper bound, so toLeave is a
					// valid group position.
					int toLeave = UnityEngine.Random.Range(0, paramsList.Count);
					for (int j = 0, ec = paramsList.Count; j < ec; ++j)
					{
						if (j == toLeave)
							continue;
						else
							removes.Add(paramsList[j]);
					}
				}
            }
        }
        // Removing from end to start
        removes.Sort();
        // Removing the highest index first keeps the lower indices still to remove pointing at the
        // same entries.
        for (int i = removes.Count - 1; i >= 0; --i)
        {
            int 
            rmtIndx = removes[i];
            _complexStates.RemoveAt(rmtIndx);
            _states.RemoveAt(rmtIndx);
            _randoms.RemoveAt(rmtIndx);
            _variants.RemoveAt(rmtIndx);
        }
        inited = true;
    }

    public void AddState(AnimationClip state, params string[] subStates)
    {
        AddState(state, new List<string>(subStates));
    }

    /// <summary>
    /// Null arguments are rejected and an already present clip is only warned about. New entries
    /// start with random false and variant 0; atIndex -1 appends, any other value inserts at that
    /// index in all four lists.
    /// </summary>
    public void AddState(AnimationClip state, List<string> subStates, int atIndex = -1)
    {
        if (state == null || subStates == null)
        {
            Debug.LogError("state or subStates is null", LogTags.defaultTag);
            return;
        }
        int stateIndex = _complexStates.IndexOf(state);
        if (stateIndex == -1)
        {
            if (atIndex == -1)
            {
                _complexStates.Add(state);
				_states.Add(new StringArray(subStates));
                _randoms.Add(false);
                _variants.Add(0);
            }
            else
            {
                _complexStates.Insert(atIndex, state);
				_states.Insert(atIndex, new StringArray(subStates));
                _randoms.Insert(atIndex, false);
                _variants.Insert(atIndex, 0);
            }
            
        }
        else
        {
            Debug.LogWarning("State is already added: " + state.ToString(), LogTags.defaultTag);
        }
    }

	/// <summary>
	/// An absent clip gives index -1, so RemoveState(int) logs its own warning before this one is
	/// logged too.
	/// </summary>
	public bool	RemoveState(AnimationClip state)
	{
		int index = _complexStates.IndexOf(state);
		if (RemoveState(index))
			return true;
		Debug.LogWarning("Attempt to remove state that does not exist: " + state.ToString(), LogTags.defaultTag);
		return false;
	}

	/// <summary>
	/// Out-of-range indices, including -1, only log a warning and return false.
	/// </summary>
	public bool RemoveState(int index)
	{
		if (index >= 0 && index < Count)
		{
			_complexStates.RemoveAt(index);
			_states.RemoveAt(index);
			_randoms.RemoveAt(index);
			_variants.RemoveAt(index);
			return true;
		}
		else
		{
			Debug.LogWarning("Trying to remove not existing state at index : " + index, LogTags.defaultTag);
			return false;
		}
	}

	/// <summary>
	/// Replaces only the clip, leaving substates, random flag and variant as they were; an index at
	/// or past the count is ignored.
	/// </summary>
	public void	SetClipAt(AnimationClip clip, int index)
	{
		if (index >= _complexStates.Count)
			return;
		_complexStates[index] = clip;
	}
	
	public AnimationClip	GetClipAt(int index)
	{
		if (index < 0 || index >= _complexStates.Count)
			return null;
		return _complexStates[index];
	}

    public AnimationClip GetState(int variant, params string[] order)
    {
        return GetState(new List<string>(order), variant);
    }

    public AnimationClip GetState(string[] order, int variant, bool strictMatch = false)
    {
        return GetState(new List<string>(order), variant, strictMatch);
    }

    /// <summary>
    /// Scores each entry by position: a stored Default or an equal string adds to matches, any
    /// other mismatch zeroes the entry. variantMatches counts exact equalities and survives only
    /// when the entry's variant equals variant, which also adds one to matches. A positive exact
    /// score wins, else the wildcard score; ties are broken at random. Example: order [a, b],
    /// variant 1; entry [a, ' '] with variant 1 scores 3 and 1, entry [a, b] with variant 0 scores
    /// 2 and 0, so the first is returned.
    /// </summary>
    public AnimationClip GetState(List<string> order, int variant, bool strictMatch = false)
    {
		// The top wildcard score: one per position plus the variant bonus.
		int		ecount = order.Count + 1;
		// Есть ли точное совпадение с вариантом
        int     forVariantMaximum       = 0; //found matches maximum
        List<int>    forVariantList     = new List<int>(); //found matches states
        // Есть ли совпадение без учета варианта
        int     regularMatchMaximum       = 0; //found matches maximum
        List<int>    regularMatchList     = new List<int>(); //found matches states
        for (int i = 0; i < _states.Count; ++i)
        {
			List<string>	arr = _states[i].array;
            int matches = 0;
            int variantMatches = 0;
            for (int k = 0; k < order.Count; ++k)
            {
                string item = order[k];
				// Pads the stored list itself with Default up to the query length, so later
				// lookups see the longer list.
				for (; arr.Count <= k; arr.Add(Default));
                if (arr[k].Equals(Default) || item.Equals(arr[k]))
                    ++matches;
                else
                {
                    matches = 0;
                    variantMatches = 0;
                    break;
                }
                if (item.Equals(arr[k]))
                    ++variantMatches;
            }
            // matches above zero here means every position passed, so only fully matching entries
            // get the bonus and keep their exact count.
            if ((_variants[i] == variant) && (matches > 0)) ++matches;
            else variantMatches = 0;
            if (matches > forVariantMaximum) //new list of last key choose
            {
                forVariantMaximum = matches;
                forVariantList.Clear();
                forVariantList.Add(i);
            }
            else if (matches == forVariantMaximum) //add found to existed
            {
                forVariantList.Add(i);
            }
            if (variantMatches > regularMatchMaximum)
            {
                regularMatchMaximum = variantMatches;
                regularMatchList.Clear();
                regularMatchList.Add(i);
            }
            else if (variantMatches == regularMatchMaximum)
            {
                regularMatchList.Add(i);
            }
        }
		// The index stays -1 only when _states is empty; both maxima are then 0 and null is
		// returned.
		int		regularMatchIndx = (regularMatchList.Count <= 0) ? -1 : regularMatchList[UnityEngine.Random.Range(0, regularMatchList.Count)]; //variants matches are more important
        int     forVariantIndx   = (forVariantList  .Count <= 0) ? -1 : forVariantList[UnityEngine.Random.Range(0, forVariantList.Count)];
        // Strict mode needs a score equal to ecount, which the wildcard score reaches when every
        // position and the variant match.
        if (strictMatch) //strict match!
        {
            if (ecount == regularMatchMaximum) return _complexStates[regularMatchIndx];
            else if (ecount == forVariantMaximum) return _complexStates[forVariantIndx];
            else return null;
        }
        // else
        if (regularMatchMaximum > 0) return _complexStates[regularMatchIndx];
        else if (forVariantMaximum > 0) return _complexStates[forVariantIndx];
        else return null;
    }

	public	List<AnimationClip>	GetStates(string[] order, int variant, bool strictMatch = false)
	{
		return GetStates(new List<string>(order), variant, strictMatch);
	}

	/// <summary>
	/// Collects non-null clips whose entry passes every position of order. Strict mode needs exact
	/// equality and excludes entries whose variant equals variant; otherwise a position passes when
	/// the strings are equal or the query item is a single space, and the variant isn't checked.
	/// </summary>
	public	List<AnimationClip>	GetStates(List<string> order, int variant, bool strictMatch = false)
	{
		var	result = new List<AnimationClip>();

		for (int i = 0, c = _states.Count; i < c; ++i)
		{
            List<string>    arr = _states[i].array;
            while (arr.Count < order.Count) arr.Add(Default);
			var	ok = true;
			for (int j = 0, d = order.Count; j < d; ++j)
			{
				string	a = order[j];
                string b = arr[j];
                if (strictMatch)
				{
					if (!a.Equals(b))
					{
						ok = false;
						break;
					}
				}
				else
				{
					if (!a.Equals(b) && !a.Equals(" "))
					{
						ok = false;
						break;
					}
				}
			}
			if (_variants[i] == variant)
			{
				if (strictMatch)
					ok = false;
			}
			if (ok)
			{
				var	state = _complexStates[i];
				// Unity's bool conversion skips null or destroyed clips, such as those nulled by
				// UnloadAnimationsExcept.
				if (state)
				{
					result.Add(state);
				}
			}
		}

		return result;
	}

    public List<string> GetSetForAnim(AnimationClip state)
    {
        int idx = _complexStates.IndexOf(state);
        if (idx != -1)
        {
            return _states[idx].array;
        }
        return null;
    }

    /// <summary>
    /// Leaves the random flag and variant as they were; an unknown clip is ignored.
    /// </summary>
    public void  SetSubstatesForAnim(AnimationClip state, List<string> subStates)
    {
        int stateIndex = _complexStates.IndexOf(state);
        if (stateIndex != -1)
        {
            _states[stateIndex] = new StringArray(subStates);
        }
    }

    /// <summary>
    /// Pads every substate list with Default to one more than the longest: lengths 2 and 4 both
    /// become 5.
    /// </summary>
    public void Expand()
    {
        int maxLen = 0;

        foreach (StringArray item in _states)
            maxLen = Mathf.Max(maxLen, item.array.Count);

        ++maxLen; //Extend by one additional length!!!

        foreach (StringArray item in _states)
        {
            int filler = maxLen - item.array.Count;
            for (int i = 0; i < filler; ++i)
                item.array.Add(Default);
        }
    }

    private void RepairRandomsCount()
    {
        while (_complexStates.Count > _randoms.Count)
            _randoms.Add(false);
        while (_complexStates.Count > _variants.Count)
			_variants.Add(0);
    }

    // use carefully
    public delegate void SetRandom(bool random);
    public delegate void SetVariant(int var);

    public class StateData
    {
        public AnimationClip clip;
        public List<string> list;
        public bool random;
        public int variant;
        public SetRandom setRandom;
        public SetVariant setVariant;

        public StateData(AnimationClip c, List<string> l, bool r, int v, SetRandom sr, SetVariant sv)
        {
            clip = c;
            list = l;
            random = r;
            variant = v;
            setRandom = sr;
            setVariant = sv;
        }
    }

    /// <summary>
    /// The setters capture a per-iteration copy of the loop index, so each setter writes its own
    /// entry. Writing through them after the lists have changed
    /// length can hit the wrong entry or go out of range.
    /// </summary>
    public IEnumerable<StateData> AllStates()
    {
        RepairRandomsCount();
        for (int i = 0; i < _complexStates.Count; ++i)
        {
            int index = i;
            var state = new StateData(_complexStates[i],
                                      _states[i].array,
                                      _randoms[i],
                                      _variants[i],
                                      random => _randoms[index] = random,
                                      var => _variants[index] = var);
            yield return state;
        }
    }

    /// <summary>
    /// Array.Sort(keys, items) reorders only one companion array, so a separate copy of the clips
    /// is sorted alongside each of the other three arrays before all four lists are rebuilt.
    /// </summary>
    public void Sort()
    {
        AnimationClip[] states = _complexStates.ToArray();
        AnimationClip[] states2 = _complexStates.ToArray();
        AnimationClip[] states3 = _complexStates.ToArray();
		StringArray[] sets = _states.ToArray();
        bool[] randoms = _randoms.ToArray();
        int[] variants = _variants.ToArray();
        Array.Sort(states, sets, new AnimationClipComparer());
        Array.Sort(states2, randoms, new AnimationClipComparer());
        Array.Sort(states3, variants, new AnimationClipComparer());
        _complexStates = new List<AnimationClip>(states);
        _states = new List<StringArray>(sets);
        _randoms = new List<bool>(randoms);
        _variants = new List<int>(variants);
    }

    public class AnimationClipComparer : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            string a = ((AnimationClip)x).name;
            string b = ((AnimationClip)y).name;
            return (new CaseInsensitiveComparer()).Compare(a, b);
        }
    }

    /// <summary>
    /// Takes each public field of the nested AnimState type and keeps its raw constant value as a
    /// string, which requires each field to be a constant.
    /// </summary>
    public static string[] Direction = Array.ConvertAll(typeof(AnimState.Direction).GetFields(), field => (string) field.GetRawConstantValue());
    public static string[] Moving    = Array.ConvertAll(typeof(AnimState.Moving).GetFields(),    field => (string) field.GetRawConstantValue());
    public static string[] Posture   = Array.ConvertAll(typeof(AnimState.Posture).GetFields(),   field => (string) field.GetRawConstantValue());
    public static string[] Action    = Array.ConvertAll(typeof(AnimState.Action).GetFields(),    field => (string) field.GetRawConstantValue());
    public static string[] Weapon    = Array.ConvertAll(typeof(AnimState.Weapon).GetFields(),    field => (string) field.GetRawConstantValue());
    public static string[] Kind      = Array.ConvertAll(typeof(AnimState.Kind).GetFields(),      field => (string) field.GetRawConstantValue());

	/// <summary>
	/// Keeps clips whose fifth substate equals one of weapons or a single space and nulls every
	/// other clip slot. Entries aren't removed, so Count and index alignment stay as they were.
	/// </summary>
	public	void	UnloadAnimationsExcept(string[] weapons) // Hack for weapons animations sets, all sets contained in one animation set file
	{
		List<AnimationClip>	allowed = new List<AnimationClip>();
		foreach (string item in weapons)
		{
			for (int i = 0, c = _states.Count; i < c; ++i)
			{
				StringArray _state_ = _states[i];
				if (_state_.array[4] == item || _state_.array[4] == " ")
					allowed.Add(this._complexStates[i]);
			}
		}
		for (int i = 0; i < _complexStates.Count; ++i)
		{
			AnimationClip	clip = _complexStates[i];
			if (!allowed.Contains(clip))
				_complexStates[i] = null;
		}
	}
}
