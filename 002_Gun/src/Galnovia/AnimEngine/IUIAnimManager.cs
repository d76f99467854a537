namespace Galnovia.AnimEngine
{
    /// <summary>
    /// Plays a group of UI animations as one.
    /// </summary>
    public interface IUIAnimManager
    {
        void Play();

        void Kill();

        void Pause();

        void Resume();

        bool IsPlaying();
    }
}
