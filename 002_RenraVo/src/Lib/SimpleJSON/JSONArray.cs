/*
 * A JSON array: child nodes by position. Keys are ignored, so Add(key, item) appends.
 */
using System.Collections.Generic;
using System.IO;

namespace Lib.SimpleJSON
{
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex] {
            get {
                if (aIndex < 0 || aIndex >= m_List.Count)
                    return new JSONLazyCreator(this);
                return m_List[aIndex];
            }
            set {
                if (aIndex < 0 || aIndex >= m_List.Count)
                    m_List.Add(value);
                else
                    m_List[aIndex] = value;
            }
        }

        public override JSONNode this[string aKey] {
            get { return new JSONLazyCreator(this); }
            set { m_List.Add(value); }
        }

        public override int Count {
            get { return m_List.Count; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            m_List.Add(aItem);
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_List.Count)
                return null;
            JSONNode tmp = m_List[aIndex];
            m_List.RemoveAt(aIndex);
            return tmp;
        }

        public override JSONNode Remove(JSONNode aNode)
        {
            m_List.Remove(aNode);
            return aNode;
        }

        public override IEnumerable<JSONNode> Children {
            get { return m_List; }
        }

        public override string ToString()
        {
            return "[" + string.Join(", ", m_List.ConvertAll(n => n.ToString())) + "]";
        }

        public override string ToString(string aPrefix)
        {
            string result = "[ ";
            for (int i = 0; i < m_List.Count; i++) {
                if (i > 0)
                    result += ", ";
                result += "\n" + aPrefix + "   " + m_List[i].ToString(aPrefix + "   ");
            }
            return result + "\n" + aPrefix + "]";
        }

        public override string ToJSON(int prefix)
        {
            string s = new string(' ', (prefix + 1) * 2);
            string result = "[ ";
            for (int i = 0; i < m_List.Count; i++) {
                if (i > 0)
                    result += ", ";
                result += "\n" + s + m_List[i].ToJSON(prefix + 1);
            }
            return result + "\n" + s + "]";
        }

        public override void Serialize(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONBinaryTag.Array);
            aWriter.Write(m_List.Count);
            foreach (var node in m_List)
                node.Serialize(aWriter);
        }
    }
}
