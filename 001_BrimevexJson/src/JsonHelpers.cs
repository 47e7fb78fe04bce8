/*
 * Deserializes a JSON value of type T with Newtonsoft.Json from a stream or byte array; neither
 * method awaits anything, so both run synchronously.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Brimevex.Json
{
    public static class JsonHelpers
    {
        public static async Task<T> JsonDeserializeAsync<T>(Stream stream)
        {
            // Rewinds first, so the stream must be seekable and is always read from its start.
            stream.Position = 0;
            // Text after the first complete JSON value is ignored rather than rejected.
            JsonSerializer serializer = new JsonSerializer() { CheckAdditionalContent = false };
            JsonTextReader jsonReader = new JsonTextReader(new StreamReader(stream));
            return serializer.Deserialize<T>(jsonReader);
        }
        public static async Task<T> JsonDeserializeAsync<T>(byte[] data)
        {
            JsonSerializer serializer = new JsonSerializer() { CheckAdditionalContent = false };
            JsonTextReader jsonReader = new JsonTextReader(new StreamReader(new MemoryStream(data), Encoding.UTF8));
            return serializer.Deserialize<T>(jsonReader);
        }
    }
}
