// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;
using System.IO;
using System.Reactive.Subjects;

namespace FrontHost
{
    public class HostNotificationService : INotificationService
    {
        private readonly TextWriter _output;
        private readonly Subject<(IReceiptPrinter printer, IViewManager vm)> _cafeSessionClosing = new Subject<(IReceiptPrinter printer, IViewManager vm)>();

        public HostNotificationService(TextWriter output)
        {
            _output = output;
        }

        public IObservable<(IReceiptPrinter printer, IViewManager vm)> CafeSessionClosing => _cafeSessionClosing;

        public void CloseCafeSession() => _cafeSessionClosing.OnNext((new ConsoleReceiptPrinter(), new ConsoleViewManager(_output)));
    }
}
