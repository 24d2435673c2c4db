// Stand-in for Unity's JsonUtility, WWW, Debug, Resources and audio (UnityEngine is not rebuilt): only the
// members that src/ and host/ call. There is no sound device: a mixer keeps its values and Play does nothing.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class WWW
    {
        readonly Task request;
        public string text { get; private set; } = "";
        public string error { get; private set; }
        // the frame that resumes a coroutine waiting on this request waits for the request to end
        internal void Wait() => request.Wait();

        public WWW(string url) => request = Get(url);

        async Task Get(string url)
        {
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                text = await client.GetStringAsync(url);
            }
            catch (Exception e) { error = e.Message; }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Resources
    {
        public static void UnloadUnusedAssets() { }
    }

    public class AudioSource : Behaviour
    {
        public void Play() { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
