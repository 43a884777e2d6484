/*
 * The project's JSON deserializer (on Newtonsoft.Json), created with the default settings of
 * JsonHelper.
 */
using System.IO;
using Newtonsoft.Json;

namespace RenraVo.SimpleUi.Util
{
    public class JSONReader
    {
        private readonly JsonSerializerSettings settings;

        public JSONReader(JsonSerializerSettings settings)
        {
            this.settings = settings;
        }

        public T Read<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public T Read<T>(TextReader reader)
        {
            using (var jsonReader = new JsonTextReader(reader)) {
                return JsonSerializer.Create(settings).Deserialize<T>(jsonReader);
            }
        }
    }
}
