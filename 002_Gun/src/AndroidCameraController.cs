/// <summary>
/// Camera controller subclass whose Awake override just runs CameraController's Awake.
/// </summary>
public class AndroidCameraController : CameraController
{
    public override void Awake()
    {
        base.Awake();
    }
}
