/*
 * Registers a Zalleren10 credential with the portal over HTTP and reports the outcome through the
 * RegistrationCompletion event, not the returned task. StartP10Registration checks reachability,
 * posts a JSON body built from the credential's two GUIDs and maps the HTTP status to a
 * ResponseEventArgs. A 200 reply goes to HandleResponseFromServer, which uses DeserialiseResponse
 * to turn the body into a status and optional message. Failures are reported as message key
 * strings.
 */
using DorneLio.Core.Entity;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using DorneLio.Core.Config;
using DorneLio.Core.Contracts;
using DorneLio.Core.EvtArgs;

namespace DorneLio.Core.Interactor
{
    public class P10CredentialRegInteractor : IP10RegistrationInteractor
    {
        /// <summary>
        /// Reported when a 200 reply parses with a false Status and no Message.
        /// </summary>
        public const string AlreadyRegisteredErrorKey = "P10RegistrationResponseDuplicate";
        
        /// <summary>
        /// Read from PortalSettings on every access, so each registration uses the current setting.
        /// </summary>
        private static string RegistrationUrl => PortalSettings.RegistrationUrl;
        /// <summary>
        /// Reported for 502, for any status other than 200 or 415, and for HttpRequestException or
        /// TaskCanceledException.
        /// </summary>
        private const string ServerDownErrorKey = "P10RegistrationResponseServerDown";
        private const string NoNetworkErrorKey = "P10RegistrationResponseNoNetwork";
        /// <summary>
        /// Reported for 415, an empty 200 body, an unparseable reply, or a false Status that
        /// carries a Message.
        /// </summary>
        private const string WrongResponseErrorKey = "P10RegistrationResponseGarbled";
        private const string ContentType = "application/json";

        private readonly INetworkUtilities _netUtils;
        public event EventHandler<ResponseEventArgs> RegistrationCompletion;

        public P10CredentialRegInteractor(INetworkUtilities utilities)
        {
            _netUtils = utilities;
        }

        /// <summary>
        /// Raises RegistrationCompletion once on each path that finishes normally. Exceptions other
        /// than the two caught below, such as a UriFormatException from an invalid RegistrationUrl,
        /// reach the caller and no event is raised.
        /// </summary>
        public async Task StartP10Registration(Zalleren10Credential credential)
        {
            ResponseEventArgs regOutcome;
            // With no network, nothing is built or sent, and subscribers get NoNetworkErrorKey at
            // once.
            if (!_netUtils.IsNetworkReachable())
            {
                regOutcome = new ResponseEventArgs(false, NoNetworkErrorKey);
                RegistrationCompletion?.Invoke(this, regOutcome);
                return;
            }

            // Each GUID is written in its default hyphenated form inside parentheses, e.g.
            // "UserGuid":"(xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx)"; GUID text needs no JSON
            // escaping.
            string requestBody = "{\"UserGuid\":\"(" + credential.SmartCredential + ")\", \"DeviceUID\":\"(" + credential.DeviceId + ")\"}";
            
            var httpMessage = new HttpRequestMessage {Method = HttpMethod.Post};
            httpMessage.Content = new StringContent(requestBody, Encoding.UTF8, ContentType);
            httpMessage.RequestUri = new Uri(RegistrationUrl);
            
            try
            {
                // Both usings close only after the switch, so a 200 body is fully read before the
                // response and client are disposed.
                using (var client = new HttpClient())
                {
                    using (HttpResponseMessage serverResponse = await client.SendAsync(httpMessage))
                    {
                        // Only 200 reads the body. 415 Unsupported Media Type maps to
                        // WrongResponseErrorKey, and every other status, including other 2xx
                        // codes, maps to ServerDownErrorKey.
                        switch (serverResponse.StatusCode)
                        {
                            case HttpStatusCode.OK:
                                regOutcome = await HandleResponseFromServer(serverResponse.Content);
                                break;
                            case HttpStatusCode.BadGateway:
                                regOutcome = new ResponseEventArgs(false, ServerDownErrorKey);
                                break;
                            case HttpStatusCode.UnsupportedMediaType:
                                regOutcome = new ResponseEventArgs(false, WrongResponseErrorKey);
                                break;
                            default:
                                regOutcome = new ResponseEventArgs(false, ServerDownErrorKey);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                // HttpClient signals connection failures with HttpRequestException and timeouts
                // with TaskCanceledException; both become ServerDownErrorKey, so the event still
                // fires.
                regOutcome = new ResponseEventArgs(false, ServerDownErrorKey);
            }
            // Shared raise point for all HTTP paths; with no subscriber, the outcome is discarded.
            RegistrationCompletion?.Invoke(this, regOutcome);
        }

        /// <summary>
        /// Returns the parsed reply. For text the serializer rejects with SerializationException,
        /// or reads as null, it returns a substitute with Status false and Message set to
        /// WrongResponseErrorKey. Neither member is required, so {} parses to Status false and
        /// Message null.
        /// </summary>
        public Zalleren10RegCredentialResponse DeserialiseResponse(string response)
        {
            /// Deserialise the response from the server to get the message and the result
            /// Attempts to deserialise general strings to this object should return null on the status and message
            Zalleren10RegCredentialResponse regResponse;
            var serialiser = new DataContractJsonSerializer (typeof(Zalleren10RegCredentialResponse));
            var stringStream = new MemoryStream(Encoding.UTF8.GetBytes (response)) { Position = 0 };
            
            try
            {
                regResponse = serialiser.ReadObject(stringStream) as Zalleren10RegCredentialResponse;
            }
            catch (SerializationException)
            {
                regResponse = null;
            }
            /// MUST close the associated stream to prevent a memory leak
            stringStream.Close();
            if (regResponse == null)
            {
                return new Zalleren10RegCredentialResponse () {
                    Message = WrongResponseErrorKey,
                    Status = false
                };
            }
            return regResponse;
        }

        /// <summary>
        /// Turns a 200 body into the outcome: empty text fails with WrongResponseErrorKey, a true
        /// Status succeeds with an empty key, and for a false Status the key depends on whether
        /// Message is present.
        /// </summary>
        private async Task<ResponseEventArgs> HandleResponseFromServer(HttpContent responseBody)
        {
            string responseString = await responseBody.ReadAsStringAsync();
            if (responseString.Length == 0)
            {
                return new ResponseEventArgs(false, WrongResponseErrorKey);
            }

            var regResponse = DeserialiseResponse(responseString);
            // Example: {"Status":true} succeeds; {"Status":false,"Message":"x"} gives
            // WrongResponseErrorKey; {"Status":false} or {} gives AlreadyRegisteredErrorKey. A
            // garbled reply's substitute carries a Message, so it also gives
            // WrongResponseErrorKey.
            if (!regResponse.Status)
            {
                if (regResponse.Message == null) //Message not present means guid is already registered
                {
                    return new ResponseEventArgs(false, AlreadyRegisteredErrorKey);
                }
                return new ResponseEventArgs(false, WrongResponseErrorKey); //Any other response from the server means something is wrong
            }
            return new ResponseEventArgs(true, "");
        }
    }
}
