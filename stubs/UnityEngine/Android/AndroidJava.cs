// Stand-in for Unity's AndroidJavaObject and AndroidJavaClass: there is no device; each call is logged and returns the type's default.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string className;

        protected AndroidJavaObject(string className)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            LogCall("CallStatic", methodName, args);
        }

        /// <summary>
        /// Unity calls the Java method; here it is only logged and default(T) comes back.
        /// </summary>
        public T CallStatic<T>(string methodName, params object[] args)
        {
            LogCall("CallStatic", methodName, args);
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            LogCall("GetStatic", fieldName, new object[0]);
            return default(T);
        }

        /// <summary>
        /// Unity's frees the Java reference.
        /// </summary>
        public void Dispose()
        {
        }

        private void LogCall(string kind, string member, object[] args)
        {
            Debug.Log("No Android device: " + className + "." + kind + "(" + member + (args.Length > 0 ? ", " + string.Join(", ", args) : "") + ")");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
