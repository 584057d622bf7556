// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
using Resto.Front.Api.UI;
using System;

namespace Resto.Front.Api
{
    public interface INotificationService
    {
        IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing { get; }
    }
}
