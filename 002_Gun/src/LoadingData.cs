/*
 * Holds a running coroutine together with its loading kind and an optional failure callback, all
 * set through the constructor.
 */
using UnityEngine;

internal class LoadingData
    {
        public enum LoadingType
        {
            forHiding,
            externalRequest
        }

        public LoadingData.LoadingType Type;
        public Coroutine LoadingCoroutine;
        public System.Action OnFailed;
        
        public	LoadingData(Coroutine coroutine, LoadingData.LoadingType type, System.Action onFailed = null)
        {
            LoadingCoroutine = coroutine;
            Type = type;
            OnFailed = onFailed;
        }
    }
