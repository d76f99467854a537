// Stand-in for NGUI's UISlider: a progress bar the player could drag; no device input here, so it is set by code.
public class UISlider : UIProgressBar
{
}
