/*
 * Keeps a ring of twenty pre-instantiated decal objects and hands them out in turn, so a new decal
 * reuses the oldest one. Init must run before GetDecal, because an empty list has no first
 * element.
 */
using System.Collections.Generic;
using UnityEngine;

internal class Decal
{
  public Transform transform;

  public Decal(Transform transform)
  {
    this.transform = transform;
  }
}

public class DynamicDecalPool : UnityHelpers.MonoSingleton<DynamicDecalPool>
{
  private List<Decal> _decals = new List<Decal>();
  private const int DECAL_COUNT = 20;
  [SerializeField]
  public GameObject _DecalPrefab;
  private Transform _decalsPoolRoot;
  public Vector3 instantiateLocation = new Vector3(0.0f, -1000f, 0.0f);

  public override void Init()
  {
    this._decalsPoolRoot = new GameObject().transform;
    this._decalsPoolRoot.name = "Decals";
    for (int index = 0; index < 20; ++index)
      this.AddDecal(this._decals, this._DecalPrefab);
  }

  private Decal AddDecal(List<Decal> decalsList, GameObject prefab)
  {
    // New decals wait at instantiateLocation under the pool root until ShowDecal moves them.
    GameObject gameObject = Object.Instantiate<GameObject>(prefab, this.instantiateLocation, Quaternion.identity);
    gameObject.transform.parent = this._decalsPoolRoot;
    Decal decal = new Decal(gameObject.transform);
    decalsList.Add(decal);
    return decal;
  }

  public Transform GetDecal()
  {
    // Takes the front entry and appends it again, so the 21st call returns the same object as the
    // first. If that entry's object was destroyed, it is dropped and a fresh decal is added in its
    // place, so the count stays at twenty.
    Decal decal = this._decals[0];
    this._decals.RemoveAt(0);
    if (decal.transform == null)
      return this.AddDecal(this._decals, this._DecalPrefab).transform;
    this._decals.Add(decal);
    return decal.transform;
  }

  public Transform ShowDecal(Vector3 position, Transform targetObject)
  {
    Transform decal = this.GetDecal();
    decal.position = position;
    decal.forward = targetObject.forward;
    decal.parent = targetObject;
    return decal;
  }
}
