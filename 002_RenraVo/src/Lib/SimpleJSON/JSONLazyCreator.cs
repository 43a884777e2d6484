/*
 * Stands for a child that does not exist yet. Writing into it creates a JSONClass (by key) or
 * JSONArray (by index) and adds that to the parent under the remembered key.
 */
namespace Lib.SimpleJSON
{
    public class JSONLazyCreator : JSONNode
    {
        private JSONNode m_Node;
        private readonly string m_Key;

        public JSONLazyCreator(JSONNode aNode)
        {
            m_Node = aNode;
        }

        public JSONLazyCreator(JSONNode aNode, string aKey)
        {
            m_Node = aNode;
            m_Key = aKey;
        }

        private T set<T>(T aVal) where T : JSONNode
        {
            if (m_Node != null) {
                m_Node.Add(m_Key, aVal);
                m_Node = null;
            }
            return aVal;
        }

        public override JSONNode this[string aKey] {
            get { return new JSONLazyCreator(this, aKey); }
            set { set(new JSONClass()).Add(aKey, value); }
        }

        public override JSONNode this[int aIndex] {
            get { return new JSONLazyCreator(this); }
            set { set(new JSONArray()).Add(null, value); }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            if (aKey == null) set(new JSONArray()).Add(null, aItem);
            else set(new JSONClass()).Add(aKey, aItem);
        }

        public override string ToString()
        {
            return "";
        }
    }
}
