/*
 * Picks a camera replacement shader based on whether the GPU name contains "Tegra" and whether
 * scene fog is on, and scales the fog distances with the zoom. Awake records the base fog
 * distances and field of view, registers for the weapon-initialized event, and calls OnEnable
 * itself. Choosing a fog shader starts a coroutine that recomputes the fog whenever the FOV
 * changes. Each recompute writes RenderSettings and the global _FogNear and _FogFar values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraShaderReplacer : MonoBehaviour
{
    /// <summary>
    /// At full zoom-in, fog start and end move out to 1.3 times their base distances.
    /// </summary>
    const float zoomedFogDistanceFactor = 1.3f;

    public Shader shader;
    public Shader shaderFog;
    public Shader shaderTegra;
    public Shader shaderTegraFog;

    private Camera camera;
    [SerializeField] private CameraZoomController zoomController;
    private float fogNear;
    private float fogFar;
    private float fov;
    private bool started;

    void Awake()
    {
        camera = GetComponent<Camera>();

        fogNear = RenderSettings.fogStartDistance;
        fogFar = RenderSettings.fogEndDistance;
        fov = camera.fieldOfView;

        started = true;

        Shader.SetGlobalColor("_FogColor", RenderSettings.fogColor);

        Evt.Register("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponsLoaded);
        // Unity calls OnEnable again after Awake. On that second call the shader already equals
        // the fog variant, so no second coroutine starts.
        OnEnable();
    }

    void OnEnable()
    {
        if (!started)
            return;

        // A non-Tegra GPU without fog keeps the shader assigned in the inspector.
        if (SystemInfo.graphicsDeviceName.Contains("Tegra"))
        {
            if (RenderSettings.fog && shader != shaderTegraFog)
            {
                shader = shaderTegraFog;
                SetFogShaderParameters();
                StartCoroutine(UpdateFogShaderParameters());
            }
            else if (!RenderSettings.fog)
            {
                shader = shaderTegra;
            }
        }
        else
        {
            if (RenderSettings.fog && shader != shaderFog)
            {
                shader = shaderFog;
                SetFogShaderParameters();
                StartCoroutine(UpdateFogShaderParameters());
            }
        }

        camera.SetReplacementShader(shader, "RenderType");
    }

    void OnDestroy()
    {
        Evt.Unregister("PlayerWeapon.PlayerWeaponInitialized", OnPlayerWeaponsLoaded);
    }

    void OnPlayerWeaponsLoaded()
    {
        SetFogShaderParameters();
    }

    void SetFogShaderParameters()
    {
        float minZoom = zoomController.ZoomInFovCurrent;
        float zoomRange = zoomController.ZoomOutFOV - minZoom;
        // Example: zoom-in 20, zoom-out 60 and FOV 40 give a factor of 0.5. With fogNear 100,
        // Lerp(130, 100, 0.5) sets the start to 115. Mathf.Lerp clamps the factor to the range 0
        // to 1.
        float zoomFactor = (camera.fieldOfView - minZoom) / zoomRange;

        RenderSettings.fogStartDistance = Mathf.Lerp(fogNear * zoomedFogDistanceFactor, fogNear, zoomFactor);
        RenderSettings.fogEndDistance = Mathf.Lerp(fogFar * zoomedFogDistanceFactor, fogFar, zoomFactor);
        Shader.SetGlobalFloat("_FogNear", RenderSettings.fogStartDistance);
        Shader.SetGlobalFloat("_FogFar", RenderSettings.fogEndDistance);
    }

    IEnumerator UpdateFogShaderParameters()
    {
        while (true)
        {
            // This compares against the FOV stored in Awake, so recomputing happens only on frames
            // where the zoom has changed.
            if (fov != camera.fieldOfView)
            {
                SetFogShaderParameters();
                fov = camera.fieldOfView;
            }

            yield return null;
        }
    }
}
