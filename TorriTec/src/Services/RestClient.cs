/*
 * Sends JSON payloads or file uploads as POST requests to the single path App.ResourceMap,
 * relative to App.ResourceUrl, naming the remote function in a header and deserializing successful
 * response bodies into the requested type. Both public calls go through PostAsync, which adds the
 * function name and token to each request, while the version header set in the constructor stays
 * on the shared client. A non-success status or any exception falls through to the no-internet
 * popup and a deserialization of an empty string.
 */
using System;
using System.Net.Http;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorriTec.Popups;

namespace TorriTec.Services
{
    public class RestClient
    {
        private readonly HttpClient client = new HttpClient
        {
            BaseAddress = new Uri(App.ResourceUrl ?? ""),
        };

        /// <summary>
        /// Lets NoInternetMsg show one popup at a time when failures overlap; the flag is cleared
        /// only after the popup's Show task completes.
        /// </summary>
        private bool IsShowNoInternet = false;
        public RestClient()
        {
            // The cast expects a boxed int under the "Version" resource, and any other type throws
            // here; Remove before Add leaves a single X-Version value.
            int VERSION = (int)Xamarin.Forms.Application.Current.Resources["Version"];
            client.DefaultRequestHeaders.Remove("X-Version");
            client.DefaultRequestHeaders.Add("X-Version", VERSION.ToString());
        }
        public async void NoInternetMsg()
        {
            if (!IsShowNoInternet)
            {
                IsShowNoInternet = true;
                await new DisplayAlertPopup("خطای عدم وجود اینترنت", "لطفاً ارتباط اینترنتی خود را بررسی نمائید!", "بله متوجه شدم", "", 1).Show();
                IsShowNoInternet = false;
            }
        }

        // The headers go on each request, not on the shared client, so calls that overlap (the product
        // search runs on a worker thread) keep their own function name.
        private Task<HttpResponseMessage> PostAsync(string funcname, HttpContent content)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, App.ResourceMap) { Content = content };
            request.Headers.Add("X-MFUNC", funcname);
            request.Headers.Add("X-Token", App.XToken);
            return client.SendAsync(request);
        }

        /// <summary>
        /// When sq is omitted it is default(TIn), which serializes to the JSON literal null for
        /// reference types.
        /// </summary>
        public async Task<TOut> ClientPostAsync<TIn, TOut>(string funcname, TIn sq = default) where TOut : new()
        {
            try
            {
                var response = await PostAsync(funcname, new StringContent(JsonConvert.SerializeObject(sq), Encoding.UTF8, "application/json"));
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // Deserialization runs on a worker thread, so parsing a large body does not
                    // occupy the caller's context.
                    return await Task.Run(() => JsonConvert.DeserializeObject<TOut>(content));
                }
                else
                    response.Dispose();
            }
            catch (Exception)
            {

            }
            // Reached after both a non-success status and an exception, so server errors also show
            // the no-internet popup; it is not awaited, so the method returns without waiting for
            // the popup to close.
            NoInternetMsg();
            return await Task.Run(() => JsonConvert.DeserializeObject<TOut>(""));
        }
        public async Task<TOut> ClientPicUploadAsync<TOut>(string funcname, string filePath) where TOut : new()
        {
            try
            {

                // The whole file is read into memory and sent as one multipart part named "File"
                // under the file's own name; a missing file throws and takes the failure path
                // below.
                byte[] upfilebytes = File.ReadAllBytes(filePath);
                MultipartFormDataContent Dcont = new MultipartFormDataContent();

                ByteArrayContent baContent = new ByteArrayContent(upfilebytes);
                Dcont.Add(baContent, "File", Path.GetFileName(filePath));


                var response = await PostAsync(funcname, Dcont);
                
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return await Task.Run(() => JsonConvert.DeserializeObject<TOut>(content));
                }
                else
                    response.Dispose();
            }
            catch (Exception)
            {

            }
            NoInternetMsg();
            return await Task.Run(() => JsonConvert.DeserializeObject<TOut>(""));
        }
    }
}
