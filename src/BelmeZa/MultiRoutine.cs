/*
 * Runs several coroutines side by side and returns one Coroutine that finishes only after every
 * started child has finished. Each child is wrapped in a callback coroutine that waits on it and
 * then removes the child's hash from a list it shares with the outer routine. The outer routine
 * checks that list once per frame until it is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa
{
    public static class MultiRoutine
    {
        public static Coroutine StartCoroutines(this MonoBehaviour instance, params IEnumerator[] args)
        {
            return instance.StartCoroutineAdvanced(InternalRoutine(instance, args));
        }

        static IEnumerator InternalRoutine(MonoBehaviour instance, params IEnumerator[] args)
        {
            // There is one entry per child, and Remove drops only one matching entry, so two
            // children with equal hashes add two entries and clear both.
            var routinesHash = new List<int>(args.Length);
            foreach (var e in args)
            {
                var hash = e.GetHashCode();
                routinesHash.Add(hash);
                instance.StartCoroutineAdvanced(MyRoutineCallback(hash, instance, e, routinesHash.Remove));
            }

            // With no arguments the list is empty, so the routine ends without yielding.
            while (routinesHash.Count > 0)
            {
                yield return null;
            }
        }

        static IEnumerator MyRoutineCallback(int value, MonoBehaviour instance, IEnumerator aRoutine, System.Func<int, bool> callOfTheDead)
        {
            yield return instance.StartCoroutineAdvanced(aRoutine);
            callOfTheDead(value);
        }

        public static Coroutine StartCoroutines(this MonoBehaviour instance, params Coroutine[] args)
        {
            return instance.StartCoroutineAdvanced(InternalRoutine(instance, args));
        }

        static IEnumerator InternalRoutine(MonoBehaviour instance, params Coroutine[] args)
        {
            var routinesHash = new List<int>(args.Length);
            foreach (var e in args)
            {
                // Null handles are skipped and never waited on.
                if (e != null)
                {
                    var hash = e.GetHashCode();
                    routinesHash.Add(hash);
                    instance.StartCoroutineAdvanced(MyRoutineCallback(hash, e, routinesHash.Remove));
                }
            }

            while (routinesHash.Count > 0)
            {
                yield return null;
            }
        }

        static IEnumerator MyRoutineCallback(int value, Coroutine aRoutine, System.Func<int, bool> callOfTheDead)
        {
            yield return aRoutine;
            callOfTheDead(value);
        }
    }
}
