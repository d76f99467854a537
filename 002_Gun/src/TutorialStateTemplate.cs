/*
 * Minimal tutorial state with no steps that implements each required override. Completion is read
 * and written through GetStateComplete and SetStateComplete with string.Empty as the key.
 */
using Galnovia.Interfaces;

/// <summary>
/// State template
/// </summary>
public class TutorialStateTemplate : TutorialState
{
	#region Public
    public TutorialStateTemplate(ICoroutable coroutinesRunner) : base(coroutinesRunner)
	{
		DefineAndVerifyAllSteps();
		
	}
	public override bool IsFinished()
	{
		return GetStateComplete(string.Empty);
	}
	public override void ResetToBasicState()
	{
	}
	public override void Erase()
	{
		MarkStateFinished(false);
	}
	#endregion
	
	#region Protected
	protected override void MarkStateFinished(bool value)
	{
        SetStateComplete(string.Empty, value);
	}
	protected override void DefineAllSteps()
	{
	}	
	#endregion
}
