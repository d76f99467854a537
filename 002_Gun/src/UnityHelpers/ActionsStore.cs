/*
 * Keeps registered actions in three parallel arrays (the action, its target at the time it was
 * added, and its key), packed into the first _numActions slots. Removal swaps the last entry into
 * the freed slot, so order is not kept and lookups by key are linear scans. UpdateAllActions steps
 * each action that is neither paused nor aborted, and aborts each one that is done. The arrays
 * start at 100 slots and grow by 20, logging an error each time.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UnityHelpers
{
    class ActionsStore
    {
        private const int INIT_ACTIONS_COUNT = 100;
        //improtant to estimate max total actions count
        private const int ACTIONS_COUNT_INCREASE = 20; //in case run time resizing is required

        private int _numActions = 0;
        private int _index = 0;

        GameObject _currTarget;
        Action _currAction;

        /// <summary>
        /// All three arrays share indices, so every write must update all three together.
        /// </summary>
        Action[] _actions = new Action[INIT_ACTIONS_COUNT];
        GameObject[] _actionTargets = new GameObject[INIT_ACTIONS_COUNT];
        int[] _actionKeys = new int[INIT_ACTIONS_COUNT];

        //lengths of particular arrays -- to make it more effective than when getting array.Length property
        int _arrayLengths = INIT_ACTIONS_COUNT;

        #region PUBLIC

        public void AddAction(Action action)
        {
            if (_numActions >= _arrayLengths)
            {
                ResizeArrays();
            }

            _actions[_numActions] = action;
            // The target is captured now; changing action.target later does not update this slot.
            _actionTargets[_numActions] = action.target;
            _actionKeys[_numActions] = action.uniqueKey;

            _numActions++;
        }

        public bool RemoveAction(Action action)
        {
            // OnExit runs even when the key is not found and false is returned.
            action.OnExit();

            _index = GetActionIndex(action.uniqueKey);

            if (_index < 0)
            {
                return false;
            }

            _numActions--;

            // Swap-remove example: with 5 actions, removing index 1 moves index 4 into slot 1,
            // clears slot 4 and leaves the count at 4.
            _actions[_index] = _actions[_numActions];
            _actions[_numActions] = null;
            _actionTargets[_index] = _actionTargets[_numActions];
            _actionTargets[_numActions] = null;


            _actionKeys[_index] = _actionKeys[_numActions];
            _actionKeys[_numActions] = -1;

            return true;
        }

        public void RemoveAllActions()
        {
            // Walks backwards, so each removal mostly pops the last slot and no unvisited entry is
            // swapped past the loop.
            for (int i = _numActions - 1; i >= 0; i--)
            {
                Action action = _actions[i];

                if (action != null)
                {
                    RemoveAction(action);
                }
            }
            _currAction = null;
            _currTarget = null;
        }

        public Action GetAction(int actionKey)
        {
            _index = GetActionIndex(actionKey);

            if (_index < 0)
            {
                return null;
            }

            return _actions[_index];
        }

        public void GetActionsWithTarget(GameObject target, ref List<Action> actionsContainer)
        {
            for (int i = 0; i < _numActions; i++)
            {
                // Uses Unity's GameObject equality, so targets that have been destroyed match a
                // null argument.
                if (_actionTargets[i] == target)
                {
                    actionsContainer.Add(_actions[i]);
                }
            }
        }

        public void SetPauseForComponent<T>(bool value) where T : Component
        {
            for (int i = 0; i < _numActions; i++)
            {
                _currTarget = _actionTargets[i];

                // Checks the stored target, not the action's current target.
                if (_currTarget != null && _currTarget.GetComponent<T>() != null)
                {
                    _actions[i].pause = value;
                }
            }
        }

        public bool ContainsActionWithKey(int key)
        {
            return (GetActionIndex(key) >= 0 ? true : false);
        }

        //update all actions --synchronous
        public void UpdateAllActions(float deltaTime)
        {
            for (int i = 0; i < _numActions; i++)
            {
                _currAction = _actions[i];

                // Paused and aborted actions are not stepped, but their isDone is still checked
                // below.
                if (!_currAction.pause && !_currAction.aborted)
                {
                    _currAction.Step(deltaTime);
                }

                // A done action is aborted in the same call in which it finished.
                if (_currAction.isDone)
                {
                    _currAction.Abort();
                }
            }
        }

        #endregion PUBLIC

        #region PRIVATE

        private int GetActionIndex(int actionKey)
        {
            for (int i = 0; i < _numActions; i++)
            {
                // Matches only live slots, because the scan stops at _numActions.
                if (_actionKeys[i] == actionKey)
                {
                    return i;
                }
            }

            return -1;
        }

        private void ResizeArrays()
        {
            DDebug.LogError("ActionManager array sizes are to small - runtime increasing triggered. Think of setting greater initial size.", LogTags.defaultTag);

            // Grows by 20 slots each time the store is full, so adding 100 actions past the
            // initial size triggers five resizes.
            _arrayLengths += ACTIONS_COUNT_INCREASE;

            System.Array.Resize<Action>(ref _actions, _arrayLengths);
            System.Array.Resize<GameObject>(ref _actionTargets, _arrayLengths);
            System.Array.Resize<int>(ref _actionKeys, _arrayLengths);
        }

        #endregion
    }
}
