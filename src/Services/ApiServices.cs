/*
 * Wraps HTTP calls to the app's server. Each request first checks for a network connection; Send
 * then opens a new HttpClient at the base address, runs the request and reads the body as text.
 * GetList parses a successful body from JSON into a List of the given type and puts it in Result,
 * while PostBool returns the raw body. Failures, including exceptions, come back as a Response
 * with IsSuccess false and a Message.
 */
namespace myOrder.Services
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using myOrder.Domain;
    using Newtonsoft.Json;
    using Plugin.Connectivity;

    public class ApiServices
    {
        #region Methods
        public async Task<Response> CheckConnection()
        {
            // Reflects only the device's network state as the Connectivity plugin sees it, not
            // whether the server answers.
            if (!CrossConnectivity.Current.IsConnected)
            {
                return new Response
                {
                    IsSuccess = false,
                    Message = "Por favor, active su conexión.",
                };
            }

            return new Response
            {
                IsSuccess = true,
                Message = "Ok",
            };
        }

        public async Task<Response> GetList<T>(string urlBase, string prefix, string controller = "")
        {
            try
            {
                // The relative path is prefix then controller joined as given, e.g.
                // "/api/GetProductos" plus "" stays "/api/GetProductos"; neither part adds a
                // slash.
                var response = await this.Send(urlBase, client => client.GetAsync(prefix + controller));
                if (response.IsSuccess)
                {
                    // Result held the body text; on success it becomes the parsed list, which
                    // callers cast to List<T>.
                    response.Result = JsonConvert.DeserializeObject<List<T>>((string)response.Result);
                }

                return response;
            }
            catch (Exception ex)
            {
                // Exceptions from Send or from the JSON parse, such as a bad base address or a
                // malformed body, become a failed Response that carries the exception message.
                return new Response
                {
                    IsSuccess = false,
                    Message = ex.Message,
                };
            }
        }

        public async Task<Response> PostBool<T>(string urlBase, string prefix, string controller, T model)
        {
            try
            {
                // The model is serialized before any request is made, so a serialization error
                // also lands in the catch below.
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                return await this.Send(urlBase, client => client.PostAsync(prefix + controller, content));
            }
            catch (Exception ex)
            {
                return new Response
                {
                    IsSuccess = false,
                    Message = ex.Message,
                };
            }
        }

        /// <summary>
        /// Runs the request when connected: the answer's text in Result, or as Message when the
        /// server refuses.
        /// </summary>
        private async Task<Response> Send(string urlBase, Func<HttpClient, Task<HttpResponseMessage>> request)
        {
            // Returns the check's own Response, so the caller can show its Spanish message as it
            // is.
            var connection = await this.CheckConnection();
            if (!connection.IsSuccess)
            {
                return connection;
            }

            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(urlBase);
                var response = await request(client);
                var answer = await response.Content.ReadAsStringAsync();
                // The body is read before the status check, so a refusal's text is passed on as
                // the Message.
                if (!response.IsSuccessStatusCode)
                {
                    return new Response
                    {
                        IsSuccess = false,
                        Message = answer,
                    };
                }

                return new Response
                {
                    IsSuccess = true,
                    Result = answer,
                };
            }
        }
        #endregion
    }
}
