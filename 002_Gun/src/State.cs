/*
 * Runs a simple state machine. A StateMachine owns States, a State owns its outgoing Transitions,
 * and a Transition moves from one state to another when Perform is called, either directly or
 * through an EvtBase event registered under performEventName while its source state is active.
 * Entering a state arms its transitions and makes it the machine's current state; exiting disarms
 * them first and then clears current. States must be added before StateMachine.Enter, which enters
 * the first one added.
 */
using System.Collections.Generic;
using UnityEngine;

public class State
{
	private bool
		active;

	public StateMachine
		parent;

	public StateMachine.Delegate
		onEnter,
		onExit,
		onUpdate;

	/// <summary>
	/// Filled by the Transition constructor, which adds the new transition to its from state.
	/// </summary>
	private List<Transition>
		transitions = new List<Transition>(/* capacity = */ 1);

	public State() {}

	public State(StateMachine machine)
	{
		machine.Add(this);
	}

	public void Add(Transition transition)
	{
		transitions.Add(transition);
	}

	/// <summary>
	/// An update callback may perform a transition and so exit this state; the loop stops at that
	/// point, so later transitions are not updated.
	/// </summary>
	public void Update()
	{
		if (active)
		{
			OnUpdate();
			foreach (var transition in transitions)
			{
				transition.Update();
				if (!(active))
				{
					break;
				}
			}
		}
	}

	public void Enter()
	{
		if (!(active))
		{
			active = true;
			if(parent == null)
			{
				DDebug.LogError(
					this.GetType().ToString() + " state is entering transition, but is not added to machine!"
				);
				return;
			}
			parent.StateDidEnter(this);
			OnEnter();
			// OnEnter may already have left this state, and in that case the remaining transitions
			// are not armed.
			foreach (var transition in transitions)
			{
				if (!(active))
				{
					break;
				}
				transition.Enter();
			}
		}
	}

	public void Exit()
	{
		if (active)
		{
			active = false;
			// Transitions are disarmed, with their events unregistered, before OnExit runs and
			// before the machine clears current.
			foreach (var transition in transitions)
			{
				transition.Exit();
			}
			OnExit();
			parent.StateWillExit(this);
		}
	}

	protected virtual void OnEnter()
	{
		if (onEnter != null)
		{
			onEnter();
		}
	}

	protected virtual void OnExit()
	{
		if (onExit != null)
		{
			onExit();
		}
	}

	protected virtual void OnUpdate()
	{
		if (onUpdate != null)
		{
			onUpdate();
		}
	}
}

public sealed class StateMachine
{
	public delegate void Delegate();

	private bool
		active;

	private State
		current;

	public StateMachine.Delegate
		onEnter,
		onExit,
		onUpdate;

	private List<State>
		states = new List<State>(/* capacity = */ 2);

	public StateMachine() {}

	public void Add(State state)
	{
		states.Add(state);
		state.parent = this;
	}

	public void Enter()
	{
		if (!(active))
		{
			if (onEnter != null)
			{
				onEnter();
			}
			active = true;
			// The first state added is the initial one, so at least one must be added before
			// Enter.
			states[0].Enter();
		}
	}

	public void Exit()
	{
		if (active)
		{
			active = false;
            if (current != null)
            {
                current.Exit();
            }
            else
            {
                DDebug.LogError("NO curent state");
            }
			if (onExit != null)
			{
				onExit();
			}
		}
	}

	public void Update()
	{
		if (active)
		{
			if (onUpdate != null)
			{
				onUpdate();
			}
			current.Update();
		}
	}

	public void StateDidEnter(State state)
	{
		this.current = state;
	}

	public void StateWillExit(State state)
	{
		this.current = null;
	}
}

public class Transition
{
	private State
		from, to;

	private bool
		active;

	public StateMachine.Delegate
		onEnter,
		onExit,
		onUpdate,
		onTransition;

	public string
		performEventName;

	public string
		debugTransitionLog;

	public Transition(State _from, State _to,
		string _performEventName = null,
		string _debugTransitionLog = null)
	{
		this.from = _from;
		this.to   = _to;
		performEventName   = _performEventName;
		debugTransitionLog = _debugTransitionLog;

		from.Add(this);
	}

	/// <summary>
	/// Works only while armed, that is while its from state is active. from.Exit unregisters this
	/// transition before to.Enter arms the target's transitions.
	/// </summary>
	public void Perform()
	{
		if (active)
		{
			from.Exit();
			OnTransition();
			to.Enter();
		}
	}

	public void Update()
	{
		if (active)
		{
			OnUpdate();
		}
	}

	public void Enter()
	{
		if (!(active))
		{
			active = true;
			if (!(string.IsNullOrEmpty(performEventName)))
			{
				// Registering Perform here lets the named event trigger the transition only while
				// the from state is active.
				EvtBase<EvtDelegate>.Register(performEventName, Perform);
			}
			OnEnter();
		}
	}

	public void Exit()
	{
		if (active)
		{
			active = false;
			OnExit();
			if (!(string.IsNullOrEmpty(performEventName)))
			{
				EvtBase<EvtDelegate>.Unregister(performEventName, Perform);
			}
		}
	}

	// Callbacks

	protected virtual void OnEnter()
	{
		if (onEnter != null)
		{
			onEnter();
		}
	}

	protected virtual void OnExit()
	{
		if (onExit != null)
		{
			onExit();
		}
	}

	protected virtual void OnUpdate()
	{
		if (onUpdate != null)
		{
			onUpdate();
		}
	}

	protected virtual void OnTransition()
	{
		if (onTransition != null)
		{
			onTransition();
		}
	}
}
