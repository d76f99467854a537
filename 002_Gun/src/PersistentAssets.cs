using UnityEngine;
using UnityEngine.Audio;
using UnityHelpers;

/// <summary>
/// Persistent asset data for use during runtime in a persist-able container MonoSingleton.
/// </summary>
public class PersistentAssets : MonoSingleton<PersistentAssets>
{
    [Tooltip("Ranks definitions")]
    public RanksDefinition ranks;
    [Tooltip("All missions from all worlds")]
    public AllChallengeMissions allWorldsMissions;
    /// <summary>
    /// Shared textures and sprites, serialized inline with these assets.
    /// </summary>
    public GraphicsList graphics;

    public AudioMixer pvpAudioMixer;

    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}
