/*
 * Holds fixed build identity values: version string, bundle identifier, product name and version
 * code.
 */
using UnityEngine;

public static class CurrentBundleVersion
{
  public static readonly string version = "4.0.9";
  public static readonly string bundleId = "mobi.galnovia.gun3";
  public static readonly string productName = "GUN";
  public static readonly int bundleVersionCode = 1006;
}
