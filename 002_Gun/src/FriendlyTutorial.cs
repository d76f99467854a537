/// <summary>
/// The tutorial as the menus see it. Its main part is active until the player has passed the
/// tutorial; menus hold back their badges and offers while it is.
/// </summary>
public class FriendlyTutorial
{
	public class Part
	{
		public bool active
		{
			get { return !TutorialManager.TutorialPassed(); }
		}
	}

	public static readonly FriendlyTutorial instance = new FriendlyTutorial();

	public readonly Part main = new Part();
}
