using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;

using System;

namespace MELDARA.Common
{
    /// <summary>
    /// This is a base class that implements a WebApi generic server. This is not specific to any
    /// data structure. In addition, it implements methods for Get, Put, Post, and Delete.
    /// This class can be implemented for a Device or anything else that needs access to a webapi.
    /// <example>
    /// public class MyDevices : WebApi
    /// </example>
    /// </summary>
    public class WebApi
    {
        /// <summary>
        /// _apiBaseUrl is the base address of the api
        /// </summary>
        public string _apiBaseUrl;

        /// <summary>
        /// Handles the size of response expected to retrive.
        /// </summary>
        public int responseBufferSize = 999999999;

        /// <summary>
        /// DownloadPDF will download an asset file via the api's byte[]
        /// </summary>
        /// <param name="apiRoute"><see cref="string"/>(route for download)</param>
        /// <returns><see cref="DownloadPDF"/>(Byte[] representing a pdf)</returns>
        public byte[] DownloadPDF(string apiRoute)
        {
            // The route is appended directly to _apiBaseUrl, so exactly one of the two needs the
            // separating slash.
            using (WebClient client = new WebClient())
            {
                //Setup the URI and download the file
                Uri uri = new Uri(_apiBaseUrl + apiRoute);
                return (client.DownloadData(uri));
            }
        }

        /// <summary>
        /// GetJsonString makes a generic Get call returning a string instead of a type.
        /// </summary>
        /// <param name="apiRoute"><see cref="string"/>(get)</param>
        /// <returns><see cref="GetJsonString"/>(a string)</returns>
        public string GetJsonString(string apiRoute)
        {
            // Each call creates and disposes its own HttpClient. .Result blocks until the request
            // finishes.
            using (var httpClient = new HttpClient())
            {
                //set the api base url.
                httpClient.BaseAddress = new Uri(_apiBaseUrl);

                //increase the buffer size
                httpClient.MaxResponseContentBufferSize = responseBufferSize;

                //get a response and send it back as a string...
                try
                {
                    // Any failure, including a network error or a non-success status, returns an
                    // empty string instead of throwing.
                    var response = httpClient.GetAsync(apiRoute).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        return response.Content.ReadAsStringAsync().Result;
                    }
                }
                catch
                {

                }
                return "";
            }
        }

        /// <summary>
        /// GetListAysnc is a generic Get call that returns a IList of Type.
        /// The api may return an object{ result, data }; the records in data are returned,
        /// or null when data holds no values. Otherwise the whole response is read as a list.
        /// </summary>
        /// <typeparam name="T"><see cref="Type"/>(type of the records)</typeparam>
        /// <param name="apiRoute"><see cref="string"/>(route for get)</param>
        /// <returns><see cref="IList{T}"/>(IList of passed object type)</returns>
        public IList<T> GetListAysnc<T>(string apiRoute)
        {
            // Gzip and deflate response bodies are decompressed before they are parsed.
            HttpClientHandler handler = new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
            };

            IList<T> list = null;
            using (var httpClient = new HttpClient(handler))
            {
                //set the api base url.
                httpClient.BaseAddress = new Uri(_apiBaseUrl);

                //increase the buffer size
                httpClient.MaxResponseContentBufferSize = responseBufferSize;

                //get a response and send it back as a string...
                HttpResponseMessage response = httpClient.GetAsync(apiRoute).Result;
                // On a non-success status, the method returns null.
                if (response.IsSuccessStatusCode)
                {
                    string s = response.Content.ReadAsStringAsync().Result;

                    //assume we are returning an object{result, data}
                    try
                    {
                        // If the body is not a JSON object, for example a bare array, Parse
                        // throws. The catch then reads the whole body as a list. Errors from the
                        // HTTP call itself are not caught.
                        if (JObject.Parse(s)["data"] != null)
                        {
                            var jobj = JObject.Parse(s);

                            if (jobj["data"].HasValues)
                            {
                                list = JsonConvert.DeserializeObject<List<T>>(jobj["data"].ToString());
                            }
                            else
                            {
                                // A data field that is present but empty yields null, not an empty
                                // list.
                                return null;
                            }
                        }
                        else
                        {
                            //assumte we are returning a IList-Type-list
                            list = JsonConvert.DeserializeObject<List<T>>(s);
                        }
                    }
                    catch
                    {
                        //assumte we are returning a IList-Type-list
                        list = JsonConvert.DeserializeObject<List<T>>(s);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// GetObjectAsync retruns an object of type.
        /// </summary>
        /// <typeparam name="T"><see cref="Type"/>(Type of object)</typeparam>
        /// <param name="apiRoute"><see cref="string"/>(get route)</param>
        /// <returns><see cref="GetObjectAysnc{T}"/>(object of type T)</returns>
        public T GetObjectAysnc<T>(string apiRoute)
        {
            HttpClientHandler handler = new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
            };

            T obj = default(T);

            using (var httpClient = new HttpClient(handler))
            {
                //set the api base url.
                httpClient.BaseAddress = new Uri(_apiBaseUrl);

                //increase the buffer size
                httpClient.MaxResponseContentBufferSize = 9999999;

                //get a response and send it back as a string...
                try
                {
                    HttpResponseMessage response = httpClient.GetAsync(apiRoute).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        //assume we are returning an object{result, data}
                        try
                        {
                            var jobj = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                            // When data is missing, jobj["data"] is null and the access throws.
                            // The catch then deserializes the whole body as T. Any failure,
                            // including in that fallback, leaves default(T).
                            if (jobj["data"].HasValues)
                            {
                                obj = JsonConvert.DeserializeObject<T>(jobj["data"].ToString());
                            }
                            else
                            {
                                obj = JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
                            }
                        }
                        catch
                        {
                            //assumte we are returning a Type-Object{}
                            obj = JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
                        }
                    }
                }
                catch
                {

                }
                return obj;
            }
        }

        /// <summary>
        /// PutAsJsonAsync is a generic put call.  It returns a string.
        /// </summary>
        /// <typeparam name="T"><see cref="Type"/>(Type of Object to Put(Formatted as Json))</typeparam>
        /// <param name="apiRoute"><see cref="string"/>(Route for Put)</param>
        /// <param name="payload"><see cref="T"/>(the object to write formated as json)</param>
        /// <returns><see cref="string"/>(a result string)</returns>
        public string PutAsJsonAsync<T>(string apiRoute, T payload)
        {
            // The payload is sent as indented UTF-8 JSON. The result is a status message, not the
            // response body.
            using (var httpClient = new HttpClient())
            {
                //set the api base url.
                httpClient.BaseAddress = new Uri(_apiBaseUrl);

                //serialize the putJson payload. Default formats: Newtonsoft.Json.Formatting.Indented
                HttpResponseMessage response = httpClient.PutAsync(apiRoute,
                       new StringContent(JsonConvert.SerializeObject(payload, Formatting.Indented), Encoding.UTF8, "application/json")).Result;

                //great if it succeded.
                if (response.IsSuccessStatusCode)
                {
                    return "Record Saved";
                }
                else
                {
                    return string.Format("Error retriving data from database: Status Code: {0} Reason Phrase: {1}", (int)response.StatusCode, response.ReasonPhrase);
                }
            }
        }

        /// <summary>
        /// PostAsJsonAsync is a generic call to post an object to an API.
        /// </summary>
        /// <typeparam name="T"><see cref="Type"/>(The type of the object passed</typeparam>
        /// <param name="apiRoute"><see cref="string"/>(the post route)</param>
        /// <param name="payload">Object to post to api</param>
        /// <returns><see cref="PostAsJsonAsync{T}"/>(a result)</returns>
        public string PostAsJsonAsync<T>(string apiRoute, T payload)
        {
            using (var httpClient = new HttpClient())
            {
                //set the api base url.
                httpClient.BaseAddress = new Uri(_apiBaseUrl);

                //serialize the putJson payload. Default formats: Newtonsoft.Json.Formatting.Indented
                HttpResponseMessage response = httpClient.PostAsync(apiRoute,
                    new StringContent(JsonConvert.SerializeObject(payload, Formatting.Indented), Encoding.UTF8, "application/json")).Result;

                //great if it succeded.
                if (response.IsSuccessStatusCode)
                {
                    return "Record Inserted";
                }
                else
                {
                    return string.Format("Error retrieving data from database: Status Code: {0} Reason Phrase: {1}", (int)response.StatusCode, response.ReasonPhrase);
                }
            }
        }

        /// <summary>
        /// DeleteAsync will call a delete on the API based on the ID
        /// </summary>
        /// <typeparam name="T"><see cref="Type"/>(Object to Delete - not used)</typeparam>
        /// <param name="apiRoute"><see cref="string"/>(delete route)</param>
        /// <param name="id"><see cref="int"/>(Delete Record with ID)</param>
        /// <returns><see cref="DeleteAsync{T}"/>(a result)</returns>
        public string DeleteAsync<T>(string apiRoute, int id)
        {
            using (var httpClient = new HttpClient())
            {
                //set the api base url.
                httpClient.BaseAddress = new Uri(_apiBaseUrl);

                // The id is appended to the route with no separator, so the route must end with
                // "/" or with whatever the API expects.
                HttpResponseMessage response = httpClient.DeleteAsync(string.Format("{0}{1}", apiRoute, id)).Result;

                //great if it succeded.
                if (response.IsSuccessStatusCode)
                {
                    return "Record Deleted";
                }
                else
                {
                    return string.Format("Error retriving data from database: Status Code: {0} Reason Phrase: {1}", (int)response.StatusCode, response.ReasonPhrase);
                }
            }
        }
    }

    /// <summary>
    /// This is a utility class or repository of code to store active connection to apis.
    /// </summary>
    public class WebApis
    {
        /// <summary>
        /// connections is a collection of the connected apis.
        /// </summary>
        private static System.Collections.Hashtable connections;

        /// <summary>
        /// private singleton
        /// </summary>
        private static WebApis instance;

        /// <summary>
        /// Constructor initalized the connections hashtable and singleton for use.
        /// </summary>
        public WebApis()
        {
            // The connections table is static and shared by every instance. The first instance
            // constructed becomes the singleton.
            if (connections == null)
                connections = new System.Collections.Hashtable();
            if (instance == null)
                instance = this;
        }

        /// <summary>
        /// getApis gets the singleton member.
        /// </summary>
        /// <returns>the singleton member WebApis.</returns>
        public static WebApis getApis()
        {
            if (instance == null)
                instance = new WebApis();
            return instance;
        }

        /// <summary>
        /// Returns the connection established in the beginning and can be used to access the api throughout
        /// the app.
        /// </summary>
        /// <param name="apiName"><see cref="string"/>(lookup name)</param>
        /// <returns><see cref="WebApi"/>(the connection or null)</returns>
        public static WebApi getConnection(string apiName)
        {
            WebApi val = null;
            try
            {
                if (connections != null)
                {
                    // Names are stored uppercased, so lookups ignore case. A null name throws
                    // inside the try and returns null.
                    val = connections[apiName.ToUpper()] as WebApi;
                }
            }
            catch (Exception)
            {
            }
            return val;
        }

        /// <summary>
        /// Adds an api connection to the connections hashtable
        /// </summary>
        /// <param name="apiName"><see cref="string"/>(lookup name for the api)</param>
        /// <param name="api"><see cref="WebApi"/>(the newly created api)</param>
        public static void add(string apiName, WebApi api)
        {
            if (connections == null)
                getApis();
            // An existing name has its connection replaced instead of Add throwing on a duplicate
            // key.
            if ((connections.Count > 0) && (connections.Contains(apiName.ToUpper())))
            {
                connections[apiName.ToUpper()] = api;
            }
            else
            { 
                connections.Add(apiName.ToUpper(), api);
            }
        }
    }
}
