/*
 * Exposes the most recently awakened instance as a static coroutine host; destroying it stops its
 * coroutines and clears the reference.
 */
using UnityEngine;

public class CoroutineRunner : MonoBehaviour
{
  public static CoroutineRunner Instance { get; private set; }

  private void Awake()
  {
    CoroutineRunner.Instance = this;
  }

  private void OnDestroy()
  {
    StopAllCoroutines();
    CoroutineRunner.Instance = (CoroutineRunner) null;
  }
}
