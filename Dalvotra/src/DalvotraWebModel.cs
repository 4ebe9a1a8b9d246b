/*
 * Plain data classes that mirror the JSON bodies sent to and read back from the web server.
 * Request shapes such as LoginServer, authToken, RegisterProductClass, GuestRegisterProductClass
 * and CreateGeofence sit beside reply shapes such as DalvotraWebServer and the registration, QR,
 * geofence and error classes. Apart from RegisterProductClass.ResetApp no member holds logic;
 * classes only nest one another, so a reply is read by walking from its root object down through
 * properties. No attributes map names, so each property name must match its JSON key. Most values,
 * ids, dates and flags included, are strings, while a few ids and the isSuccessful, verified and
 * current_user flags are int or bool and fall back to 0 or false when absent.
 */
using System;

namespace Dalvotra
{
    /// <summary>
    /// This is one envelope for many server replies. Each reply fills only its own arrays, and
    /// every other member stays null.
    /// </summary>
    public class DalvotraWebServer
    {
        /// <summary>
        /// Each array stays null unless the reply carries that key, so check for null before
        /// iterating, not only for zero length.
        /// </summary>
        public ProductCategoryInformation[] productCategories { get; set; }

        public CountryInformation[] countries { get; set; }

        public StateInformation[] states { get; set; }

        public DataContent[] coordinates { get; set; }

        /// <summary>
        /// A single object rather than an array, unlike the members around it.
        /// </summary>
        public tokenResponse tokenResponse { get; set; }

        public ProductInformationClass[] products { get; set; }

        public RetailerInfoClass[] retailers { get; set; }

        public ProviderInfoClass[] providers { get; set; }

        public RegisteredInformation[] registrations { get; set; }

        public OTAUpdate[] updates { get; set; }

        public DeepLink deep_link { get; set; }

        /// <summary>
        /// documents reuses OTAUpdate, so documents carry only id and version.
        /// </summary>
        public OTAUpdate[] documents { get; set; }

        /// <summary>
        /// UnitTypes.id is a string, the same form as CreateGeofence.unit_of_measure_id.
        /// </summary>
        public UnitTypes[] unitOfMeasures { get; set; }
        public Dealers[] dealers { get; set; }
        public DealerTypes[] dealerTypes { get; set; }
        public Types[] types { get; set; }

        /// <summary>
        /// Declared with System.String, the same type as the string keyword used elsewhere; the
        /// using directive at the top serves it.
        /// </summary>
        public String comment { get; set; }

        /// <summary>
        /// An int, so a reply without id deserializes to 0, which cannot be told apart from a real
        /// id of 0.
        /// </summary>
        public int id { get; set; }
    }

    /// <summary>
    /// owner, create_code and access_expires_at are all strings, so no date or code format is
    /// checked on this side.
    /// </summary>
    public class UpdateUserRegistration { 

        public string owner { get; set; }
        /// <summary>
        /// The initializer runs before deserialization. A reply that lacks originated_from
        /// therefore keeps this default instead of null.
        /// </summary>
        public string originated_from { get; set; } = "app.dalvotra.io";
        public string create_code { get; set; }
        public string access_expires_at { get; set; }

     }

    /// <summary>
    /// This class and DeleteAuthorizedResponse have identical members; since JSON maps by key,
    /// either could read the other's reply.
    /// </summary>
    public class UpdateAuthorizedResponse {
        public string message { get; set; }
        public bool isSuccessful { get; set; }

    }

    public class DeleteAuthorizedResponse
    {
        public string message { get; set; }
        public bool isSuccessful { get; set; }

    }

    /// <summary>
    /// Unlike the two classes above, this also carries statusCode, as a string, so parse it before
    /// any numeric check.
    /// </summary>
    public class VerifyURResponse {
        public string message { get; set; }
        public string statusCode { get; set; }
        public bool isSuccessful { get; set; }

    }

    /// <summary>
    /// message and pairing_code start null; only originated_from starts with a value.
    /// </summary>
    public class VerifyUserRegistration {
        public string message { get; set; }
        /// <summary>
        /// The same default applies here as in UpdateUserRegistration.
        /// </summary>
        public string originated_from { get; set; } = "app.dalvotra.io";
        public string pairing_code { get; set; }
    }

    /// <summary>
    /// isSuccessful is a bool, so a reply without it reads as false.
    /// </summary>
    public class UserRegistrationsArray {
        /// <summary>
        /// When the reply omits the array it stays null, so isSuccessful alone does not show the
        /// array can be iterated.
        /// </summary>
        public UserRegistrations[] userRegistrations { get; set; }
        public bool isSuccessful { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Each entry nests the V2 registration shape, so the product is read from
    /// registration.product, not from redacted_ keys.
    /// </summary>
    public class UserRegistrations
    {
        public string message { get; set; }
        public string identifier { get; set; }
        public string owner { get; set; }
        /// <summary>
        /// A bool, so a missing verified key reads as not verified.
        /// </summary>
        public bool verified { get; set; }
        public string access_expires_at { get; set; }
        public RedactedRegistrationV2 registration { get; set; }
    }

    /// <summary>
    /// There are two generations of these shapes. V1 uses redacted_product and redacted_thumbnail,
    /// while V2 uses product and thumbnail. Deserializing into the wrong generation leaves those
    /// members null.
    /// </summary>
    public class RedactedRegistration {
        /// <summary>
        /// serial_number sits beside the product at this level, not inside it.
        /// </summary>
        public string serial_number { get; set; }
        public Redacted_ProductInformation redacted_product { get; set; }
    }

    public class RedactedRegistrationV2
    {
        public string serial_number { get; set; }
        public Redacted_ProductInformationV2 product { get; set; }
    }

    public class QRDetails
    {
        public string identifier { get; set; }
        /// <summary>
        /// product_id is a string here while ProductInformationClass.id is an int, so matching
        /// product 5 means comparing "5" with 5 after a conversion.
        /// </summary>
        public string product_id { get; set; }
        /// <summary>
        /// Reaching onboarding_processes goes through qrCodeType and description, either of which
        /// is null when its key is missing.
        /// </summary>
        public Types qrCodeType { get; set; }
        public Redacted_ProductInformation redacted_product { get; set; }
    }

    /// <summary>
    /// QRDetailsV2 carries id and a variant that holds the product. QRDetails carries product_id
    /// and redacted_product directly.
    /// </summary>
    public class QRDetailsV2
    {
        public string identifier { get; set; }
        public string id { get; set; }
        public Types qrCodeType { get; set; }
        /// <summary>
        /// The product is reached as variant.product, so a null variant hides both the product and
        /// its capabilities.
        /// </summary>
        public QRVariantV2 variant { get; set; }
    }

    /// <summary>
    /// The same Types class is used for QR code types and for the types list in DalvotraWebServer.
    /// </summary>
    public class Types {
        public string identifier { get; set; }
        public typeDescription description { get; set; }
    }
    public class typeDescription
    {
        public string[] onboarding_processes { get; set; }
    }

    /// <summary>
    /// Channel numbers are strings, so sorting them as text puts "10" before "2".
    /// </summary>
    public class ChannelInfo
    {
        public string CallSign { get; set; }
        public string Network { get; set; }
        public string NetworkLogo { get; set; }
        public string MajorChannelNumber { get; set; }
        public string MinorChannelNumber { get; set; }
    }

    public class DealerTypes {
        public string name { get; set; }
        public string id { get; set; }

    }
    /// <summary>
    /// Dealer location nests postal code, county and state, so a state name is read as
    /// county.state.name with a null check at each step.
    /// </summary>
    public class DealerPostal_Code {
        public string city { get; set; }
        public DealerCounty county { get; set; }
    }

    public class DealerCounty {
        public DealerState state { get; set; }
    }

    public class DealerState {
        public string name { get; set; }
        public string code { get; set; }
    }

    /// <summary>
    /// The geofence list is nested under data, not at the root.
    /// </summary>
    public class GetGeoFence {

        /// <summary>
        /// The reply's root is an object with data, so deserialize into GetGeoFence; reading it
        /// straight into GeoFenceInformation[] would not match.
        /// </summary>
        public GeoFenceInformation[] data { get; set; }

    }

    public class GeoFenceInformation
    {
        public string id { get; set; }
        public string geofence_type_id { get; set; }
        public string nickname { get; set; }
        /// <summary>
        /// This list form uses redacted_ keys while SpecificGeoFenceInformation uses attributes, so
        /// neither class fills the other's arrays.
        /// </summary>
        public GeofenceAttributes[] redacted_attributes { get; set; }
        public GeofenceRegistrations[] redacted_registrations { get; set; }
        /// <summary>
        /// enforced is a string inside a nested object, not a bool at this level.
        /// </summary>
        public GeofenceEnforcements current_enforcement { get; set; }
    }

    /// <summary>
    /// url, content and error are all strings; check each for null, since nothing here ties one to
    /// the others.
    /// </summary>
    public class PolicyURL{
        public string url { get; set; }
        public string content { get; set; }
        public string error { get; set; }
    }
    /// <summary>
    /// This is the detail form of a geofence. It has attributes and coordinates but no redacted
    /// registrations or enforcement.
    /// </summary>
    public class SpecificGeoFenceInformation
    {
        public string id { get; set; }
        public string geofence_type_id { get; set; }
        public string nickname { get; set; }
        public GeofenceAttributes[] attributes { get; set; }
        public GeofenceCoordinates[] coordinates { get; set; }
    }

    public class GeofenceEnforcements
    {
        public string enforced { get; set; }
    }

    public class GeofenceRegistrations
    {
        public string id { get; set; }
        public string serial_number { get; set; }
    }

    public class GeofenceAttributes
    {
        public string name { get; set; }
        /// <summary>
        /// Each attribute's value sits under pivot with geofence_type_requirement_id, so it is read
        /// as pivot.value.
        /// </summary>
        public GeofencePivot pivot { get; set; }
    }

    public class GeofenceCoordinates
    {
        public string latitude { get; set; }
        public string longitude { get; set; }
    }

    public class GeofencePivot
    {
        public string geofence_type_requirement_id { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// Links sit under mobile_apps, one entry per app, each with its own provider, attribute list,
    /// button and preview.
    /// </summary>
    public class DeepLink {
        public MobileApps[] mobile_apps { get; set; }
    }

    public class MobileApps
    {
        public string name { get; set; }
        public  MobileAppProvider mobile_app_provider { get; set; }
        public Attributes[] attributes { get; set; }
        public MobileButton mobile_button { get; set; }
        public MobilePreview mobile_preview { get; set; }

    }
    /// <summary>
    /// id and version are strings, so compare versions as text only for equality; ordering them
    /// needs parsing.
    /// </summary>
    public class OTAUpdate
    {
        public string id { get; set; }
        public string version { get; set; }
    }

    /// <summary>
    /// url and errormsg are independent strings; check both for null.
    /// </summary>
    public class OTAURL{
        public string url { get; set; }
        public string errormsg { get; set; }
    }

    public class MobilePreview
    {
        public string filename { get; set; }
    }

    public class MobileButton
    {
        public string filename { get; set; }
    }
    public class MobileAppProvider {
        public string name { get; set; }
    }
    public class Attributes {
        public string deep_link_uri { get; set; }
        public string app_store_url { get; set; }

    }

    /// <summary>
    /// This class and RetailerInfoClass have an int id, while RegisterProductClass holds
    /// provider_id and retailer_id as strings, so id 5 must be written as "5" to fill them.
    /// </summary>
    public class ProviderInfoClass
    {
        public int id { get; set; }
        public string name { get; set; }
    }
    public class ProductInformationClass
    {
        public int id { get; set; }
        public string short_title { get; set; }
        public string model_number { get; set; }
        public string title { get; set; }
    }
    public class RetailerInfoClass
    {
        public int id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// The two error envelopes share message but differ in errors; RegisterProductErrorMsg uses
    /// RegisterProductError, whose members are per-field string arrays.
    /// </summary>
    public class RegisterUserErrorMsg {
        public string message { get; set; }
        public RegisterUserErrorArray errors { get; set; }
    }

    public class RegisterProductErrorMsg
    {
        public string message { get; set; }
        public RegisterProductError errors { get; set; }
    }
    public class StateInformation
    {
        public int id { get; set; }
        /// <summary>
        /// Each state nests its full country object rather than a country id.
        /// </summary>
        public CountryInformation country { get; set; }
        public string name { get; set; }
        public string code { get; set; }
        public string fips { get; set; }
    }
    public class ProductCategoryInformation
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
    }


    /// <summary>
    /// SN appears both here and inside data, and the two are separate properties.
    /// </summary>
    public class MessageContent
    {
        public string SN { get; set; }
        /// <summary>
        /// data uses the same DataContent shape as DalvotraWebServer.coordinates.
        /// </summary>
        public DataContent data { get; set; }
        public string timestamp { get; set; }
    }
    /// <summary>
    /// Long, Lat, Alt and TS are strings, so convert them before doing any numeric use.
    /// </summary>
    public class DataContent
    {
        public string Long { get; set; }
        public string Alt { get; set; }
        public string SN { get; set; }
        public string Lat { get; set; }
        public string TS { get; set; }
    }
    /// <summary>
    /// These three keys are the parameter names of an OAuth 2.0 client credentials token request.
    /// </summary>
    public class authToken
    {
        public string client_id { get; set; }
        public string client_secret { get; set; }
        public string grant_type { get; set; }

    }
    /// <summary>
    /// remember_me is a string, not a bool, so it is sent as whatever text the caller sets.
    /// </summary>
    public class LoginServer {
        public string email { get; set; }
        public string password { get; set; }
        public string remember_me { get; set; }
    }


    /// <summary>
    /// The guest form adds name and email and lacks comment, purchase date, offers, gps, id and
    /// nickname; it does not inherit from RegisterProductClass.
    /// </summary>
    public class GuestRegisterProductClass{
        public string name { get; set; }
        public string email { get; set; }
        public string product_id { get; set; }
        public string originated_from { get; set; }
        public string serial_number { get; set; }
        public string provider_id { get; set; }
        public string retailer_id { get; set; }
        public string qr_code_initiated { get; set; }
    }

    /// <summary>
    /// Base of RegisterQR, so any member added here is also sent and read through RegisterQR.
    /// </summary>
    public class RegisterProductClass
    {
        public string product_id { get; set; }
        public string originated_from { get; set; }
        public string serial_number { get; set; }
        public string provider_id { get; set; }
        public string retailer_id { get; set; }
        public string comment { get; set; }
        public string purchased_at { get; set; }
        public string receive_offers { get; set; }
        public string gps_enabled { get; set; }
        public string id { get; set; }
        public string qr_code_initiated { get; set; }
        public string nickname { get; set; }

        /// <summary>
        /// Clears the registration being filled in, so a later scan starts from an empty one.
        /// </summary>
        public void ResetApp()
        {
            // Chained assignment sets each listed property to null in one statement; the two lines
            // together cover all twelve properties of this class.
            product_id = originated_from = serial_number = provider_id = retailer_id = null;
            // Called on a RegisterQR, this clears only the inherited members; qrCodes, product,
            // message and errors keep their values.
            comment = purchased_at = receive_offers = gps_enabled = id = qr_code_initiated = nickname = null;
        }
    }

    /// <summary>
    /// Each member holds the server's messages for the request field of the same name. A field with
    /// no errors stays null, not an empty array.
    /// </summary>
    public class RegisterProductError
    {
        /// <summary>
        /// product_id through nickname mirror RegisterProductClass; email and name at the end
        /// mirror the guest form's extra fields.
        /// </summary>
        public string[] product_id { get; set; }
        public string[] originated_from { get; set; }
        public string[] serial_number { get; set; }
        public string[] provider_id { get; set; }
        public string[] retailer_id { get; set; }
        public string[] comment { get; set; }
        public string[] purchased_at { get; set; }
        public string[] receive_offers { get; set; }
        public string[] gps_enabled { get; set; }
        public string[] id { get; set; }
        public string[] qr_code_initiated { get; set; }
        public string[] nickname { get; set; }
        public string[] email { get; set; }
        public string[] name { get; set; }
    }

    /// <summary>
    /// RegisterQR inherits every registration field, so one object can be both sent and read back
    /// with the reply's qrCodes, product, message and errors.
    /// </summary>
    public class RegisterQR : RegisterProductClass{
        public QRCodes[] qrCodes { get; set; }
        /// <summary>
        /// Uses ProductInformation, the form with both thumbnail_id and thumbnail, not a redacted
        /// shape.
        /// </summary>
        public ProductInformation product { get; set; }
        public string message { get; set; }
        public RegisterProductError errors { get; set; }
    }

    /// <summary>
    /// thumbnail_id and thumbnail are separate keys; a reply carrying one does not fill the other.
    /// </summary>
    public class ProductInformation {
        public string model_number { get; set; }
        public string short_title { get; set; }
        public string title { get; set; }
        public string gps_enabled { get; set; }
        public string thumbnail_id { get; set; }
        public Thumbnail thumbnail { get; set; }
    }

    public class Redacted_ProductInformation
    {
        public string model_number { get; set; }
        public string short_title { get; set; }
        public string title { get; set; }
        public Thumbnail redacted_thumbnail { get; set; }
    }

    public class Redacted_ProductInformationV2
    {
        public string model_number { get; set; }
        public string short_title { get; set; }
        public string title { get; set; }
        public Thumbnail thumbnail { get; set; }
    }

    public class Thumbnail {
        public string filename { get; set; }
    }

    public class QRCodes {
        public string id { get; set; }
        public QRContent content { get; set; }
        public QRVariant variant { get; set; }
    }

    /// <summary>
    /// Unlike QRVariant, this variant carries the product beside its capabilities.
    /// </summary>
    public class QRVariantV2
    {
        public Redacted_ProductInformationV2 product { get; set; }
        public QRCapabilities[] capabilities { get; set; }
    }


    public class QRVariant {
        public QRCapabilities[] capabilities { get; set; }
    }

    public class QRCapabilities {
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Keys absent from a code's content, such as iccid or imei, stay null.
    /// </summary>
    public class QRContent {
        public string ssid { get; set; }
        public string admin_password { get; set; }
        public string network_password { get; set; }
        public string iccid { get; set; }
        public string imei { get; set; }
    }


    /// <summary>
    /// Same registrations key as DalvotraWebServer.registrations, so either class can read that
    /// array.
    /// </summary>
    public class RegisteredProducts
    {
        public RegisteredInformation[] registrations { get; set; }
    }

    public class RegisteredInformation
    {
        public string id { get; set; }
        public string product_id { get; set; }
        public string originated_from { get; set; }
        public string serial_number { get; set; }
        public string provider_id { get; set; }
        public string retailer_id { get; set; }
        public string comment { get; set; }
        public string nickname { get; set; }
        public string purchased_at { get; set; }
        public string receive_offers { get; set; }
        public ProductInformation product { get; set; }
        /// <summary>
        /// redactedQrCodes and userRegistrations are camelCase keys, unlike the snake_case scalars
        /// above them.
        /// </summary>
        public RedactedQRCodes[] redactedQrCodes { get; set; }
        public RedactedUserRegistrations[] userRegistrations { get; set; }
    }

    public class ProductInformationQR
    {
        public string model_number { get; set; }
        public string short_title { get; set; }
    }

    public class RedactedUserRegistrations {
        public string identifier { get; set; }
        public string access_expires_at { get; set; }
        public bool verified { get; set; }
        public RedactedUser redactedUser { get; set; }
        /// <summary>
        /// A bool that reads false when absent, so a reply omitting it marks no entry as the
        /// current user.
        /// </summary>
        public bool current_user { get; set; }
    }

    public class RedactedUser {
        public string id { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// Uses QRVariant, so each code carries only capabilities, not a product.
    /// </summary>
    public class RedactedQRCodes
    {
        public string id { get; set; }
        public Types qrCodeType { get; set; }
        public QRVariant variant { get; set; }
    }

    /// <summary>
    /// Every member is a string, radius and enforced included, so a radius of 100 is sent as "100".
    /// </summary>
    public class CreateGeofence {
        public string geofence_type_id { get; set; }
        public string originated_from { get; set; }
        public string nickname { get; set; }
        public string[] registrations { get; set; }
        /// <summary>
        /// Coordinates are a flat string array, unlike the latitude and longitude pairs in
        /// GeofenceCoordinates.
        /// </summary>
        public string[] coordinates { get; set; }
        public string radius { get; set; }
        public string enforced { get; set; }
        public string unit_of_measure_id { get; set; }

    }

    public class UnitTypes
    {
        public string id { get; set; }
        public string unit_of_measure_type_id { get; set; }
        public string name { get; set; }
    }

    public class ErrorData {
        /// <summary>
        /// ErrCode is a public field with a default, not a property. Newtonsoft.Json serializes
        /// public fields, so it is always sent unless overwritten.
        /// </summary>
        public string ErrCode = "IntAppErr";
        /// <summary>
        /// Only ErrDesc is a property here, and it starts null while ErrCode starts filled.
        /// </summary>
        public string ErrDesc { get; set; }
    }

}
