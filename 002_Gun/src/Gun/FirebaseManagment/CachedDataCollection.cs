/*
 * Groups CachedData entries by string id and forwards Validate, SetDirty, GetCopy and GetRef to
 * the entry for that id. Validate, GetCopy and GetRef create a missing entry on demand, while
 * SetDirty does not. The collection keeps one DataValidator and hands it to every entry: its
 * setter updates entries that already exist, and AddNewEntry assigns it to each new one. Reading,
 * expiry and refresh otherwise follow the rules of each CachedData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using Firebase.Database;

namespace Gun.FirebaseManagment
{
    /*
     * Container for many CachedData objects
     */
	public class CachedDataCollection<T> : IEnumerable where T : class, ICloneable
    {
        const float defaultExpirationTime = float.PositiveInfinity;

        /// <summary>
        /// Maps each id to its entry; only AddNewEntry adds to it here.
        /// </summary>
        Dictionary<string, CachedData<T>> data = new Dictionary<string, CachedData<T>>();

        DataValidateDelegate dataValidator;

        public CachedDataCollection()
        {

        }

        public DataValidateDelegate DataValidator
        {
            get
            {
                return dataValidator;
            }

            set
            {
                dataValidator = value;
                // Entries created earlier keep the old validator unless updated here; later
                // entries get it in AddNewEntry.
                foreach (var de in data)
                {
                    de.Value.DataValidator = dataValidator;
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made through it alter the cache
        /// itself.
        /// </summary>
        public Dictionary<string, CachedData<T>> Dictionary
        {
            get
            {
                return data;
            }
        }

        public void Validate(string id, T validatedData)
        {
            CachedData<T> cachedData;
            // Dictionary.TryGetValue throws ArgumentNullException for a null id.
            data.TryGetValue(id, out cachedData);

            if (cachedData != null)
            {
                cachedData.Validate(validatedData);
            }
            else
            {
                // Validating an unknown id creates its entry, so data can be placed in the cache
                // before anyone requests it.
                var newEntry = AddNewEntry(id);
                newEntry.Validate(validatedData);
            }
        }

        public void SetDirty(string id)
        {
            CachedData<T> cachedData;
            data.TryGetValue(id, out cachedData);

            // Unknown ids are ignored; no entry is created.
            if (cachedData != null)
            {
                cachedData.SetDirty();
            }
        }

        public void GetCopy(string id, Action<T> callback, float expirationTimeSeconds = defaultExpirationTime)
        {
            CachedData<T> cachedData;
            data.TryGetValue(id, out cachedData);

            if (cachedData != null)
            {
                cachedData.GetCopy(callback, expirationTimeSeconds);
            }
            else
            {
                // A new entry has no ValidationDate, so this first request always goes through the
                // validator coroutine.
                var newEntry = AddNewEntry(id);
                newEntry.GetCopy(callback, expirationTimeSeconds);
            }
        }

        public void GetRef(string id, Action<T> callback, float expirationTimeSeconds = defaultExpirationTime)
        {
            CachedData<T> cachedData;
            data.TryGetValue(id, out cachedData);

            if (cachedData != null)
            {
                cachedData.GetRef(callback, expirationTimeSeconds);
            }
            else
            {
                var newEntry = AddNewEntry(id);
                newEntry.GetRef(callback, expirationTimeSeconds);
            }
        }

        public IEnumerator GetEnumerator()
        {
            // Items are KeyValuePair<string, CachedData<T>> values.
            return (IEnumerator)data.GetEnumerator();
        }

        CachedData<T> AddNewEntry(string id)
        {
            var newEntry = new CachedData<T>();
            newEntry.DataValidator = dataValidator;
            newEntry.Id = id;
            // Add throws on an existing key; callers reach this only after TryGetValue found no
            // entry.
            data.Add(id, newEntry);

            return newEntry;
        }
    }
}
