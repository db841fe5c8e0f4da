/*
 * Wraps calls to the backend REST service. The constructor reads the base address and API key from
 * appsettings. CallService then sends one GET, PUT, POST or DELETE synchronously and records the
 * outcome in Results. GET fills resultstatus and, on success, daten with the raw response body;
 * the other verbs fill only resultstatuscode, so callers must read the field that matches the verb
 * they used.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;

namespace App.Helper
{
    public class HttpClientHelper
    {
        public HttpResponseMessage ResponsTask;
        public HttpResponseMessage ResponsResult;
        public DataStore<Object> Results = new DataStore<Object>();
        private string apikey = "";
        public string BaseAPI = "";
        private string uri = "";

        public HttpClientHelper()
        {
            ParameterHelper P = new ParameterHelper();
            // Read once per instance; if the API setting is missing, new Uri in CallService
            // receives null and throws.
            uri = P.GetParameter("API");

            apikey = P.GetParameter("ApiKey");
        }

        /// <summary>
        /// Aufruf des Dienstes
        /// </summary>
        /// <param name="api">Angesprochene API</param>
        /// <param name="key">
        /// Der Schlüssel, der an die API angehängt wird.
        /// </param>
        /// <param name="fnkt">
        /// Der Aufzurufende Fnkt.
        /// Folgende Stehen zur verfügung
        /// POST, PUT, GET, DELETE
        /// </param> 
        /// <param name="daten">
        /// Die Daten.
        /// Das mitgelieferte Object. 
        /// Es wird eine Inputklasse erwartet.
        /// </param> 
        public void CallService (string api, string key, string fnkt, Object daten)
        {

            using HttpClient client = new HttpClient();
            // A new client is created per call and disposed when the method ends; relative paths
            // resolve against this base, so it needs a trailing slash to keep its last segment.
            client.BaseAddress = new Uri(uri);
            // Every request carries the key in an ApiKey header.
            client.DefaultRequestHeaders.Add("ApiKey", apikey);

            // A verb other than these four sends nothing and leaves Results unchanged.
            switch (fnkt)
            {
                case "GET":
                    if (key != "")
                        api = api + "/" + key;
                   
                    var responseTask = client.GetAsync(api);
                    // Blocks until the response arrives; a transport failure surfaces here as an
                    // exception rather than as a false resultstatus.
                    responseTask.Wait();

                    HttpResponseMessage result = responseTask.Result;

                    Results.resultstatus = responseTask.IsCompletedSuccessfully && result.IsSuccessStatusCode;

                    if (result.IsSuccessStatusCode)
                    {
                        var readTask = result.Content.ReadAsStringAsync();
                        readTask.Wait();
                        Results.daten = readTask.Result;
                    }
                    break;
                case "PUT":
                    if (key != "")
                        api = api + "/" + key;
                    HttpResponseMessage resultput = client.PutAsJsonAsync(api, daten).Result;
                    // Stores the enum name, e.g. "OK" for 200 or "NotFound" for 404, which the
                    // controllers compare against "OK".
                    Results.resultstatuscode = resultput.StatusCode.ToString();
                    break;
                case "POST":
                    // POST ignores key and always targets the bare api path.
                    HttpResponseMessage resultpost = client.PostAsJsonAsync(api, daten).Result;
                    Results.resultstatuscode = resultpost.StatusCode.ToString();

                    break;
                case "DELETE":
                    if (key != "")
                        api = api + "/" + key;
                    HttpResponseMessage resultd = client.DeleteAsync(api).Result;
                    Results.resultstatuscode = resultd.StatusCode.ToString();
                    break;
            }

        }

        /// <summary>
        /// Holds the outcome of the latest CallService; fields that verb does not touch keep the
        /// values of an earlier call on the same instance.
        /// </summary>
        public class DataStore<T>
        {
            public string daten { get; set; }
            public bool resultstatus { get; set; }
            public string resultstatuscode { get; set; }
        }
    }
}
