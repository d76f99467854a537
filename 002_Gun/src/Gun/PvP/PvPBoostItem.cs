/*
 * Abstract base for a collectible boost: it spins in place, destroys its parent object when its
 * lifetime ends, and leaves the pickup check and the effect to subclasses through CanBeTaken and
 * OnItemCollected.
 */
using UnityEngine;
using System.Collections;

namespace Gun.PvP
{
    public abstract class PvPBoostItem : MonoBehaviour
    {

        //---------------public and editor variables----------------

        [SerializeField]
        public Sprite ico;

        /// <summary>
        /// This object is destroyed on timeout, and also by PvPBoostManager when the item is taken.
        /// </summary>
        [SerializeField]
        public GameObject myParent;

        /// <summary>
        /// Name sent with the PlayerTakeBoost event when someone takes the item.
        /// </summary>
        [SerializeField]
        public string boostName;

        [SerializeField]
        private Vector3 rotationAxis = Vector3.up;

        #region events

        public struct Events
        {
            public const string BOOST_HIT = "PvPBoostItemShot";
        }

        #endregion


        //---------------private variables-------------------

        private Coroutine _lifeTimeCoroutine;

        private int _lifeTime = PvPConstants.Boosts.DEFAULT_LIFE_TIME;

        //---------------public methods-------------------

        public abstract void OnItemCollected();

        public abstract bool CanBeTaken();

        public void SetLifetime(int time)
        {
            LifeTime = time;
        }

        //---------------properties-------------------

        protected int LifeTime
        {
            get { return _lifeTime; }
            // Every assignment stops any running countdown and starts a new full one, so setting
            // the value twice restarts the timer.
            set
            {
                _lifeTime = value;
                if (_lifeTimeCoroutine != null)
                {
                    StopCoroutine(_lifeTimeCoroutine);
                }
                _lifeTimeCoroutine = StartCoroutine(OnItemTimeout());
            }
        }

        //---------------default functions-------------------

        private void Start()
        {
            LifeTime = PvPConstants.Boosts.DEFAULT_LIFE_TIME;
        }

        private void Update()
        {
            MoveItem();
        }



        //---------------myMethods-----------------

        protected virtual void MoveItem()
        {
            // Rotates 50 degrees per second around rotationAxis; at 60 fps that is about 0.83
            // degrees a frame.
            transform.Rotate(this.rotationAxis, Time.deltaTime * 50);
        }

        //-----------------coroutines-------------------

        private IEnumerator OnItemTimeout()
        {
            yield return new WaitForSeconds(LifeTime);
            // Destroying myParent also removes this component and its coroutine.
            DestroyImmediate(myParent.gameObject);
        }
    }
}
