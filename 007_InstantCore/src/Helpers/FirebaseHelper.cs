using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;

namespace InstantCore.Helpers
{
    /// <summary>
    /// Sends push notifications to a topic through the push service's HTTP endpoint.
    /// </summary>
    public static class FirebaseHelper
    {
        /// <summary>
        /// The push service's send endpoint.
        /// </summary>
        public static string ServiceUrl { get; set; } = "https://fcm.googleapis.com/fcm/send";
        /// <summary>
        /// The server key sent in the Authorization header; none is sent when empty.
        /// </summary>
        public static string ServerKey { get; set; }

        /// <summary>
        /// Posts the message to "/topics/{topic}" with dataJson as its data; withNotification false
        /// sends the data alone, for the app to present. True when the service accepted it.
        /// </summary>
        public static bool SendNotificationToTopic(string topic, string title, string message, string dataJson, bool withNotification = true)
        {
            try
            {
                var body = new JObject
                {
                    ["to"] = "/topics/" + topic,
                    ["data"] = string.IsNullOrEmpty(dataJson) ? new JObject() : JObject.Parse(dataJson)
                };
                body["data"]["title"] = title;
                body["data"]["message"] = message;
                if (withNotification)
                    body["notification"] = new JObject { ["title"] = title, ["body"] = message };
                using (var client = new HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, ServiceUrl)
                    {
                        Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json")
                    };
                    if (!string.IsNullOrEmpty(ServerKey))
                        request.Headers.TryAddWithoutValidation("Authorization", "key=" + ServerKey);
                    var response = client.SendAsync(request).Result;
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
