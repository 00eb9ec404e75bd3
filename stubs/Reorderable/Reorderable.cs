// Stand-in for the reorderable-list inspector package: a serializable list type and its drawing attribute.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Draws a ReorderableArray as a list whose items can be dragged into a new order.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReorderableAttribute : PropertyAttribute
{
}

/// <summary>A serializable list, as the inspector's reorderable list edits it.</summary>
[Serializable]
public class ReorderableArray<T> : IList<T>
{
    [SerializeField]
    private List<T> array = new List<T>();

    public T this[int index]
    {
        get => array[index];
        set => array[index] = value;
    }

    public int Length => array.Count;
    public int Count => array.Count;
    public bool IsReadOnly => false;

    public void Add(T item) => array.Add(item);
    public void Insert(int index, T item) => array.Insert(index, item);
    public bool Remove(T item) => array.Remove(item);
    public void RemoveAt(int index) => array.RemoveAt(index);
    public void Clear() => array.Clear();
    public bool Contains(T item) => array.Contains(item);
    public int IndexOf(T item) => array.IndexOf(item);
    public void CopyTo(T[] target, int index) => array.CopyTo(target, index);
    public IEnumerator<T> GetEnumerator() => array.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();
}
