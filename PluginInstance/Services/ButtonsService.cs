/*
 * Adds a settings button to the front's plugins menu when constructed and opens the configuration
 * editor when it is pressed. The button's subscription is kept in a static CompositeDisposable
 * that Dispose releases. After the editor call returns, CheckModifiedParams verifies the
 * parameters the save reported through ConfigHandler.
 */
using Get.Component.PluginConfigManager;
using PluginInstance.Abstractions;
using PluginInstance.Extensions;
using PluginInstance.Handlers;
using Resto.Front.Api;
using Resto.Front.Api.UI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using PluginInstance.Helpers;

namespace PluginInstance.Services
{
    internal class ButtonsService : IButtonsController
    {
        private static CompositeDisposable _subs;

        public ButtonsService() 
        {
            var subscription = new CompositeDisposable();
            subscription.Add(PluginContext.Operations.AddButtonToPluginsMenu($"{StaticData.InstanceName}: Настройки", ShowPluginSettings));
            _subs = subscription;
        }

        public void ShowPluginSettings((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            try
            {
                // FullLog and IsMainTerminal get the true/false chooser so the editor offers those
                // two options for them.
                var chooserParamsValueList = ConfigHandler.ConfigManager.GetAllParameters<IBaseParameter>().Where(x => x.Name.Equals(StaticData.FullLogParamName) || x.Name.Equals(StaticData.MainTerminalParamName)).ToList();
                foreach (var param in chooserParamsValueList)
                {
                    param.SelectionOptions = PluginSettingsHelper.DefaultChooserForBoolean;
                }
                ConfigHandler.ConfigManager.OpenEditorView(ConfigHandler.ConfigManager.GetAllParameters<IBaseParameter>());
                PluginSettingsHelper.CheckModifiedParams();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex);
                // Any failure is logged and shown to the user as an error popup through the view
                // manager passed in the tuple.
                tuple.viewManager.ShowErrorPopup("Ошибка, при попытке открыть\\отредактировать настройки плагина. Обратитесь в техническую поддержку.");
            }
        }

        public void Dispose()
        {
            _subs?.Dispose();
        }
    }
}
