// Stand-in for UnityEngine.MonoBehaviour: coroutines and Invoke, run by the stand-in's frame loop.
using System.Collections;

namespace UnityEngine
{
    /// <summary>Base of the game's scripts. Message methods (Awake, Start, Update, ...) are found by reflection.</summary>
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Internal.Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            IEnumerator routine = Internal.Messages.CallForEnumerator(this, methodName, value);
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Internal.Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Internal.Coroutines.Stop(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Internal.Coroutines.Stop(this, routine);
        }

        public void StopCoroutine(string methodName)
        {
            Internal.Coroutines.Stop(this, methodName);
        }

        public void StopAllCoroutines()
        {
            Internal.Coroutines.StopAll(this);
        }

        public void Invoke(string methodName, float time)
        {
            Internal.Invokes.Add(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Internal.Invokes.Add(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Internal.Invokes.Cancel(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Internal.Invokes.Cancel(this, methodName);
        }

        public bool IsInvoking()
        {
            return Internal.Invokes.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return Internal.Invokes.IsInvoking(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    /// <summary>A data asset; CreateInstance runs Awake/OnEnable like Unity.</summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(System.Type type)
        {
            ScriptableObject so = (ScriptableObject)System.Activator.CreateInstance(type, true);
            Internal.Messages.Call(so, "Awake");
            Internal.Messages.Call(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
