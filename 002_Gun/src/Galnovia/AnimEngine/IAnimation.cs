namespace Galnovia.AnimEngine
{
    /// <summary>
    /// A UI animation that can be played, stopped, paused and resumed.
    /// </summary>
    public interface IAnimation
    {
        void Play();

        void Kill();

        void Pause();

        void Resume();

        bool IsPlaying();
    }
}
