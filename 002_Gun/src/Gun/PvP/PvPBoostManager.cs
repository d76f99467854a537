/*
 * Runs the networked spawning and pickup of PvP boost items over Photon. Only the master client
 * runs the spawn timer; each cycle it picks a random prefab and location and sends a SpawnNewBoost
 * RPC to all clients, and each client then instantiates the item locally. When a local shot hits a
 * takeable item, this client sends BoostItemTaken to all, so every client reports who took it and
 * removes its copy, and then it applies the boost effect locally. StartBoosting, StopBoosting and
 * item shots arrive as Evt events registered in Start.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Gun.PvP
{
    public class PvPBoostManager : MonoBehaviour
    {
        #region events

        public struct Events
        {
            public const string BOOST_ITEM_SHOT = "PvPBoostManager.PlayerShotBoost";
            public const string START_BOOSTING = "PvPBoostManager.StartBoosting";
            public const string STOP_BOOSTING = "PvPBoostManager.StopBoosting";
        }

        public struct RPCMethods
        {
            public const string SPAWN_BOOST_ITEM = "SpawnNewBoost";
            public const string BOOST_ITEM_TAKEN = "BoostItemTaken";
        }
        #endregion

        //---------------public and editor variables----------------

        [SerializeField]
        private List<GameObject> boostItemsPrefabs;

        [SerializeField]
        private List<GameObject> boostLocations;


        //---------------private variables-------------------
        private GameObject currentBoostItem;

        private PvPSniperMission currentGame;
        private PhotonView _view;

        /// <summary>
        /// Handle of the latest timer coroutine; WaitForNewBoost replaces it on each cycle.
        /// </summary>
        private Coroutine boostingCoroutine;

        //---------------default functions-------------------


        private void Start()
        {
            Evt<Transform>.Register(Events.BOOST_ITEM_SHOT, BoostItemShot);
            Evt.Register(Events.START_BOOSTING, StartBoosting);
            Evt.Register(Events.STOP_BOOSTING, StopBoosting);
            _view = GetComponent<PhotonView>();
        }

        private void OnDestroy()
        {
            Evt<Transform>.Unregister(Events.BOOST_ITEM_SHOT, BoostItemShot);
            Evt.Unregister(Events.START_BOOSTING, StartBoosting);
            Evt.Unregister(Events.STOP_BOOSTING, StopBoosting);
        }

        private void OnDisable()
        {
            Evt<Transform>.Unregister(Events.BOOST_ITEM_SHOT, BoostItemShot);
            Evt.Unregister(Events.START_BOOSTING, StartBoosting);
            Evt.Unregister(Events.STOP_BOOSTING, StopBoosting);
        }


        //---------------myMethods-----------------

        public void StartBoosting()
        {
            // Non-master clients never start the timer and only spawn items when the master's RPC
            // arrives.
            if (PhotonNetwork.isMasterClient)
            {
                boostingCoroutine = StartCoroutine(WaitForNewBoost());
            }
        }

        private void StopBoosting()
        {
            if (boostingCoroutine != null)
            {
                StopCoroutine(boostingCoroutine);
            }
            // StopAllCoroutines also ends any timer started after the stored handle; the current
            // item is then destroyed on this client.
            StopAllCoroutines();
            Destroy(currentBoostItem);
        }

        private void BoostItemShot(Transform itemWhichWasShot)
        {
            var boostItemScript = itemWhichWasShot.GetComponent<PvPBoostItem>();
            // A hit on an object without a PvPBoostItem, or on one whose CanBeTaken is false, does
            // nothing, and the item stays.
            if (boostItemScript == null || !boostItemScript.CanBeTaken())
            {
                return;
            }
            // Sent to all clients, this one included, with the shooter's Photon user id, so every
            // copy of the item is removed.
            _view.RPC(RPCMethods.BOOST_ITEM_TAKEN, PhotonTargets.All, PhotonNetwork.player.UserId);
            // The effect itself runs only on the shooting client.
            boostItemScript.OnItemCollected();
        }

        //-----------------coroutines-------------------

        IEnumerator WaitForNewBoost()
        {
            // The float overload of Random.Range waits between 15 and 20 seconds, with both ends
            // included.
            yield return new WaitForSeconds(UnityEngine.Random.Range(PvPConstants.Boosts.RANDOM_MIN_TIME_TO_SHOW_BOOST, PvPConstants.Boosts.RANDOM_MAX_TIME_TO_SHOW_BOOST));
            // The integer Random.Range excludes its upper bound, so with three prefabs this yields
            // 0, 1 or 2.
            var itemType = UnityEngine.Random.Range(0, boostItemsPrefabs.Count);
            var itemLocation = UnityEngine.Random.Range(0, boostLocations.Count);
            _view.RPC(RPCMethods.SPAWN_BOOST_ITEM, PhotonTargets.All, itemType, itemLocation);
            // Starts the next cycle as a new coroutine, so spawning repeats until StopBoosting
            // stops it.
            boostingCoroutine = StartCoroutine(WaitForNewBoost());
        }

        [PunRPC]
        private void SpawnNewBoost(int boostType, int boostLocation)
        {
            // Indices come over the network and are checked against this client's own lists before
            // use.
            if (boostType < 0 || boostType >= boostItemsPrefabs.Count || boostLocation < 0 || boostLocation >= boostLocations.Count)
            {
                Debug.LogError("Boost spawn requested with an unknown boost type or location!");
                return;
            }
            // Overwrites the reference to any earlier item; that item is left to its own lifetime
            // timeout.
            currentBoostItem = Instantiate(boostItemsPrefabs[boostType]);
            currentBoostItem.transform.position = boostLocations[boostLocation].transform.position;
            currentBoostItem.transform.LookAt(Camera.main.transform);
            // Starts the item's countdown: after DEFAULT_LIFE_TIME seconds (10) it destroys its
            // parent object.
            currentBoostItem.GetComponentInChildren<PvPBoostItem>().SetLifetime(PvPConstants.Boosts.DEFAULT_LIFE_TIME);
        }

        [PunRPC]
        private void BoostItemTaken(string whoTook)
        {
            // Unity's overloaded null check also treats an item already destroyed by its timeout
            // as null, which leads to the error branch.
            if (currentBoostItem != null)
            {
                var boostItemScript = currentBoostItem.GetComponentInChildren<PvPBoostItem>();

                Evt<string, string>.Dispatch("PlayerTakeBoost", whoTook, boostItemScript.boostName);
                // Removes the whole parent object, the same one the lifetime timeout would
                // destroy.
                DestroyImmediate(boostItemScript.myParent.gameObject);
            }
            else
            {
                Debug.LogError("Boost item taking registered, but there arent any boost item in game currently!");
            }
        }
    }
}
