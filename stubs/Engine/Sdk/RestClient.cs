// Stand-in for Proyecto26 RestClient and the RSG promise: sends the request for real with HttpClient within the call,
// then settles the promise on the next EngineLoop.Frame, so Then/Catch callbacks run on the game's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using UnityEngine;

namespace RSG
{
    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Catch(Action<Exception> onRejected);
    }

    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);
        IPromise<T> Catch(Action<Exception> onRejected);
    }

    public class Promise<T> : IPromise<T>, IPromise
    {
        T value;
        Exception error;
        bool settled;
        readonly List<Action> waiting = new List<Action>();

        /// <summary>
        /// A second Resolve or Reject on the same promise is not checked and runs the settle step
        /// again, whereas RSG's Promise throws when an already settled promise is settled again.
        /// </summary>
        public void Resolve(T v) { value = v; Settle(); }
        public void Reject(Exception e) { error = e; Settle(); }

        void Settle()
        {
            settled = true;
            // A rejection nobody handles is printed instead of lost.
            if (error != null && waiting.Count == 0) Debug.LogError("Unhandled promise rejection: " + error);
            foreach (var a in waiting) a();
            waiting.Clear();
        }

        Promise<T> Chain(Action<Promise<T>> step)
        {
            var next = new Promise<T>();
            Action run = () => { try { step(next); } catch (Exception e) { next.Reject(e); } };
            if (settled) run(); else waiting.Add(run);
            return next;
        }

        public IPromise Then(Action<T> onResolved) =>
            Chain(n => { if (error != null) n.Reject(error); else { onResolved(value); n.Resolve(value); } });

        IPromise IPromise.Then(Action onResolved) => Then(_ => onResolved());

        public IPromise<T> Catch(Action<Exception> onRejected) =>
            Chain(n => { if (error != null) onRejected(error); n.Resolve(value); });

        IPromise IPromise.Catch(Action<Exception> onRejected) => (Promise<T>)Catch(onRejected);
    }
}

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri;
        public string Method;
        public Dictionary<string, string> Headers;
        public object Body;
    }

    public class ResponseHelper
    {
        public long StatusCode;
        public string Text;
        public byte[] Data;
    }

    public class RequestException : Exception
    {
        public long StatusCode;
        public string Response;

        public RequestException(string message, long statusCode, string response) : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    public static class RestClient
    {
        static readonly HttpClient http = new HttpClient();

        public static RSG.IPromise<ResponseHelper> Get(RequestHelper r) { r.Method = "GET"; return Request(r); }
        public static RSG.IPromise<ResponseHelper> Post(RequestHelper r) { r.Method = "POST"; return Request(r); }
        public static RSG.IPromise<ResponseHelper> Put(RequestHelper r) { r.Method = "PUT"; return Request(r); }
        public static RSG.IPromise<ResponseHelper> Delete(RequestHelper r) { r.Method = "DELETE"; return Request(r); }

        public static RSG.IPromise<ResponseHelper> Request(RequestHelper r)
        {
            var promise = new RSG.Promise<ResponseHelper>();
            Action settle;
            try
            {
                var msg = new HttpRequestMessage(new HttpMethod(r.Method ?? "GET"), r.Uri);
                if (r.Headers != null)
                    foreach (var h in r.Headers) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (r.Body != null && msg.Method != HttpMethod.Get)
                    msg.Content = new StringContent(JsonUtility.ToJson(r.Body), Encoding.UTF8, "application/json");
                using (var res = http.Send(msg))
                {
                    var data = new MemoryStream();
                    res.Content.ReadAsStream().CopyTo(data);
                    var response = new ResponseHelper { StatusCode = (long)res.StatusCode, Data = data.ToArray() };
                    response.Text = Encoding.UTF8.GetString(response.Data);
                    if (response.StatusCode >= 400)
                        settle = () => promise.Reject(new RequestException("HTTP/1.1 " + response.StatusCode, response.StatusCode, response.Text));
                    else
                        settle = () => promise.Resolve(response);
                }
            }
            catch (Exception e)
            {
                settle = () => promise.Reject(new RequestException(e.Message, 0, null));
            }
            EngineLoop.Post(settle);
            return promise;
        }
    }
}
