// Stand-in for UnityEngine.AndroidJavaClass/AndroidJavaObject: there is no Java here, so calls do nothing and return defaults (a blank object where a Java object is asked for).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        internal AndroidJavaObject()
        {
        }

        private static T Blank<T>()
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default(T);
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return Blank<ReturnType>();
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return Blank<FieldType>();
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}
