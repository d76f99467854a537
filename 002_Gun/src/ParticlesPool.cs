/*
 * Pre-builds a fixed ring of instances for each of four particle effects under one root object,
 * with every system stopped. Each Get…Particles call advances that effect's index, wrapping at the
 * end, and returns the transform. The matching GetActual…ParticleSystem returns the system at the
 * current index without advancing. Callers must therefore call the transform getter first and then
 * the system getter to get a matching pair. Instances are reused in turn whether or not they are
 * still playing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

public class ParticlesPool : MonoSingleton<ParticlesPool>
{
    /// <summary>
    /// Each transform list is filled in the same order as its ParticleSystem list, so index i
    /// refers to the same instance in both.
    /// </summary>
    private List<Transform> metalSparksParticles = new List<Transform>();

    private List<Transform> metalSparkAroundParticles = new List<Transform>();

    private List<Transform> whiteSmokeParticles = new List<Transform>();

    private List<Transform> woodenSparkParticles = new List<Transform>();

    private List<ParticleSystem> metalSparksParticleSystems = new List<ParticleSystem>();

    private List<ParticleSystem> metalSparksAroundParticleSystems = new List<ParticleSystem>();

    private List<ParticleSystem> whiteSmokeParticleSystems = new List<ParticleSystem>();

    private List<ParticleSystem> woodenSparkParticleSystems = new List<ParticleSystem>();

    private Transform ParticlesPoolRoot;


    public GameObject metalSparkParticlesPrefab;

    public GameObject metalSparkAroundPrefab;

    public GameObject whiteSmokeParticlesPrefab;

    public GameObject woodenSparkParticlesPrefab;


    /// <summary>
    /// Indices start at 0 and are incremented before use, so the first call returns element 1 and
    /// element 0 comes last in each cycle.
    /// </summary>
    private int metalSparksIndex = 0;

    private int metalSparksAroundIndex = 0;

    private int whiteSmokeIndex = 0;

    private int woodenSparkIndex = 0;


    public override void Init()
    {
        // A new, unparented root object holds all pooled instances.
        ParticlesPoolRoot = (new GameObject()).transform;
        ParticlesPoolRoot.name = "ParticlesPool";

        GameObject instance;
        Transform instanceTransform;
        ParticleSystem particleSystem;

        // Pool sizes are 10 metal sparks, 5 metal sparks around, 10 white smoke and 10 wooden
        // sparks.
        for (int i = 0; i < 10; i++)
        {
            instance = Instantiate(metalSparkParticlesPrefab);
            instanceTransform = instance.transform;
            instanceTransform.parent = ParticlesPoolRoot;
            metalSparksParticles.Add(instanceTransform);

            particleSystem = instance.GetComponent<ParticleSystem>();
            // Stopped right away so pooled instances do not play until a caller starts them.
            particleSystem.Stop();
            metalSparksParticleSystems.Add(particleSystem);
        }

        for (int i = 0; i < 5; i++)
        {
            instance = Instantiate(metalSparkAroundPrefab);
            instanceTransform = instance.transform;
            instanceTransform.parent = ParticlesPoolRoot;
            metalSparkAroundParticles.Add(instanceTransform);

            particleSystem = instance.GetComponent<ParticleSystem>();
            particleSystem.Stop();
            metalSparksAroundParticleSystems.Add(particleSystem);
        }

        for (int i = 0; i < 10; i++)
        {
            instance = Instantiate(whiteSmokeParticlesPrefab);
            instanceTransform = instance.transform;
            instanceTransform.parent = ParticlesPoolRoot;
            whiteSmokeParticles.Add(instanceTransform);

            particleSystem = instance.GetComponent<ParticleSystem>();
            particleSystem.Stop();
            whiteSmokeParticleSystems.Add(particleSystem);
        }

        for (int i = 0; i < 10; i++)
        {
            instance = Instantiate(woodenSparkParticlesPrefab);
            instanceTransform = instance.transform;
            instanceTransform.parent = ParticlesPoolRoot;
            woodenSparkParticles.Add(instanceTransform);

            particleSystem = instance.GetComponent<ParticleSystem>();
            particleSystem.Stop();
            woodenSparkParticleSystems.Add(particleSystem);
        }
    }

    public Transform GetMetalSparksParticles()
    {
        // With the 5 metal-sparks-around instances, the same kind of wrap gives the index sequence
        // 1, 2, 3, 4, 0, 1 and so on.
        if (++metalSparksIndex >= metalSparksParticles.Count) metalSparksIndex = 0;

        return metalSparksParticles[metalSparksIndex];
    }

    public Transform GetWhiteSmokeParticles()
    {
        if (++whiteSmokeIndex >= whiteSmokeParticles.Count) whiteSmokeIndex = 0;

        return whiteSmokeParticles[whiteSmokeIndex];
    }

    public Transform GetMetalSparksAroundParticles()
    {
        if (++metalSparksAroundIndex >= metalSparkAroundParticles.Count) metalSparksAroundIndex = 0;

        return metalSparkAroundParticles[metalSparksAroundIndex];
    }

    public Transform GetWoodenSparksParticles()
    {
        if (++woodenSparkIndex >= woodenSparkParticles.Count) woodenSparkIndex = 0;

        return woodenSparkParticles[woodenSparkIndex];
    }

    /// <summary>
    /// Returns the system for the instance most recently handed out by GetMetalSparksParticles;
    /// before any such call it returns element 0.
    /// </summary>
    public ParticleSystem GetActualMetalSparksParticleSystem()
    {
        return metalSparksParticleSystems[metalSparksIndex];
    }

    public ParticleSystem GetActualMetalSparksAroundParticleSystem()
    {
        return metalSparksAroundParticleSystems[metalSparksAroundIndex];
    }

    public ParticleSystem GetActualWhiteSmokeParticleSystem()
    {
        return whiteSmokeParticleSystems[whiteSmokeIndex];
    }

    public ParticleSystem GetActualWoodenSparkParticleSystem()
    {
        return woodenSparkParticleSystems[woodenSparkIndex];
    }

    /// <summary>
    /// Only calls the base cleanup; the pooled objects are not destroyed here.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
    }
}
