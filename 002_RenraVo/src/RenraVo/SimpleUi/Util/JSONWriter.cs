/*
 * The project's JSON serializer (on Newtonsoft.Json), created with the default settings of
 * JsonHelper.
 */
using System.IO;
using Newtonsoft.Json;

namespace RenraVo.SimpleUi.Util
{
    public class JSONWriter
    {
        private readonly JsonSerializerSettings settings;

        public JSONWriter(JsonSerializerSettings settings)
        {
            this.settings = settings;
        }

        public string Write(object value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        public void Write(object value, TextWriter writer)
        {
            JsonSerializer.Create(settings).Serialize(writer, value);
        }
    }
}
