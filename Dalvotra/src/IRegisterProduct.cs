/*
 * Contract for product registration. It covers normal and guest registration, where the guest form
 * also takes a temporary token. It also lists registrations, creates and recovers QR codes, and
 * deletes or nicknames a registration by its ID.
 */
namespace Dalvotra
{
    public interface IRegisterProduct
    {
        RegisterProductErrorMsg registerProduct(RegisterProductClass registerProduct);
        RegisterProductErrorMsg guestRegisterProduct(GuestRegisterProductClass guestRegisterProduct, string tempToken);
        RegisteredProducts GetRegisteredProducts();
        RegisterQR registerQR(RegisterProductClass registerProduct);
        string DeleteRegistration(string registraitionID);
        QRCodes recoverQR(string id);
        string AddNickname(string registrationID, string nickname);
    }
}
