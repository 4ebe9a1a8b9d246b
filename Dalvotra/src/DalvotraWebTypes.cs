using System;

namespace Dalvotra
{
    /// <summary>
    /// Reply of the token endpoints (OAuth client credentials, social login, guest token) and of
    /// the login call. access_token is "failed" or "not verified" when the app made the object
    /// itself after a failed call; message and type come with the server's login reply.
    /// </summary>
    public class tokenResponse
    {
        public string access_token { get; set; }
        public string message { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// A country as the locations endpoint lists it; states point to it by id.
    /// </summary>
    public class CountryInformation
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// One dealer of a dealer search. latitude and longitude are strings, parsed by the map page.
    /// </summary>
    public class Dealers
    {
        public string name { get; set; }
        public string address { get; set; }
        public DealerPostal_Code postal_code { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
    }

    /// <summary>
    /// New account form, sent as form fields.
    /// </summary>
    public class RegisterUser
    {
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string password { get; set; }
        public string password_confirmation { get; set; }
        public string originated_from { get; set; }
    }

    /// <summary>
    /// The server's messages for each field of a rejected RegisterUser; a field with no errors
    /// stays null.
    /// </summary>
    public class RegisterUserErrorArray
    {
        public string[] name { get; set; }
        public string[] email { get; set; }
        public string[] phone { get; set; }
        public string[] password { get; set; }
    }

    /// <summary>
    /// Grants another user access to a registered product, sent as form fields. owner is "1" for
    /// an owner and "0" for a guest.
    /// </summary>
    public class CreateUserRegistration
    {
        public string registration_id { get; set; }
        public string owner { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string access_expires_at { get; set; }
    }

    /// <summary>
    /// Contact form, sent as form fields; state_id and contact_product_category_id are the ids
    /// picked from the server's lists.
    /// </summary>
    public class SupportRequestWebServer
    {
        public string name { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string street { get; set; }
        public string city { get; set; }
        public string postal_code { get; set; }
        public string state_id { get; set; }
        public string message { get; set; }
        public string originated_from { get; set; }
        public string contact_product_category_id { get; set; }
    }

    /// <summary>
    /// Reply of the TV station lookup by position. On failure the app sets LogoRootPath to
    /// "error" and puts the reason in Precision.
    /// </summary>
    public class TitanTVData
    {
        public StationInformation[] Stations { get; set; }
        public string LogoRootPath { get; set; }
        public string Location { get; set; }
        public string Precision { get; set; }
    }

    /// <summary>
    /// One station (tower) of a TitanTVData reply with the channels it carries.
    /// </summary>
    public class StationInformation
    {
        public string CallSign { get; set; }
        public string RFChannel { get; set; }
        public string Distance { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public ChannelInfo[] Channels { get; set; }
    }

    /// <summary>
    /// Reply of the ConnecT unit to a GPS request over UDP; an empty object when none came.
    /// </summary>
    public class UDPGPSMessage
    {
    }
}
