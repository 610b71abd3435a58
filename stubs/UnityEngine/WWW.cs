// Stand-in for the Unity engine's WWW: a real HTTP GET, started by the constructor and handed to the framework's
// HTTP client. A coroutine that yields it resumes once it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;

        public WWW(string url)
        {
            Task.Run(() => Get(url));
        }

        public byte[] bytes { get; private set; }

        public string text
        {
            get { return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes); }
        }

        public string error { get; private set; }

        public float progress { get; private set; }

        public bool isDone
        {
            get { return done; }
        }

        async Task Get(string url)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    long? length = response.Content.Headers.ContentLength;
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    using (MemoryStream received = new MemoryStream())
                    {
                        byte[] buffer = new byte[8192];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            received.Write(buffer, 0, read);
                            if (length > 0)
                            {
                                progress = (float)received.Length / length.Value;
                            }
                        }
                        bytes = received.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            progress = 1.0f;
            done = true;
        }
    }
}
