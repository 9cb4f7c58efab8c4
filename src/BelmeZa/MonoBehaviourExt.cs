using System.Collections;
using UnityEngine;

namespace BelmeZa
{
    /// <summary>
    /// A coroutine that keeps the last value of type T that its routine yielded.
    /// </summary>
    public class Coroutine<T>
    {
        public Coroutine coroutine { get; internal set; }

        public T Value { get; private set; }

        /// <summary>
        /// A yielded T is kept and the routine goes on at once; every other yield passes to the
        /// engine.
        /// </summary>
        internal IEnumerator Run(IEnumerator aRoutine)
        {
            while (aRoutine.MoveNext())
            {
                if (aRoutine.Current is T)
                {
                    Value = (T)aRoutine.Current;
                }
                else
                {
                    yield return aRoutine.Current;
                }
            }
        }
    }

    public static class MonoBehaviourExt
    {
        public static Coroutine StartCoroutineAdvanced(this MonoBehaviour instance, IEnumerator routine)
        {
            return instance.StartCoroutine(routine);
        }

        public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour instance, IEnumerator routine)
        {
            Coroutine<T> result = new Coroutine<T>();
            result.coroutine = instance.StartCoroutine(result.Run(routine));
            return result;
        }
    }
}
