/*
 * Plays a coin pickup clip that steps up through the clip array while pickups come less than
 * maxCollectDelay seconds apart, and goes back to the first clip after a longer gap. The index and
 * time are static, so all instances share one streak.
 */
using UnityEngine;

public class CoinCollectSound : MonoBehaviour
{
  public AudioClip[] coinCollectSound;
  private static int lastCollectIndex;
  private static float maxCollectDelay = 3f;
  private static float lastCollectTime;
  private AudioSource source;

  private void Start()
  {
  }

  public void PlayCollectSound()
  {
    if (this.coinCollectSound.Length <= 0)
      return;
    this.source = UnityHelpers.GameObjectExtensions.SafeComponent<AudioSource>(this.gameObject);
    // With three clips and pickups one second apart, clips 0, 1, 2, 2, 2 play, because the index
    // stops at the last clip.
    if ((double) Time.time - (double) CoinCollectSound.lastCollectTime < (double) CoinCollectSound.maxCollectDelay)
    {
      ++CoinCollectSound.lastCollectIndex;
      if (CoinCollectSound.lastCollectIndex < this.coinCollectSound.Length)
        this.source.PlayOneShot(this.coinCollectSound[CoinCollectSound.lastCollectIndex]);
      else
        this.source.PlayOneShot(this.coinCollectSound[CoinCollectSound.lastCollectIndex = CoinCollectSound.lastCollectIndex - 1]);
    }
    else
    {
      CoinCollectSound.lastCollectIndex = 0;
      this.source.PlayOneShot(this.coinCollectSound[0]);
    }
    CoinCollectSound.lastCollectTime = Time.time;
  }
}
