// Stand-in for iikoFront, the host program of the plugin: it does the host's part and no more.
using Resto.Front.Api.UI;
using System.IO;

namespace FrontHost
{
    /// <summary>
    /// Popups are printed.
    /// </summary>
    public class ConsoleViewManager : IViewManager
    {
        private readonly TextWriter _output;

        public ConsoleViewManager(TextWriter output)
        {
            _output = output;
        }

        public void ShowOkPopup(string title, string message) => _output.WriteLine($"[popup] {title}: {message}");

        public void ShowErrorPopup(string message) => _output.WriteLine($"[error popup] {message}");
    }
}
