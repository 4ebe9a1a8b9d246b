/*
 * Callback passing an iduStatus string, matching the Traveler UpdateIDUStatus signature.
 */
namespace Dalvotra.ViewModels.Trav
{
    public delegate void SendIDUStatusToView(string iduStatus); 
}
