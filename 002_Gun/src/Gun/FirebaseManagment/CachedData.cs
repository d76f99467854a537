/*
 * Caches one value of type T together with the time it was last validated, and hands it to
 * callbacks either as a clone (GetCopy) or as the shared instance (GetRef). A read compares the
 * age of the data with the caller's expiration limit. Fresh data goes straight to the callback.
 * Otherwise a coroutine on CoroutineRunner marks the entry dirty, calls DataValidator with Id, and
 * waits for Validate to supply new data before calling back.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Gun.FirebaseManagment
{
    /*
     * Manages cached data with optional refreshing function
     */
	public class CachedData<T> where T : class, ICloneable
    {
        /// <summary>
        /// Infinity means validated data never expires by age, so only SetDirty forces a refresh.
        /// </summary>
        const float defaultExpirationTime = float.PositiveInfinity;

        public DateTime? ValidationDate { get; private set; }

        public T Data { get; private set; }

        public DataValidateDelegate DataValidator { get; set; }

        public string Id { get; set; }

        public CachedData()
        {
            
        }

        public void Validate(T validatedData)
        {
            // Null is ignored, so it neither clears the old data nor ends a pending wait in
            // GetCoroutne.
            if (validatedData != null)
            {
                ValidationDate = DateTime.Now;
                Data = validatedData;
            }
        }

        public void SetDirty()
        {
            ValidationDate = null;
        }

        public void GetCopy(Action<T> callback, float expirationTimeSeconds = defaultExpirationTime)
        {
            if (ValidationDate != null)
            {
                // Example: validated 30 seconds ago with a limit of 60 gives 30 < 60, served from
                // cache; after 90 seconds the refresh path runs.
                var timeDiffrence = (DateTime.Now - (DateTime)ValidationDate).TotalSeconds;
                if (timeDiffrence < expirationTimeSeconds)
                {
                    if (callback != null)
                    {
                        // A new clone per call keeps the caller's changes away from the cached
                        // object.
                        callback((T)Data.Clone());
                    }
                    return;
                }
            }

            CoroutineRunner.Instance.StartCoroutine(GetCoroutne(callback, expirationTimeSeconds, true));
        }

        /*
         * use with caution - the caller must not modify the passed data
        */
        public void GetRef(Action<T> callback, float expirationTimeSeconds = defaultExpirationTime)
        {
            if (ValidationDate != null)
            {
                var timeDiffrence = (DateTime.Now - (DateTime)ValidationDate).TotalSeconds;
                if (timeDiffrence < expirationTimeSeconds)
                {
                    if (callback != null)
                    {
                        callback(Data);
                    }
                    return;
                }
            }

            CoroutineRunner.Instance.StartCoroutine(GetCoroutne(callback, expirationTimeSeconds, false));
        }

        public IEnumerator GetCoroutne(Action<T> callback, float expirationTimeSeconds, bool clone)
        {
            // Clearing the date first makes the WaitUntil below wait for a new Validate call
            // instead of passing at once on the old date.
            SetDirty();

            if (DataValidator != null)
            {
                DataValidator(Id);
                // Checked each frame; resumes only after some caller passes non-null data to
                // Validate.
                yield return new WaitUntil(() => ValidationDate != null);

                if (callback != null)
                {
                    if (clone)
                    {
                        callback((T)Data.Clone());
                    }
                    else
                    {
                        callback(Data);
                    }
                }
            }
            else
            {
                if (callback != null)
                {
                    // Without a validator nothing can refresh the entry, so the callback receives
                    // null.
                    callback(null);
                }
            }
        }
	}
}
