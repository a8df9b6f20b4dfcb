// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices): the autodiscover calls ZalvoRa makes,
// answered by the in-process Exchange server stand-in (ExchangeServer.cs) that holds the mailbox.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using StandIn;

namespace Microsoft.Exchange.WebServices.Data
{
    public class WebCredentials
    {
        internal readonly NetworkCredential Credential;
        public WebCredentials(string username, string password) { Credential = new NetworkCredential(username, password); }
    }

    public class ExchangeService
    {
        public WebCredentials Credentials { get; set; }
        /// <summary>
        /// Timeout is only stored here and no call reads it, unlike the EWS library, where it
        /// limits each request in milliseconds.
        /// </summary>
        public int Timeout { get; set; }
        public Uri Url { get; set; }

        public void AutodiscoverUrl(string emailAddress) => Url = ExchangeServer.Autodiscover(emailAddress, Credentials?.Credential).Url;
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    using Microsoft.Exchange.WebServices.Data;

    public enum UserSettingName { SupportedVersions }

    public class GetUserSettingsResponse
    {
        public Dictionary<UserSettingName, object> Settings { get; set; }
    }

    public class AutodiscoverService
    {
        public WebCredentials Credentials { get; set; }

        public GetUserSettingsResponse GetUserSettings(string userSmtpAddress, params UserSettingName[] userSettingNames)
        {
            var server = ExchangeServer.Autodiscover(userSmtpAddress, Credentials?.Credential);
            return new GetUserSettingsResponse { Settings = userSettingNames.ToDictionary(n => n, n => (object)server.Versions) };
        }
    }
}
