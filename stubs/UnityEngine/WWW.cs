// Stand-in for Unity's legacy WWW and WWWForm: the form's fields are posted for real, url-encoded, with
// HttpClient; a coroutine that yields the WWW resumes when the answer (or the failure) has come. No GET,
// no binary fields, no headers, no download progress.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<HttpResponseMessage> request;

        public WWW(string url, WWWForm form) => request = client.PostAsync(url, new FormUrlEncodedContent(form.fields));

        public override bool keepWaiting => !request.IsCompleted;

        /// <summary>Null while waiting and on success; else what went wrong.</summary>
        public string error =>
            !request.IsCompleted ? null
            : !request.IsCompletedSuccessfully ? request.Exception?.GetBaseException().Message ?? "cancelled"
            : request.Result.IsSuccessStatusCode ? null
            : (int)request.Result.StatusCode + " " + request.Result.ReasonPhrase;

        public string text => request.IsCompletedSuccessfully ? request.Result.Content.ReadAsStringAsync().Result : "";
    }
}
