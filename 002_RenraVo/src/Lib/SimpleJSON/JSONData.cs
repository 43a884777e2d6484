/*
 * A JSON value. Strings are written quoted and escaped; numbers, true, false and null keep
 * their literal text.
 */
using System.IO;

namespace Lib.SimpleJSON
{
    public class JSONData : JSONNode
    {
        private readonly string m_Data;
        private readonly bool m_IsString;

        public JSONData(string aData, bool isString = true)
        {
            m_Data = aData;
            m_IsString = isString;
        }

        public override string ToString()
        {
            return m_IsString ? "\"" + Escape(m_Data) + "\"" : m_Data;
        }

        public override void Serialize(BinaryWriter aWriter)
        {
            aWriter.Write((byte)JSONBinaryTag.Value);
            aWriter.Write(m_Data);
        }
    }
}
