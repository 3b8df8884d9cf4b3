/*
 * Keeps a static tally of live instances, keyed by the runtime type name, so each subclass is
 * counted on its own. The constructor adds one and the finalizer subtracts one, and both log the
 * new count.
 */
using UnityEngine;
using System.Collections.Generic;

public class CountInstance : MonoBehaviour
{
    static private Dictionary<string, int> instanceCount = new Dictionary<string, int>();

    public CountInstance()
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

    ~CountInstance()
    {
        string className = GetType().Name;
        lock (instanceCount)
        {
            // The key always exists here, because this object's constructor added it.
            instanceCount[className]--;
            Debug.Log(className + " destructor count = " + instanceCount[className]);
        }
    }
}
