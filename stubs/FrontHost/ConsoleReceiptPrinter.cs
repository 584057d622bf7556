// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Resto.Front.Api.UI;

namespace FrontHost
{
    /// <summary>
    /// The terminal has no receipt printer here.
    /// </summary>
    public class ConsoleReceiptPrinter : IReceiptPrinter
    {
    }
}
