// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
namespace Resto.Front.Api.UI
{
    public interface IReceiptPrinter
    {
    }
}
