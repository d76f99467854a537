using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    public class ContentAndRankTests : GameTest
    {
        static T Make<T>(string name, Action<T> fields = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            T c = go.AddComponent<T>();
            fields?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        static ChallengeMission Mission(string scene)
        {
            var mission = ScriptableObject.CreateInstance<ChallengeMission>();
            mission.name = scene;
            mission.missionScene = ScriptableObject.CreateInstance<MissionScene>();
            mission.missionScene.missionName = mission.missionScene.sceneName = scene;
            return mission;
        }

        // Job 2: the world's download button with no bundle server: all counts as cached, the caller's callback runs and
        // the button is ready for the next download, not left waiting to cancel one that ended.
        [Fact]
        public void DownloadButton_CachedWorld_FinishesAndCanDownloadAgain()
        {
            var manager = Make<BundleDownloadManager>("BundleDownloadManager");
            var set = ScriptableObject.CreateInstance<ChallengeMissionSet>();
            set.sniperPVP.Add(Mission("City_PvP1"));
            set.sniperPVP.Add(Mission("City_PvP2"));
            var button = Make<BundleDownloader>("DownloadButton", b => b.buttonLabel = new GameObject("Label").AddComponent<UILabel>());
            int finished = 0;
            button.SetBundleDownloader(set, () => finished++);

            button.SendMessage("OnClick");
            EngineLoop.Tick();
            Assert.Equal(1, finished);
            Assert.False(manager.PreloadingWorld);

            button.SendMessage("OnClick");
            EngineLoop.Tick();
            Assert.Equal(2, finished);
        }

        // The first start removes the old bundles' cache folders once, and leaves the others.
        [Fact]
        public void FirstStart_RemovesOldBundleFoldersOnce()
        {
            string shared = Path.Combine(DataFolder, "UnityCache", "Shared");
            foreach (string bundle in new[] { "harborMission328475", "metroMission56789", "cityMission1" })
            {
                Directory.CreateDirectory(Path.Combine(shared, bundle + "-folder"));
                File.WriteAllText(Path.Combine(shared, bundle + "-folder", bundle + ".bundle"), "x");
            }

            Make<BundleDownloadManager>("BundleDownloadManager");
            Assert.Equal(new[] { "cityMission1-folder" }, Array.ConvertAll(Directory.GetDirectories(shared), Path.GetFileName));

            Directory.CreateDirectory(Path.Combine(shared, "desertMission97089-folder"));
            File.WriteAllText(Path.Combine(shared, "desertMission97089-folder", "desertMission97089"), "x");
            Make<BundleDownloadManager>("BundleDownloadManager");
            Assert.Equal(2, Directory.GetDirectories(shared).Length);
        }
    }
}
