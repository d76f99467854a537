/*
 * Asset describing one mission: its scene, checkpoint, main task, texts and the events to send on
 * load.
 */
using UnityEngine;

public class MissionScene : ScriptableObject
{
  public string missionName;

  public string localizedNameKey;

  public string sceneName;

  public string checkpointName;

  public Task mainTask;

  public string description;

  public string descriptionInMission;

  public string[] sendEventsOnMissionLoaded;

  /// <summary>
  /// Scene "Range" with checkpoint "A" gives "Range_A".
  /// </summary>
  public string UniqueKey => this.sceneName + "_" + this.checkpointName;
}
