/*
 * Base class for stepped actions. Start calls OnEnter with the target and registers the action
 * through ActionManager.addAction. ActionsStore steps each registered action and calls Abort once
 * isDone is true. Abort runs OnExit, unregisters the action, and fires onAbort only if it was
 * removed and not done. Each instance gets an increasing uniqueKey from a static counter, which
 * the store uses to find it.
 */
using UnityEngine;
using System;

namespace UnityHelpers
{
    public abstract class Action
    {
        public delegate void OnAbortDelegate();

        private int integrytyCounter = 0;

        public bool aborted = false;

        public Action()
        {
            startedWithTarget = false;
            // Keys start at 1, so the store's empty-slot marker of -1 never matches a live action.
            uniqueKey = ++currentKey;
        }

        public GameObject target
        {
            get;
            set;
        }

        private bool startedWithTarget
        {
            get;
            set;
        }

        /// <summary>
        /// The base action reports done at once, so it is aborted on its first update.
        /// </summary>
        public virtual  bool isDone
        {
            get { return true; }
        }

        public bool pause
        {
            get;
            set;
        }

        public int uniqueKey
        {
            get;
            private set;
        }


        private static int currentKey;

        public OnAbortDelegate onAbort;

        #region RUNNER BEHAVIOUR PROPERTIES

        /// <summary>
        /// OnEnter runs before registration, so the store records the target that OnEnter set.
        /// </summary>
        public void Start(GameObject newTarget = null)
        {
            if (newTarget != null)
            {
                startedWithTarget = true;
            }

            OnEnter(newTarget);

            ActionManager.addAction(this);
        }

        public virtual void Abort()
        {
           
                aborted = true;
                OnExit();
                bool removed = ActionManager.removeAction(this);

                // A normal completion has isDone true, so onAbort fires only for early aborts, and
                // at most once.
                if (removed && onAbort != null && !isDone)
                {
                    onAbort();
                    onAbort = null;
                }
           
        }
       
        public void Step()
        {
            Step(Time.deltaTime);
        }

        public abstract void Step(float dt);

        #endregion RUNNER BEHAVIOUR PROPERTIES


        #region ACTION BEHAVIOUR PROPERTIES

        public virtual void OnEnter(GameObject newTarget)
        {
            target = newTarget;
        }

        public virtual void OnExit()
        {
            target = null;
        }

        /// <summary>
        /// Returns false when the action was started with a target that has since been destroyed.
        /// The first such call only reports it; the second and later calls also abort the action
        /// without invoking onAbort.
        /// </summary>
        protected bool CheckIntegrity()
        {
            if (startedWithTarget && target == null)
            {
                integrytyCounter++;

                if (integrytyCounter > 1)
                {
                    aborted = true;
                    OnExit();
                    ActionManager.removeAction(this);
                    onAbort = null;
                }

                return false;
            }

            return true;
        }

        #endregion ACTION BEHAVIOUR PROPERTIES
    }
}
