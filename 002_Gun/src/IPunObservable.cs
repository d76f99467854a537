/// <summary>
/// Lets an object write or read its state through a PhotonStream during Photon serialization.
/// </summary>
public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
