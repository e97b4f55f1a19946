/*
 * Reads and writes objects as JSON files with Newtonsoft.Json.
 */
using System.IO;
using Newtonsoft.Json;

namespace FirmwareUpdateTool
{
    public static class SmartConfigure
    {
        public static T deserializ<T>(string configure_file)
        {
            // Reads the whole file into one string before parsing; a missing file throws rather
            // than returning a default.
            using (StreamReader reader = new StreamReader(configure_file))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }

        public static bool serialize<T>(string configure_file, T t)
        {
            bool result = false;
            // Overwrites any existing file; the result is only ever true, since failures throw
            // instead.
            using (StreamWriter writer = new StreamWriter(configure_file))
            {
                string json = JsonConvert.SerializeObject(t);
                writer.Write(json);
                result = true;
            }
            return result;
        }
    }
}
