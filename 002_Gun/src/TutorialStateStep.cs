using System;

/// <summary>
/// One step of a tutorial state. The state enters it; whoever knows the step is done calls Exit,
/// and only the first Exit of an entered step counts.
/// </summary>
public class TutorialStateStep
{
	public event Action OnEnter;
	public event Action OnExit;

	/// <summary>
	/// Set by the owning state: told when the step exits or reports a failure.
	/// </summary>
	internal Action<TutorialStateStep> exited;
	internal Action<TutorialStateStep> wentWrong;

	bool _active = false;

	public bool IsActive
	{
		get { return _active; }
	}

	public void Enter()
	{
		if (_active)
			return;

		// Active before OnEnter runs, so a step may exit straight from its own OnEnter.
		_active = true;
		if (OnEnter != null)
			OnEnter();
	}

	public void Exit()
	{
		if (!_active)
			return;

		_active = false;
		if (OnExit != null)
			OnExit();
		if (exited != null)
			exited(this);
	}

	/// <summary>
	/// The tutorial can't go on from here; the owning state aborts (see TutorialState).
	/// </summary>
	public void NotifySthWentWrong()
	{
		if (!_active)
			return;

		DDebug.LogError("Tutorial step " + GetType().Name + " went wrong", LogTags.defaultTag);
		if (wentWrong != null)
			wentWrong(this);
		else
			Exit();
	}
}
