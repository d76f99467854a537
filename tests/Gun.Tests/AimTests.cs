using UnityEngine;
using Xunit;

namespace Gun.Tests
{
    /// Job 4, the player's own aim and shot: the mission scene's player rig (camera controller, zoom camera, weapon with its
    /// gear under the body) aims by the swipe area's drag, zooms and fires through PlayerWeapon at an enemy in the crosshair.
    public class AimTests : MissionSceneTest
    {
        [Fact]
        public void SwipeAimsAtTheEnemy_ZoomNarrowsTheView_ShotDamagesIt()
        {
            BuildMissionScene();
            PlayerWeapon weapon = BuildPlayerRig();
            Assert.True(weapon.Initialized);
            GameObject player = weapon.gameObject;
            Camera camera = player.GetComponentInChildren<Camera>();
            SwipeAreaButton swipe = Object.FindObjectOfType<SwipeAreaButton>();
            SwitchZoomButton zoomButton = Object.FindObjectOfType<SwitchZoomButton>();

            Enemy enemy = MakeEnemy("a", 3f, 1000f);
            enemy.dontShowHealthBar = true;
            bool targeting = false;
            Evt<bool>.Register(PlayerWeapon.Events.TARGETTING_ENEMY, on => targeting = on);
            // The swipe area's drags turn the player until the crosshair lies on the enemy, 17 degrees to the right.
            for (int i = 0; i < 100 && !targeting; i++)
            {
                swipe.SendMessage("OnDrag", new Vector2(3f, 0f));
                EngineLoop.Tick();
            }
            Assert.True(targeting);
            Assert.InRange(player.transform.eulerAngles.y, 15f, 19f);

            zoomButton.SendMessage("OnClick");
            Assert.True(weapon.IsInZoomMode);
            Assert.False(weapon.SetZoomMode(true)); // already zoomed in
            EngineLoop.RunFor(1f);
            Assert.Equal(20f, camera.fieldOfView);

            int clip = weapon.CurrentWeaponBulletsLeft;
            Assert.True(weapon.ShootStart());
            EngineLoop.Tick(3);
            weapon.ShootStop();
            int shots = clip - weapon.CurrentWeaponBulletsLeft;
            Assert.True(shots > 0);
            Assert.Equal(1000f - 100f * shots, enemy.currentHp); // twice the recommended power for each body hit
        }
    }
}
