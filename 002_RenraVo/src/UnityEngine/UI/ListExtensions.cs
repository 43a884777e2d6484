/*
 * Extension methods that give a List LinkedList-style calls at either end; getFirst and getLast
 * wrap the end element in a new node that belongs to no LinkedList, or return null when the list
 * is empty.
 */
using System.Collections.Generic;

namespace UnityEngine.UI {
internal static class ListExtensions {
	internal static LinkedListNode<T> getFirst<T>(this List<T> list) {
		if (list.Count == 0) {
			return null;
		}
		return new LinkedListNode<T>(list[0]);
	}
	
	internal static LinkedListNode<T> getLast<T>(this List<T> list) {
		if (list.Count == 0) {
			return null;
		}
		return new LinkedListNode<T>(list[list.Count-1]);
	}
	
	internal static void AddFirst<T>(this List<T> list, T item)
    {
		list.Insert(0, item);
    }
	internal static void AddLast<T>(this List<T> list, T item)
    {
		list.Add(item);
    }
	
	internal static void RemoveFirst<T>(this List<T> list)
    {
		list.RemoveAt(0);
    }
	internal static void RemoveLast<T>(this List<T> list)
    {
		list.RemoveAt(list.Count-1);
    }
}}
