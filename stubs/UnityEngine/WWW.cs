// Stand-in for the engine's web requests WWW and WWWForm: real HTTP through HttpWebRequest on a background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWWForm
    {
        List<string> fields = new List<string>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? string.Empty));
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.ToArray())); }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool done;
        volatile HttpWebRequest request;
        string err;
        byte[] body = new byte[0];

        public WWW(string url) : this(url, null)
        {
        }

        // GET, or POST of the form as application/x-www-form-urlencoded.
        public WWW(string url, WWWForm form)
        {
            byte[] post = form == null ? null : form.data;
            ThreadPool.QueueUserWorkItem(delegate { Run(url, post); });
        }

        void Run(string url, byte[] post)
        {
            try
            {
                // As an HttpWebRequest this goes through WebRequest.DefaultWebProxy, which
                // GameTests points at their own listener; Unity's WWW uses the engine's native
                // networking and does not read that setting.
                request = (HttpWebRequest)WebRequest.Create(url);
                if (post != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (Stream s = request.GetRequestStream())
                        s.Write(post, 0, post.Length);
                }
                using (WebResponse r = request.GetResponse())
                    body = Read(r);
            }
            catch (WebException e)
            {
                HttpWebResponse r = e.Response as HttpWebResponse;
                err = r == null ? e.Message : (int)r.StatusCode + " " + r.StatusDescription;
                if (r != null)
                    using (r)
                        body = Read(r);
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            done = true;
        }

        static byte[] Read(WebResponse r)
        {
            MemoryStream m = new MemoryStream();
            using (Stream s = r.GetResponseStream())
                s.CopyTo(m);
            return m.ToArray();
        }

        public bool isDone
        {
            get { return done; }
        }

        public string error
        {
            get { return done ? err : null; }
        }

        public string text
        {
            get { return done ? Encoding.UTF8.GetString(body) : string.Empty; }
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }

        public void Dispose()
        {
            HttpWebRequest r = request;
            if (r != null && !done)
                r.Abort();
        }
    }
}
