/*
 * Adds a Merge extension for non-generic dictionaries that copies one dictionary's entries into
 * another.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;



public static class Extensions
{
    /// <summary>
    /// Merges two dictionaries
    /// </summary>
    public static void Merge(this IDictionary target, IDictionary addHash)
    {
        // Nothing is copied when addHash is null or when target Equals addHash, such as being the
        // same instance; otherwise each key overwrites or adds.
        if(addHash == null || target.Equals(addHash))
        {
            return;
        }

        foreach(var key in addHash.Keys)
        {
            target[key] = addHash[key];
        }
    }
}
