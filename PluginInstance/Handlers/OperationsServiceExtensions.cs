/*
 * Authenticates with the configured pin; on any failure it shows the operator an error message and
 * returns null instead of throwing, so callers test the result for null.
 */
using PluginInstance.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using System;

namespace PluginInstance.Handlers
{
    internal static class OperationsServiceExtensions
    {
        internal static ICredentials TryGetCredentials(this IOperationService operationService)
        {
            try
            {
                return operationService.AuthenticateByPin(PluginSettingsHelper.Pin);
            }
            catch (Exception)
            {
                operationService.AddErrorMessage("Некорректный пин-код. Исправьте настройки конфигурации либо обратитесь в техническую поддержку.", StaticData.InstanceName);
                return null;
            }
        }
    }
}
