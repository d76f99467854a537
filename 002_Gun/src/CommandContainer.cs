/*
 * Holds a list of EnemyCommand assets that can be edited in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class CommandContainer : MonoBehaviour
{
  [SerializeField]
  public List<EnemyCommand> commands = new List<EnemyCommand>();
}
