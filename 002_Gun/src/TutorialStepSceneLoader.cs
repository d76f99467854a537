/// <summary>
/// Base for tutorial steps that load a scene, exposing that scene's name.
/// </summary>
public abstract class TutorialStepSceneLoader : TutorialStateStep
{
    public abstract string SceneName { get;}

}
