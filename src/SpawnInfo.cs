using UnityEngine;
using System;

// Spawn a prefab with a priority
[System.Serializable]
public class SpawnInfo
{
    public GameObject prefab        = null;
    public float      priority      = 0.0f;


    // Select an item based on priority in a given total range
    public static GameObject Select(SpawnInfo[] spawnList)
    {
        // Sum the range
        float totalSpawnWeight = 0.0f;
        // Total weight; e.g. priorities 1 and 3 give 4, so a target of 2.5 picks the second entry.
        for (int i=0; i<spawnList.Length; i++)
            totalSpawnWeight += spawnList[i].priority;

        // Pick a random number somewhere in the range
        float target = UnityEngine.Random.Range(0.0f, totalSpawnWeight);

        // Pick that item, by iterating until we pass the value
        totalSpawnWeight = 0.0f;

        for (int j=0; j<spawnList.Length; j++)
        {
            totalSpawnWeight += spawnList[j].priority;
            // Entries with zero priority are picked only when the target lands exactly on the
            // running total.
            if (target <= totalSpawnWeight)
                return spawnList[j].prefab;
        }   // For looking for the result

        // Shouldn't happen
        Debug.LogError("SpawnInfo couldn't select anything");
        // Reached for an empty list; callers then use the null prefab.
        return null;
    }   // Select

}   // class
