/*
 * Signs users in and creates accounts by posting JSON over HTTP. login sends the credentials and
 * any code from a token already held. When a token comes back, it stores the token in the shared
 * data manager and saves the credentials to settings. register first checks the username and email
 * locally, then posts the new account, stores the returned user and settings, and then calls
 * login. login reports a bool. register hands back an HTTP response, either the server's or one
 * built locally with status 400 or 503.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Android.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using JallaTra.Core.Models;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;

namespace IxroRia.Utilities
{
    public class AuthUtils
    {
        /// <summary>
        /// Camel-case names go out with a lowercase first letter, so a property UserName is sent as
        /// "userName". Names that already start lowercase are unchanged.
        /// </summary>
        private static JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        private SettingsManager _settingsManager = new SettingsManager();
        public AuthUtils()
        {

        }

        string ipAddress = "";
        public async Task<Boolean> login(string username, string password_text) {
            var endpoint = Utils.ServerUrl("https://auth.sportsapp.example");
            EBLogin logindata = new EBLogin();
            logindata.user = new EBLoginUser();
            logindata.user.username = username;
            logindata.user.password = password_text;
            logindata.ip_address = ipAddress;
   
            // The code is copied only when both the held token and its data exist. Otherwise it
            // keeps its default.
            if ( DataManager.Manager.obreRaUser != null && DataManager.Manager.obreRaUser.data != null ) {
                logindata.code = DataManager.Manager.obreRaUser.data.code;
            }
            string json = JsonConvert.SerializeObject(logindata, DefaultSerializerSettings);
        
            using (var httpClient = new HttpClient())
            {
                HttpContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                
                try {
                    var response = await httpClient.PostAsync(endpoint, httpContent);
                    var result = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("result status = " + response.StatusCode);

                    // A body containing "error" anywhere counts as failure before any parsing. The
                    // status code is only logged here and not checked.
                    if ( result.Contains("error") ) {
                        return false;
                    }

                    EBTokenObject ebtoken = JsonConvert.DeserializeObject<EBTokenObject>(result, DefaultSerializerSettings);

                    // A body that parses without data fails. The token is replaced only after this
                    // check, so a failed login leaves the earlier one in place.
                    if ( ebtoken.data == null ) {
                        return false;
                    }

                    DataManager.Manager.obreRaUser = ebtoken;

                    // Credentials are written only on the success path.
                    _settingsManager.Write("USERNAME", username);
                    _settingsManager.Write("PASSWORD",password_text);
                    return true;
                } catch ( Exception e ) {
                    Log.Debug("AuthUtils", "err = " + e.ToString());
                    return false;
                }
            }
                               
        }

        /// <summary>
        /// The pattern is anchored and uses *, so the empty string passes. "bob_99" passes, while
        /// "bob.99" fails on the dot.
        /// </summary>
        private bool validateUsername(string login) {
            var pattern = "^[a-zA-Z0-9_]*$";
            var regex = new System.Text.RegularExpressions.Regex(pattern);
            if ( regex.IsMatch(login) ) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Uses the same email check as data-annotation model validation.
        /// </summary>
        public bool IsValidEmail(string source)
        {
            return new EmailAddressAttribute().IsValid(source);
        }
        /// <summary>
        /// Shape of an error body, with messages keyed by string.
        /// </summary>
        public class ErrorObject {
            public Dictionary<string, string> errors {set;get;}
        }

        /// <summary>
        /// Local checks return 400 with plain text before any network call. The username is checked
        /// first, so input failing both checks reports only the username.
        /// </summary>
        public async Task<HttpResponseMessage> register(string username_text, string email_text, string password_text) {

            if ( !validateUsername(username_text)) {
                HttpResponseMessage response  = new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest);
                response.Content = new StringContent("Username Not Valid");
                return response;
            }

            if ( !IsValidEmail(email_text)) {
                HttpResponseMessage response  = new HttpResponseMessage(System.Net.HttpStatusCode.BadRequest);
                response.Content = new StringContent("Email Not Valid");
                return response;
            }
            var endpoint = Utils.ServerUrl("https://api.sportsapp.example/users?key=YOUR_API_KEY");
            // The nested groups initializer sets add on the object the Payload already holds
            // rather than creating a new one, so groups must be non-null after construction.
            var payload = new Payload
            {
                username = username_text,
                email = email_text,
                password = password_text,
                password_repeat = password_text,
                groups =
                {
                    add = "1"
                }
            };
        
            string json = JsonConvert.SerializeObject(payload, DefaultSerializerSettings);
            using (var httpClient = new HttpClient())
            {
                HttpContent httpContent = new StringContent(json, Encoding.UTF8, "application/json");
                
                Log.Debug("AuthUtils", "register username = " + username_text);
                try {
                    HttpResponseMessage response = await httpClient.PostAsync(endpoint, httpContent);
                    var result = await response.Content.ReadAsStringAsync();
                    Log.Debug("AuthUtils", "result = " + result);

                    // On failure the server's response is returned as it is, so the caller can
                    // read its status and body.
                    if ( result == null || result.Contains("error") || !response.IsSuccessStatusCode ) {
                        return response;
                    }

                    // The user and settings are stored before login runs, and the tutorial flag is
                    // set for the new account.
                    UserObject user = JsonConvert.DeserializeObject<UserObject>(result, DefaultSerializerSettings);
                    DataManager.Manager.thisUser = user;

                    _settingsManager.Write("USERNAME",username_text);
                    _settingsManager.Write("PASSWORD",password_text);
                    _settingsManager.Write("SHOW_TUTORIAL", true);
                    // The bool from login is discarded. What register returns does not depend on
                    // it.
                    await login(username_text, password_text);
                    return response;
                } catch (Exception e) {
                    Log.Debug("AuthUtils", "err = " + e.ToString());
                    // Only a WebException carries a response here. For any other exception this is
                    // null.
                    System.Net.WebResponse webResponse = (e as System.Net.WebException)?.Response;
                
                    
                    // Every caught failure is reported as 503, whatever its cause.
                    HttpResponseMessage returnResponse = new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable);
                    // Without a response, the exception message becomes the body.
                    if ( webResponse == null ) {
                        returnResponse.Content = new StringContent(e.Message);
                        return returnResponse;
                    }
                    returnResponse.Content = new StringContent(webResponse.ToString());

                     using (var reader = new System.IO.StreamReader(webResponse.GetResponseStream()))
                    {
                        string responseBody = reader.ReadToEnd();
                        ErrorObject errors = JsonConvert.DeserializeObject<ErrorObject>(responseBody, DefaultSerializerSettings);
                    }
                    return returnResponse;
                  
                }
                               
            }
        }
    }
}
