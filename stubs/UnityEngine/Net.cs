// Stand-in for Unity's WWW and Ping (UnityEngine): a real HTTP GET and a real ping, finished in the background.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        // One connection per server: requests to one server go out in the order the game makes them.
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { MaxConnectionsPerServer = 1 }) { Timeout = TimeSpan.FromSeconds(30) };

        readonly Task<HttpResponseMessage> request;
        byte[] data;
        string failure;
        bool finished;
        // As Unity's: never done in the frame that made the request.
        readonly int madeInFrame = Time.frameCount;

        public string url { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            try
            {
                request = client.GetAsync(url);
            }
            catch (Exception e)
            {
                request = Task.FromException<HttpResponseMessage>(e);
            }
        }

        void Finish()
        {
            if (finished || !request.IsCompleted || Time.frameCount == madeInFrame) return;
            finished = true;
            if (request.IsFaulted || request.IsCanceled)
            {
                failure = request.Exception != null ? request.Exception.GetBaseException().Message : "Request timed out";
                data = new byte[0];
                return;
            }
            HttpResponseMessage response = request.Result;
            data = response.Content.ReadAsByteArrayAsync().Result;
            if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
        }

        public bool isDone { get { Finish(); return finished; } }

        // Frames run faster than the clock here, so a coroutine waiting on a request holds its
        // frame until the answer comes (at most ms): the answer arrives a frame after the request.
        internal bool WaitDone(int ms)
        {
            try { request.Wait(ms); } catch (AggregateException) { }
            return isDone;
        }
        public string error { get { Finish(); return failure; } }
        public byte[] bytes { get { Finish(); return data ?? new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture { get { return Texture2D.FromBytes(bytes); } }
        public float progress { get { return isDone ? 1f : 0f; } }

        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }

        public void Dispose() { }
    }

    // As Unity's: time is -1 until an answer comes; a host that does not answer leaves it undone.
    public sealed class Ping
    {
        readonly Task<System.Net.NetworkInformation.PingReply> reply;

        public string ip { get; private set; }

        public Ping(string address)
        {
            ip = address;
            reply = new System.Net.NetworkInformation.Ping().SendPingAsync(address, 1000);
        }

        // Polled once a frame; each poll gives the answer a moment of real time to come.
        public bool isDone
        {
            get
            {
                try { reply.Wait(50); } catch (AggregateException) { }
                return reply.IsCompleted && !reply.IsFaulted && reply.Result.Status == System.Net.NetworkInformation.IPStatus.Success;
            }
        }

        public int time { get { return isDone ? (int)reply.Result.RoundtripTime : -1; } }
    }
}
