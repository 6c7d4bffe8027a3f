/*
 * Android-side client that posts requests to a remote REST API and reports each reply through a C#
 * event instead of a return value. Every request method builds a RestSharp POST against one of
 * three bases: the authenticator base, the edhan base, or /api/application/ built at call time.
 * Each method wraps its argument into a Payload through the resolved ISerializationService and
 * sends it with ExecuteAsync. The callback parses the reply body as a Payload, converts it with
 * PayloadToObject using a numeric selector, and raises the matching event through its On...
 * method. All calls share the static client and request fields, which each call overwrites.
 */
using System;
using RestSharp;
using System.Net;
using SharedClient;
using SolleTec.Droid;
using Newtonsoft.Json;

namespace SolleTec.Droid
{
    /// <summary>
    /// Each operation has three parts: a method that starts the request and returns at once, an
    /// event that carries the outcome, and an On... method that raises that event only when a
    /// handler is subscribed. Subscribe before calling, because the outcome reaches the caller only
    /// through the event's first argument and its ServiceResponseEventArgs.
    /// </summary>
    public class SolleTecRestService : ISolleTecRestService
    {
        /// <summary>
        /// Both base URLs are built once, when the instance is constructed, so a later change to
        /// SharedPrefs.HostURL does not reach these fields. GenerateActionQRCode is the only method
        /// that reads HostURL at call time.
        /// </summary>
        string restServiceURL = SharedPrefs.HostURL + "/api/authenticator/";
		/// <summary>
		/// This is the base for enote/create, LoadMoney, checkbalance, ConsumeEdhanAmount and
		/// GetEnoteStatus. None of those requests add an api-version header.
		/// </summary>
		public string edhanServiceURL = SharedPrefs.HostURL + "/api/edhan/";
        /// <summary>
        /// Static, so every instance shares these two fields, and each call replaces both before
        /// sending. The callbacks work only from the response they are handed, so replacing the
        /// fields does not change a request that is already in flight.
        /// </summary>
        static RestClient client;
        static RestRequest request;
        /// <summary>
        /// Set as every request's Timeout: 60000 ms, which is 60 seconds.
        /// </summary>
        static int serviceTimout = 60000; //ms
        /// <summary>
        /// Used as the value of the ContentType and Accept headers, and also passed as the second
        /// argument to PayloadToObject when a reply is decoded.
        /// </summary>
        static string type = "application/json";

        /// <summary>
        /// Posts image bytes to the split resource and raises GenerateSharesComplete with the
        /// decoded string. Nothing here is wrapped in try/catch, unlike the other calls. An
        /// exception from resolving the serializer or building the request therefore reaches the
        /// caller instead of being reported as a PreconditionFailed event.
        /// </summary>
        public void GenerateShares(byte[] imgData)
        {
            // ClearHandlers removes the client's content-type deserializers. The callbacks decode
            // response.Content themselves with JsonConvert.
            client = new RestClient(restServiceURL);
            client.ClearHandlers();
            request = new RestRequest(Method.POST);
            request.Resource = "split";
            request.Timeout = serviceTimout;
            request.AddHeader("ContentType", type);
            request.AddHeader("api-version", "3");
            request.AddHeader("Accept", type);
            GenerateSharesRequest g = new GenerateSharesRequest()
            {
                imageData = imgData
            };
            // The serialization service wraps the request object into a Payload, and that
            // envelope, not the raw object, becomes the JSON body.
            var payload = App.Resolve<ISerializationService>().ObjectToPayload(g);
            request.AddJsonBody(payload);

            // ExecuteAsync returns immediately. The lambda runs when the response arrives or the
            // request fails, and it is the only place the result is reported.
            client.ExecuteAsync(request, response => 
            {

                    System.Console.WriteLine("Share Generation Response:" + response.Content);

                    // The status code is not checked here, so any non-empty body is parsed as a
                    // Payload, even one sent with an error status. Only an empty body reports null
                    // together with the status code.
                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        
                        // In this file selector 0 is always cast to string. The other selectors
                        // are paired as 1 SolleTecInfo, 2 bool, 3 SolleTecCode, 4
                        // AuthenticationStatus, 5 BalanceEnquiry and 6 ConsumeResponse. If the
                        // service returns a different type for a selector, the cast throws inside
                        // the callback.
                        string result = (string)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 0);
                        OnGenerateSharesComplete(result, new ServiceResponseEventArgs(response.StatusCode));
                    }				
					else
						OnGenerateSharesComplete(null, new ServiceResponseEventArgs(response.StatusCode));
            });
        }

        public event ServiceResponseEventHandler GenerateSharesComplete;
        /// <summary>
        /// Passes the decoded string as the handler's first argument and the status wrapper as the
        /// second. When nothing is subscribed, the call does nothing.
        /// </summary>
        public void OnGenerateSharesComplete(string response, ServiceResponseEventArgs e)
        {
            if (GenerateSharesComplete != null)
            {
                GenerateSharesComplete(response, e);
            }
        }

        public event ServiceResponseEventHandler GenerateDeviceIdComplete;
        public void OnGenerateDeviceIdComplete(string response, ServiceResponseEventArgs e)
        {
            if (GenerateDeviceIdComplete != null)
            {
                GenerateDeviceIdComplete(response, e);
            }
        }

        /// <summary>
        /// The try/catch covers only building and dispatching the request. An exception thrown
        /// later inside the callback, for example from JsonConvert or the cast, is not caught here.
        /// </summary>
        public void GenerateDeviceId(GenerateDeviceRequest deviceRequestArgs)
        {
            try
            {
                client = new RestClient(restServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "deviceid/create";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("api-version", "3");
                request.AddHeader("Accept", type);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(deviceRequestArgs);
                request.AddJsonBody(payload);
                // On a non-empty body, the callback decodes a string with selector 0 and raises
                // GenerateDeviceIdComplete. On an empty body it raises the event with null and the
                // response's status code.
                client.ExecuteAsync(request, response => 
                {

                    System.Console.WriteLine("Generate DeviceID Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        string result = (string)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 0);
                        OnGenerateDeviceIdComplete(result, new ServiceResponseEventArgs(response.StatusCode));
                    }
                    else
                        OnGenerateDeviceIdComplete(null, new ServiceResponseEventArgs(response.StatusCode));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling Generate DeviceID:" + e.Message);
                // PreconditionFailed marks a local failure that happened before any reply existed.
                // The exception message travels in the event args, and the result argument is
                // null.
                OnGenerateDeviceIdComplete(null, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        /// <summary>
        /// Same endpoint and event as the overload above, but the raw byte array is wrapped as the
        /// payload instead of a GenerateDeviceRequest. A GenerateDeviceIdComplete handler therefore
        /// cannot tell which overload produced a result.
        /// </summary>
        public void GenerateDeviceId(byte[] shareData)
        {
            try
            {
                client = new RestClient(restServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "deviceid/create";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("api-version", "3");
                request.AddHeader("Accept", type);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(shareData);
				request.AddJsonBody(payload);
                client.ExecuteAsync(request, response => 
                {

                    System.Console.WriteLine("Generate DeviceID Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        
                        string result = (string)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 0);
                        OnGenerateDeviceIdComplete(result, new ServiceResponseEventArgs(response.StatusCode));
                    }
                    else
                        OnGenerateDeviceIdComplete(null, new ServiceResponseEventArgs(response.StatusCode));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling Generate DeviceID:" + e.Message);
                OnGenerateDeviceIdComplete(null, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler ValidateSolleTecComplete;
        public void OnValidateSolleTecComplete(SolleTecInfo response, ServiceResponseEventArgs e)
        {
            if (ValidateSolleTecComplete != null)
            {
                ValidateSolleTecComplete(response, e);
            }
        }
        /// <summary>
        /// Posts the QR request to solletec/validate. It reports a SolleTecInfo decoded with
        /// selector 1, or null when the body is empty or a local exception is caught.
        /// </summary>
        public void ValidateSolleTec(ProcessQrRequest qrRequestArgs)
        {
            try
            {
                client = new RestClient(restServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "solletec/validate";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                request.AddHeader("api-version", "3");
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(qrRequestArgs);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Validate SolleTec Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        // A cast failure here happens inside the callback, outside the surrounding
                        // try. No event is raised for it.
                        var threeDInfo = (SolleTecInfo)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 1);
                        OnValidateSolleTecComplete(threeDInfo, new ServiceResponseEventArgs(response.StatusCode));
                    }
                    else
                        OnValidateSolleTecComplete(null, new ServiceResponseEventArgs(response.StatusCode));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling ValidateSolleTec:" + e.Message);
                OnValidateSolleTecComplete(null, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler ApproveSolleTecCodeComplete;
        public void OnApproveSolleTecCodeComplete(bool response, ServiceResponseEventArgs e)
        {
            if (ApproveSolleTecCodeComplete != null)
            {
                ApproveSolleTecCodeComplete(response, e);
            }
        }

        /// <summary>
        /// Posts a confirmation to solletec/approve and reports a bool decoded with selector 2.
        /// Every failure path, including a local exception, reports false.
        /// </summary>
        public void ApproveSolleTecCode(ConfirmationRequest qrRequestArgs)
        {
            try
            {
                client = new RestClient(restServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "solletec/approve";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("api-version", "3");
                request.AddHeader("Accept", type);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(qrRequestArgs);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Approve SolleTec Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var approved = (bool)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 2);
                        OnApproveSolleTecCodeComplete(approved, new ServiceResponseEventArgs(response.StatusCode));
                    }
                    else if (response.Content == "" && response.StatusCode==HttpStatusCode.Conflict)
                    {
                        OnApproveSolleTecCodeComplete(false, new ServiceResponseEventArgs(response.StatusCode));
                    }
					else
						OnApproveSolleTecCodeComplete(false, new ServiceResponseEventArgs(response.StatusCode));
				});
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling ApproveSolleTec:" + e.Message);
                OnApproveSolleTecCodeComplete(false, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler DenySolleTecCodeComplete;
        public void OnDenySolleTecCodeComplete(bool response, ServiceResponseEventArgs e)
        {
            if (DenySolleTecCodeComplete != null)
            {
                DenySolleTecCodeComplete(response, e);
            }
        }

        /// <summary>
        /// Same shape as ApproveSolleTecCode, but against solletec/deny and with no separate
        /// Conflict branch. Any empty body reports false with its status code.
        /// </summary>
        public void DenySolleTecCode(ConfirmationRequest qrRequestArgs)
        {
            try
            {
                client = new RestClient(restServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "solletec/deny";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("api-version", "3");
                request.AddHeader("Accept", type);
                string data = Convert.ToBase64String(qrRequestArgs.QrData);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(qrRequestArgs);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Approve SolleTec Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var denied = (bool)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 2);
                        OnDenySolleTecCodeComplete(denied, new ServiceResponseEventArgs(response.StatusCode));
                    }
                    else
                        OnDenySolleTecCodeComplete(false, new ServiceResponseEventArgs(response.StatusCode));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling DenySolleTec:" + e.Message);
                OnDenySolleTecCodeComplete(false, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler DeleteLinkedAccountComplete;
        public void OnDeleteLinkedAccountCompelte(bool response, ServiceResponseEventArgs e)
        {
            if (DeleteLinkedAccountComplete != null)
            {
                DeleteLinkedAccountComplete(response, e);
            }
        }

        /// <summary>
        /// Posts to solletec/delete and reports the decoded bool through
        /// DeleteLinkedAccountComplete. False covers a refusal, an empty body and a local exception
        /// alike, so only e's status code and message tell them apart.
        /// </summary>
        public void DeleteLinkedAccount(DeleteAccountRequest deleteAccountRequestArgs)
        {
            try
            {
                client = new RestClient(restServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "solletec/delete";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                request.AddHeader("api-version", "3");
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(deleteAccountRequestArgs);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Approve SolleTec Response:" + response.Content);

                    if (response.Content != "")
                    {

                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var deleted = (bool)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 2);

                        OnDeleteLinkedAccountCompelte(deleted, new ServiceResponseEventArgs(response.StatusCode));
                    }
                    else
                        OnDeleteLinkedAccountCompelte(false, new ServiceResponseEventArgs(response.StatusCode));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling DeleteLinkedAccount:" + e.Message);
                OnDeleteLinkedAccountCompelte(false, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler ValidateActionSolleTecComplete;
        public void OnValidateActionSolleTecComplete(SolleTecCode code, ServiceResponseEventArgs e)
        {
            if (ValidateActionSolleTecComplete != null)
            {
                ValidateActionSolleTecComplete(code, e);
            }
        }

        public event ServiceResponseEventHandler GenerateActionQrCodeComplete;
        public void OnGenerateActionQrCodeComplete(SolleTecCode code, ServiceResponseEventArgs e)
        {
            if (GenerateActionQrCodeComplete != null)
            {
                GenerateActionQrCodeComplete(code, e);
            }
        }

        /// <summary>
        /// The base URL is read from SharedPrefs.HostURL at this moment and points at
        /// /api/application/. A host change therefore takes effect here without creating a new
        /// instance.
        /// </summary>
        public void GenerateActionQRCode(ActionRequest Acrequest)
        {
            try
            {
                client = new RestClient(SharedPrefs.HostURL + "/api/application/");
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "actioncode/create";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                request.AddHeader("api-version", "3");
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(Acrequest);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Validate SolleTec Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        // Selector 3 yields the SolleTecCode that carries the generated action
                        // code. An empty body reports null instead.
                        var qrCodeInfo = (SolleTecCode)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 3);
                        OnGenerateActionQrCodeComplete(qrCodeInfo, new ServiceResponseEventArgs(response.StatusCode));
                    }
                    else
                        OnGenerateActionQrCodeComplete(null, new ServiceResponseEventArgs(response.StatusCode));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling OnGenerateActionQrCodeComplete:" + e.Message);
                OnGenerateActionQrCodeComplete(null, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler ExtractBase64FromUIDComplete;
        public void OnExtractBase64FromUIDComplete(string code, ServiceResponseEventArgs e)
        {
            if (ExtractBase64FromUIDComplete != null)
            {
                ExtractBase64FromUIDComplete(code, e);
            }

        }

        /// <summary>
        /// The user ID string itself is wrapped as the payload. The reply is decoded with selector
        /// 0 into a string and passed to ExtractBase64FromUIDComplete, or null when the body is
        /// empty or a local exception is caught.
        /// </summary>
        public void ExtractBase64FromUID(string userID)
        {
            try
            {
                client = new RestClient(restServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "solletec/extract";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                request.AddHeader("api-version", "3");
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(userID);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Validate SolleTec Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var Base64Data = (string)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 0);
                        OnExtractBase64FromUIDComplete(Base64Data, new ServiceResponseEventArgs(response.StatusCode));
                    }
                    else
                        OnExtractBase64FromUIDComplete(null, new ServiceResponseEventArgs(response.StatusCode));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling ExtractBase64FromUID:" + e.Message);
                OnExtractBase64FromUIDComplete(null, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }

        }

        public event ServiceResponseEventHandler VerifyTransactionStatusComplete;
        public void OnVerifyTransactionStatusComplete(AuthStatus status, ServiceResponseEventArgs e)
        {
            if (VerifyTransactionStatusComplete != null)
            {
                VerifyTransactionStatusComplete(status, e);
            }
        }

        /// <summary>
        /// Posts the guid string to solletec/status and reports only an AuthStatus value.
        /// </summary>
        public void VerifyTransactionStatus(string guid)
        {
            try
            {
                client = new RestClient(restServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "solletec/status";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                request.AddHeader("api-version", "3");
				var payload = App.Resolve<ISerializationService>().ObjectToPayload(guid);
                request.AddJsonBody(payload);

                // This typed ExecuteAsync<Payload> lets RestSharp fill response.Data, which is
                // only logged. The status itself is still decoded from response.Content below.
                client.ExecuteAsync<Payload>(request, response =>
                {

                    System.Console.WriteLine("Transaction QR Scaned Response:" + response.Data);

                    // An empty body reports AuthStatus.Waiting rather than a failure value, and
                    // the catch below does the same. Handlers see a failed call as still waiting
                    // unless they check the status code in e.
                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
						// Selector 4 yields an AuthenticationStatus, and only its status field is
						// forwarded to handlers.
						var message = (AuthenticationStatus)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 4);
                        OnVerifyTransactionStatusComplete(message.status, new ServiceResponseEventArgs(response.StatusCode));
                    }					
					else
						OnVerifyTransactionStatusComplete(AuthStatus.Waiting, new ServiceResponseEventArgs(response.StatusCode));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling VerifyTransactionStatus:" + e.Message);
                OnVerifyTransactionStatusComplete(AuthStatus.Waiting, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }


        public event ServiceResponseEventHandler GenerateEnoteQRCodeComplete;
        public void OnGenerateEnoteQRCodeComplete(SolleTecCode code, ServiceResponseEventArgs e)
        {
            if (GenerateEnoteQRCodeComplete != null)
            {
                GenerateEnoteQRCodeComplete(code, e);
            }
        }

        /// <summary>
        /// Posts to enote/create on the edhan base, without an api-version header. The reply is
        /// decoded with selector 3 into a SolleTecCode, or null when the body is empty or a local
        /// exception is caught.
        /// </summary>
        public void GenerateEnoteQRCode(ENoteRequest enoterequest)
        {
            try
            {
                client = new RestClient(edhanServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "enote/create";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(enoterequest);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Enote Generation Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var qrCodeInfo = (SolleTecCode)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 3);
                        OnGenerateEnoteQRCodeComplete(qrCodeInfo, new ServiceResponseEventArgs(response.StatusCode));
                    }
                    else
                        OnGenerateEnoteQRCodeComplete(null, new ServiceResponseEventArgs(response.StatusCode));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling OnGenerateEnoteQRCodeComplete:" + e.Message);
                OnGenerateEnoteQRCodeComplete(null, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler LoadMoneyComplete;
        public void OnLoadMoneyComplete(bool status, ServiceResponseEventArgs e)
        {
            if (LoadMoneyComplete != null)
            {
                LoadMoneyComplete(status, e);
            }
        }

        /// <summary>
        /// Posts to LoadMoney on the edhan base and reports a bool decoded with selector 2. An
        /// empty body and a local exception both report false.
        /// </summary>
        public void LoadMoney(LoadEdhanRequest edhanRequest)
        {
            try
            {
                client = new RestClient(edhanServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "LoadMoney";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(edhanRequest);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Load Money Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var result = (bool)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 2);
                        OnLoadMoneyComplete(result, new ServiceResponseEventArgs(response.StatusCode));
                    }
					else
						OnLoadMoneyComplete(false, new ServiceResponseEventArgs(response.StatusCode));
				});
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at calling LoadMoney:" + e.Message);
                OnLoadMoneyComplete(false, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler BalanceEnquiryComplete;
        public void OnBalanceEnquiryComplete(BalanceEnquiry response, ServiceResponseEventArgs e)
        {
            if (BalanceEnquiryComplete != null)
            {
                BalanceEnquiryComplete(response, e);
            }
        }

        /// <summary>
        /// The user name string alone is wrapped as the payload for checkbalance. The reply is
        /// decoded with selector 5 into a BalanceEnquiry, or null when the body is empty or a local
        /// exception is caught.
        /// </summary>
        public void BalanceEnquiry(string userName)
        {
            try
            {
                client = new RestClient(edhanServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "checkbalance";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(userName);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Balance Enquiry Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var enquiry = (BalanceEnquiry)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 5);
                        OnBalanceEnquiryComplete(enquiry, new ServiceResponseEventArgs(response.StatusCode));
                    }
					else
						OnBalanceEnquiryComplete(null, new ServiceResponseEventArgs(response.StatusCode));
				});
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at Balance Enquiry:" + e.Message);
                OnBalanceEnquiryComplete(null, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler ConsumeENoteComplete;
        public void OnConsumeENoteComplete(ConsumeResponse response, ServiceResponseEventArgs e)
        {
            if (ConsumeENoteComplete != null)
            {
                ConsumeENoteComplete(response, e);
            }
        }

        /// <summary>
        /// Posts to ConsumeEdhanAmount on the edhan base. The reply is decoded with selector 6 into
        /// a ConsumeResponse, or null when the body is empty or a local exception is caught.
        /// </summary>
        public void ConsumeENote(ConsumeEdhanRequest consumeEdhanRequest)
        {
            try
            {
                client = new RestClient(edhanServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "ConsumeEdhanAmount";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(consumeEdhanRequest);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Consume Enote Response:" + response.Content);

                    if (response.Content != "")
                    {

                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var consumeresponse = (ConsumeResponse)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 6);

                        OnConsumeENoteComplete(consumeresponse, new ServiceResponseEventArgs(response.StatusCode));
                    }
                    else
                        OnConsumeENoteComplete(null, new ServiceResponseEventArgs(response.StatusCode));
                });
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at Consume ENote:" + e.Message);
                OnConsumeENoteComplete(null, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler GetEnoteStatusComplete;
        public void OnGetEnoteStatusComplete(BalanceEnquiry response, ServiceResponseEventArgs e)
        {
            if (GetEnoteStatusComplete != null)
            {
                GetEnoteStatusComplete(response, e);
            }
        }

        /// <summary>
        /// Decodes with selector 5 into a BalanceEnquiry, the same type as the balance call, but
        /// raises GetEnoteStatusComplete instead of BalanceEnquiryComplete.
        /// </summary>
        public void GetEnoteStatus(EnoteStatusRequest enoterequest)
        {
            try
            {
                client = new RestClient(edhanServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "GetEnoteStatus";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(enoterequest);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("Get EnoteStatus Response:" + response.Content);

                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var enote = (BalanceEnquiry)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 5);
                        OnGetEnoteStatusComplete(enote, new ServiceResponseEventArgs(response.StatusCode));
                    }
					else
						OnGetEnoteStatusComplete(null, new ServiceResponseEventArgs(response.StatusCode));
				});
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at Get EnoteStatus:" + e.Message);
                OnGetEnoteStatusComplete(null, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler SendDeviceInfoComplete;
        public void OnSendDeviceInfoComplete(bool status, ServiceResponseEventArgs e)
        {
            if (SendDeviceInfoComplete != null)
            {
                SendDeviceInfoComplete(status, e);
            }
        }

        /// <summary>
        /// Posts APNSDetails to pushnotification/create on the authenticator base, without the
        /// api-version header the other authenticator calls add. It reports a bool decoded with
        /// selector 2, and false when the body is empty or a local exception is caught.
        /// </summary>
        public void SendDeviceInfoDetails(APNSDetails deviceInforequest)
        {
            try
            {
                client = new RestClient(restServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "pushnotification/create";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(deviceInforequest);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("DeviceInfo Response:" + response.Content);
                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var result = (bool)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 2);
                        OnSendDeviceInfoComplete(result, new ServiceResponseEventArgs(response.StatusCode));
                    }					
					else
						OnSendDeviceInfoComplete(false, new ServiceResponseEventArgs(response.StatusCode));
				});
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at DeviceInfo:" + e.Message);
                OnSendDeviceInfoComplete(false, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }

        public event ServiceResponseEventHandler SendPushNotifAckComplete;
        public event ServiceResponseEventHandler SendReportComplete;
        public void OnSendPushNotifAckComplete(bool status, ServiceResponseEventArgs e)
        {
            if (SendPushNotifAckComplete != null)
            {
                SendPushNotifAckComplete(status, e);
            }
        }

        /// <summary>
        /// Posts the notification status to solletec/notificationstatus on the authenticator base,
        /// also without an api-version header. The decoded bool goes to SendPushNotifAckComplete,
        /// and false when the body is empty or a local exception is caught.
        /// </summary>
        public void SendPushNotificationAck(NotificationStatusInfo notifcationInfo)
        {
            try
            {
                client = new RestClient(restServiceURL);
                client.ClearHandlers();
                request = new RestRequest(Method.POST);
                request.Resource = "solletec/notificationstatus";
                request.Timeout = serviceTimout;
                request.AddHeader("ContentType", type);
                request.AddHeader("Accept", type);
                var payload = App.Resolve<ISerializationService>().ObjectToPayload(notifcationInfo);
                request.AddJsonBody(payload);

                client.ExecuteAsync(request, response =>
                {

                    System.Console.WriteLine("NotificationAck Response:" + response.Content);
                    if (response.Content != "")
                    {
                        var payload1 = JsonConvert.DeserializeObject<Payload>(response.Content);
                        var result = (bool)App.Resolve<ISerializationService>().PayloadToObject(payload1, type, 2);
                        OnSendPushNotifAckComplete(result, new ServiceResponseEventArgs(response.StatusCode));
                    }					
					else
						OnSendPushNotifAckComplete(false, new ServiceResponseEventArgs(response.StatusCode));
				});
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception at PushnotificationACK:" + e.Message);
                OnSendPushNotifAckComplete(false, new ServiceResponseEventArgs(HttpStatusCode.PreconditionFailed, e.Message));
            }
        }
    }
}
