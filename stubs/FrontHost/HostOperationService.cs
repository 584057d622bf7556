// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Windows.Forms;

namespace FrontHost
{
    /// <summary>
    /// The plugins menu, the messages to the cashier and the terminal's data from CashServer/terminal.json.
    /// </summary>
    public class HostOperationService : IOperationService
    {
        private readonly TextWriter _output;
        private readonly TerminalData _terminal;
        private readonly List<(string Caption, Action<(IViewManager, IReceiptPrinter)> Callback)> _menu = new List<(string, Action<(IViewManager, IReceiptPrinter)>)>();
        private bool _isCafeSessionClosed;

        public HostOperationService(string front, TextWriter output)
        {
            _output = output;
            _terminal = JsonConvert.DeserializeObject<TerminalData>(File.ReadAllText(Path.Combine(front, "CashServer", "terminal.json")));
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            var button = (caption, callback);
            lock (_menu)
            {
                _menu.Add(button);
            }

            return Disposable.Create(() =>
            {
                lock (_menu)
                {
                    if (_menu.Remove(button)) _output.WriteLine($"[menu] removed: {caption}");
                }
            });
        }

        public void PrintMenu()
        {
            lock (_menu)
            {
                _output.WriteLine("[menu]" + string.Concat(_menu.Select((x, i) => $"{Environment.NewLine}  {i + 1}. {x.Caption}")));
            }
        }

        /// <summary>
        /// Presses the button of that number in the menu.
        /// </summary>
        public bool PressButton(int number)
        {
            Action<(IViewManager, IReceiptPrinter)> callback;
            lock (_menu)
            {
                if (number < 1 || number > _menu.Count) return false;
                callback = _menu[number - 1].Callback;
            }

            var context = SynchronizationContext.Current;
            callback((new ConsoleViewManager(_output), new ConsoleReceiptPrinter()));
            // A window the button showed installs the WinForms context on this thread: its closed windows are let go
            // and the thread gets back the context it had, as a host whose UI runs on does.
            if (SynchronizationContext.Current == context) return true;
            Application.DoEvents();
            SynchronizationContext.SetSynchronizationContext(context);
            return true;
        }

        public void AddNotificationMessage(string message, string source) => _output.WriteLine($"[notification] {source}: {message}");

        public void AddWarningMessage(string message, string source) => _output.WriteLine($"[warning] {source}: {message}");

        public void AddErrorMessage(string message, string source) => _output.WriteLine($"[error] {source}: {message}");

        public IRestaurant GetHostRestaurant() => _terminal.Restaurant;

        public ITerminalsGroup GetHostTerminalsGroup() => _terminal.TerminalsGroup;

        public ITerminal GetHostTerminal() => _terminal.Terminal;

        public IHostTerminalSettings GetHostTerminalSettings() => _terminal.TerminalSettings;

        public bool IsAllCafeSessionsClosed() => _isCafeSessionClosed;

        public void CloseCafeSession()
        {
            _isCafeSessionClosed = true;
            _output.WriteLine("[host] the cafe session is closed");
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            return _terminal.Users.FirstOrDefault(x => x.Pin == pin) ?? throw new UnauthorizedAccessException("No user has this PIN");
        }
    }
}
