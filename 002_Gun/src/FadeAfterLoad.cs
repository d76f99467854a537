/*
 * Keeps a splash overlay alive across a scene change and fades it out once a different scene has
 * loaded. After a 0.35 s delay it fades its own UI panel and the assigned texture, then destroys
 * itself when the panel fade ends.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHelpers;

public class FadeAfterLoad : MonoBehaviour {
    public GameObject textureToFade;
    public string thisLevelName = "MiniSplashScene";

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += LevelLoadedCallback;
    }

    void OnDestroy()
    {
        // Unsubscribing matters because the static sceneLoaded event would otherwise keep calling
        // this destroyed object.
        SceneManager.sceneLoaded -= LevelLoadedCallback;
    }

    void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
    {
        if (!SceneHelpers.IsCurrentScene(thisLevelName))
        {
            UnityHelpers.Delayed.Call(0.35f, delegate
            {
                new Sequence(
                  new FiniteTimeAction[]
                  {
                       new FadeUIPanelTo(0, 1),
                       new Call(delegate {
                           Destroy(gameObject);
                       })
                  }).Start(gameObject);

                new FadeUITextureTo(0, 1).Start(textureToFade);
            });
        }
    }
}
