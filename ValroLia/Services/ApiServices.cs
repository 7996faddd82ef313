/*
 * Reads sibkets, teachers, a user's sibkets, adverts and app version data from the server at
 * App.baseUrl and turns the JSON into model objects with Newtonsoft.Json. Each method builds a new
 * HttpClient, sends one GET with a "Token" authorization header and deserializes the body only
 * when the status code is a success. Any other status, and any exception thrown along the way,
 * ends in a null return, so callers must treat null as "no data" and cannot tell a network failure
 * from a server error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ValroLia.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ValroLia.Services
{
    public class ApiServices
    {
        /// <summary>
        /// Both fields are read from App when the instance is created, so a later change to
        /// App.clientAdminToken or App.baseUrl is not seen by an existing ApiServices.
        /// </summary>
        private string token = App.clientAdminToken;
        private string baseUrl = App.baseUrl;

        /// <summary>
        /// Builds the sibkets query from the arguments; the optional flags are added as bare keys
        /// such as "&amp;featured" and "&amp;new", with no value.
        /// </summary>
        public async Task<ObservableCollection<Sibket>> GetAllSibkets(string searchtext = null, string teacherid = null, bool featured = false, int PAGE = 0, bool newflag = false)
        {
            try
            {
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Token", token);
               HttpResponseMessage httpResponseMessage;
               string tmpFeatured = "";
               if(featured==true){
                   tmpFeatured = "&featured";
               }
               // Zero or a negative PAGE adds no page parameter, so the server's default page is
               // used.
               string tmpPage = "";
               if(PAGE>0){
                   tmpPage = "&page="+PAGE.ToString();
               }

               string tmpNewflag = "";
               if(newflag==true){
                   tmpNewflag = "&new";
               }
               // The query branches in this order: searchtext first, then teacherid, then the
               // general list. Only the search and general branches add the new flag, and only the
               // general branch adds featured. For example, searchtext "a b", PAGE 2 and newflag
               // true give "/sibkets/?search=a%20b&new&page=2". With no search text or teacher id,
               // featured true and PAGE 3 give "/sibkets/?&featured&page=3".
               if (!string.IsNullOrEmpty(searchtext))
                {
                    httpResponseMessage = await httpClient.GetAsync(baseUrl + "/sibkets/?search=" + Uri.EscapeDataString(searchtext) + tmpNewflag+tmpPage);
                }
                else if (!string.IsNullOrEmpty(teacherid))
                {
                    httpResponseMessage = await httpClient.GetAsync(baseUrl + "/sibkets/?teacherid=" + teacherid + tmpPage);
                }
                else
                {
                    httpResponseMessage = await httpClient.GetAsync(baseUrl + "/sibkets/?"+tmpFeatured+tmpPage+tmpNewflag);
                }

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var result = await httpResponseMessage.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ObservableCollection<Sibket>>(result);
                }
            }
            catch (Exception)
            {
            }

            // Reached on a non-success status or after any caught exception.
            return null;
        }

        public async Task<List<Teacher>> GetAllTeachers()
        {
            try
            {
                var httpClient = new HttpClient { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Token", token) } };
                HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(baseUrl + "/teachers/");
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var result = await httpResponseMessage.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<List<Teacher>>(result);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Sends the caller's userToken instead of the app token, so the result depends on which
        /// user is signed in.
        /// </summary>
        public async Task<List<UserSibket>> GetUserSibkets(string userToken)
        {
            try
            {
                var httpClient = new HttpClient { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Token", userToken) } };
                HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(baseUrl + "/user/sibkets/");
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var result = await httpResponseMessage.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<List<UserSibket>>(result);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public async Task<List<Advert>> GetAllAdverts()
        {
            try
            {
                var httpClient = new HttpClient { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Token", token) } };
                HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(baseUrl + "/adverts/");
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var result = await httpResponseMessage.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<List<Advert>>(result);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }


        public async Task<AppVersion> GetAppVersion(string appId){
          try
          {
              var httpClient = new HttpClient { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Token", token) } };
              // The path includes "/api/", unlike the other endpoints. The body is deserialized as
              // one AppVersion object, not as a list.
              HttpResponseMessage httpResponseMessage = await httpClient.GetAsync(baseUrl + "/api/appversion/?appid="+appId);
              if (httpResponseMessage.IsSuccessStatusCode)
              {
                  var result = await httpResponseMessage.Content.ReadAsStringAsync();
                  return JsonConvert.DeserializeObject<AppVersion>(result);
              }
          }
          catch{
          }
          return null;
        }
    }
}
