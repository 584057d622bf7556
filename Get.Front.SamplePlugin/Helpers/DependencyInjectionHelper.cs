/*
 * Builds one static service provider that the plugin's static helpers resolve services from.
 * Initialize must run before GetService or GetScopedService, which throw InvalidOperationException
 * otherwise. It reads SettingsHelper.UpdaterType at that moment, so settings must already be
 * overridden for the file's updater type to take effect.
 */
using Data;
using Data.Abstractions;
using Data.Enums;
using Get.Front.SamplePlugin.Abstractions;
using Get.Front.SamplePlugin.Services;
using Get.Front.SamplePlugin.Services.Updaters;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Get.Front.SamplePlugin.Helpers
{
	public static class DependencyInjectionHelper
	{
		private static IServiceProvider _serviceProvider;

		public static void Initialize()
		{
			var services = new ServiceCollection();

			// One implementation registered under two interfaces gives two separate singleton
			// instances, one per registration.
			services.AddSingleton<IPluginLogger, IikoSdkPluginLoggingService>();
			services.AddSingleton<ILoggerService, IikoSdkPluginLoggingService>();
			services.AddSingleton<IPluginInstanceHandler, MefPluginInstanceHandler>();
			services.AddSingleton<IConsoleAppHandler, ConsoleAppHandler>();

			services.AddScoped<IExternalServiceClient, Data.ExternalServiceClients.RepositoryExternalServiceClient>();

			// If the type matches none of these cases, no IUpdateService is registered and
			// resolving it returns null.
			switch (SettingsHelper.UpdaterType)
			{
				case UpdaterType.Stub:
					services.AddSingleton<IUpdateService, StubUpdateService>();
					break;
				case UpdaterType.Repository:
					services.AddSingleton<IUpdateService, RepositoryAutoUpdateService>();
					break;
				case UpdaterType.Server:
					services.AddSingleton<IUpdateService, ServerUpdateService>();
					break;
			}

			_serviceProvider = services.BuildServiceProvider();
		}

		public static T GetService<T>()
		{
			if (_serviceProvider == null)
			{
				throw new InvalidOperationException("DI container has not been initialized. Call DependencyInjectionHelper.Initialize before using it.");
			}

			return _serviceProvider.GetService<T>();
		}

		public static T GetScopedService<T>()
		{
			if (_serviceProvider == null)
			{
				throw new InvalidOperationException("DI container has not been initialized. Call DependencyInjectionHelper.Initialize before using it.");
			}
			// Each call opens a new scope, so scoped services such as IExternalServiceClient come
			// back as a fresh instance every time.
			return _serviceProvider.CreateScope().ServiceProvider.GetService<T>();
		}
	}
}
