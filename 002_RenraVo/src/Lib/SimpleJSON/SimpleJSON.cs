/*
 * Keeps a JSON object as a dictionary of keys to child nodes, read and written by key or by
 * position. It renders the object as compact text, indented text or pretty JSON, or writes it as
 * binary. The static JSON class only hands parsing on to JSONNode.Parse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Lib.SimpleJSON
{
	public class JSONClass : JSONNode, IEnumerable 
	{
		private System.Collections.Generic.Dictionary<string, JSONNode> m_Dict = new System.Collections.Generic.Dictionary<string, JSONNode>();

		public JSONClass() { }

		/// <summary>
		/// Reading a missing key doesn't add it or return null: the getter returns a
		/// JSONLazyCreator bound to this object and key. The setter adds a new key or replaces an
		/// existing one.
		/// </summary>
		public override JSONNode this[string aKey] {
			get {
				if (m_Dict.ContainsKey(aKey))
					return m_Dict[aKey];
				else
					return new JSONLazyCreator(this, aKey);
			}
			set {
				if (m_Dict.ContainsKey(aKey))
					m_Dict[aKey] = value;
				else
					m_Dict.Add(aKey, value);
			}
		}

		/// <summary>
		/// Positions follow the dictionary's enumeration order through ElementAt, which walks the
		/// entries. An out-of-range index reads as null, and a write to it is ignored.
		/// </summary>
		public override JSONNode this[int aIndex] { 
			get {
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return null;
				return m_Dict.ElementAt(aIndex).Value;
			}
			set {
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return;
				string key = m_Dict.ElementAt(aIndex).Key;
				m_Dict[key] = value;
			}
		}

		public override int Count {
			get { return m_Dict.Count; }
		}

		public override void Add(string aKey, JSONNode aItem) {
			// A null or empty key stores the item under a fresh GUID string, so it never
			// overwrites an existing entry.
			if (!string.IsNullOrEmpty(aKey))
			{
				if (m_Dict.ContainsKey(aKey))
					m_Dict[aKey] = aItem;
				else
					m_Dict.Add(aKey, aItem);
			}
			else
				m_Dict.Add(System.Guid.NewGuid().ToString(), aItem);
		}

		public override JSONNode Remove(string aKey) 
		{
			if (!m_Dict.ContainsKey(aKey))
				return null;
			JSONNode tmp = m_Dict[aKey];
			m_Dict.Remove(aKey);
			return tmp;
		}

		public override JSONNode Remove(int aIndex) 
		{
			if (aIndex < 0 || aIndex >= m_Dict.Count)
				return null;
			var item = m_Dict.ElementAt(aIndex);
			m_Dict.Remove(item.Key);
			return item.Value;
		}

		public override JSONNode Remove(JSONNode aNode) 
		{
			try
			{
				// Takes the first entry whose value compares equal to aNode with ==. When nothing
				// matches, First throws and the catch turns that into a null result.
				var item = m_Dict.Where(k => k.Value == aNode).First();
				m_Dict.Remove(item.Key);
				return aNode;
			}
			catch
			{
				return null;
			}
		}

		public override IEnumerable<JSONNode> Children
		{
			get {
				foreach(KeyValuePair<string, JSONNode> N in m_Dict)
					yield return N.Value;
			}
		}

		public IEnumerator GetEnumerator() { 
			foreach(KeyValuePair<string, JSONNode> N in m_Dict)
				yield return N; 
		}

		public override string ToString()
		{
			string result = "{";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
			{
				// A separator goes only before the second and later entries. After "{" the string
				// has length 1, and it is longer than 2 only once an entry has been written.
				if (result.Length > 2)
					result += ", ";
				result += "\"" + Escape(N.Key)+"\":"+N.Value.ToString();
			}
			result += "}";
			return result;
		}

		public override string ToString(string aPrefix)
		{
			string result = "{ ";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
			{
				if (result.Length > 3)
					result += ", ";
				result += "\n" + aPrefix + "   ";
				result += "\"" + Escape(N.Key) + "\" : " + N.Value.ToString(aPrefix + "   ");
			}
			result += "\n" + aPrefix + "}";
			return result;
		}

		public override string ToJSON(int prefix)
		{
			// Indent is two spaces per level plus one. Prefix 0 gives 2 spaces, and nested values
			// get prefix + 1, which gives 4.
			string s = new string(' ', (prefix + 1) * 2);
			string result = "{ ";
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
			{
				if (result.Length > 3)
					result += ", ";
				result += "\n" + s;
				result += string.Format("\"{0}\": {1}", Escape(N.Key), N.Value.ToJSON(prefix + 1));
			}
			result += "\n" + s + "}";
			return result;
		}

		public override void Serialize (System.IO.BinaryWriter aWriter)
		{
			// Layout is the Class tag byte, then the entry count, then each key string followed by
			// that value's own serialization.
			aWriter.Write((byte)JSONBinaryTag.Class);
			aWriter.Write(m_Dict.Count);
			foreach (string K in m_Dict.Keys)
			{
				aWriter.Write(K);
				m_Dict[K].Serialize(aWriter);
			}
		}
	}

	// End of JSONClass

	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return JSONNode.Parse(aJSON);
		}
	}
	// End of JSON
}
