/*
 * Contract for a disposable service whose ShowPluginSettings receives the front's view manager and
 * receipt printer.
 */
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;

namespace PluginInstance.Abstractions
{
    internal interface IButtonsController : IDisposable
    {
        void ShowPluginSettings((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple);
    }
}
