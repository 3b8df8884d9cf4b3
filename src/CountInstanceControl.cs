/*
 * Keeps the same live-instance tally as CountInstance, but for classes deriving from Control. It
 * uses its own static dictionary, which maps each runtime type name to constructions minus
 * finalizations and logs every change.
 */
using UnityEngine;
using Evrerel.Interface;
using System.Collections.Generic;

public class CountInstanceControl : Control
{
    static private Dictionary<string, int> instanceCount = new Dictionary<string, int>();

    public CountInstanceControl()
    {
        string className = GetType().Name;
        // The finalizer thread changes the same tallies, so both sides lock them.
        lock (instanceCount)
        {
            if (!instanceCount.ContainsKey(className))
            {
                instanceCount[className] = 0;
            }
            instanceCount[className]++;
            Debug.Log(className + " constructor count = " + instanceCount[className]);
        }
    }

    ~CountInstanceControl()
    {
        string className = GetType().Name;
        lock (instanceCount)
        {
            // Counts drop only when the garbage collector finalizes an object, so a logged count
            // can stay above the number of objects still referenced.
            instanceCount[className]--;
            Debug.Log(className + " destructor count = " + instanceCount[className]);
        }
    }
}
