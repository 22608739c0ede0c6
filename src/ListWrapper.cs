/*
 * A serializable list of id strings; Add keeps duplicates, and Remove drops only the first match.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ListWrapper
{
    public List<string> l = new List<string>();

    public bool Contains(string id)
    {
        return l.Contains(id);
    }

    public void Add(string id)
    {
        l.Add(id);
    }

    public void Remove(string id)
    {
        l.Remove(id);
    }
}
