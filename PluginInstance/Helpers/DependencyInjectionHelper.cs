using Get.Front.SamplePlugin.Abstractions;
using Get.Front.SamplePlugin.Services;
using Microsoft.Extensions.DependencyInjection;
using PluginInstance.Abstractions;
using PluginInstance.Services;
using System;

namespace PluginInstance.Helpers
{
    /// <summary>
    /// Provides methods for managing DI container and creating services.
    /// </summary>
    public static class DependencyInjectionHelper
    {
        /// <summary>
        /// The provider is null until Initialize runs. Calling Initialize again replaces the
        /// provider with a new one, which creates new singletons.
        /// </summary>
        private static IServiceProvider _serviceProvider;

        /// <summary>
        /// Initializes the DI container. Required before calling methods getting access to *Service provider.
        /// </summary>
        public static void Initialize()
        {
            var services = new ServiceCollection();
            services.AddSingleton<IPluginLogger, IikoSdkPluginLoggingService>();
            services.AddSingleton<IButtonsController, ButtonsService>();

            // Singletons are built lazily, on first resolution, not here.
            _serviceProvider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Gets a service of the specified type. Make sure to call DependencyInjectionHelper.Initialize before using this method.
        /// </summary>
        /// <typeparam name="T">The type of service to retrieve.</typeparam>
        /// <returns>A service of the specified type.</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the DI container has not been initialized. Make sure to call DependencyInjectionHelper.Initialize before using this method.
        /// </exception>
        public static T GetService<T>()
        {
            if (_serviceProvider == null)
            {
                throw new InvalidOperationException("DI container has not been initialized. Call DependencyInjectionHelper.Initialize before using it.");
            }

            // This returns default(T) when T is not registered; it does not throw.
            return _serviceProvider.GetService<T>();
        }

        /// <summary>
        /// Generates a service of the specified type. Before generating such service, a scope is created. Make sure to call DependencyInjectionHelper.Initialize before using this method.
        /// </summary>
        /// <typeparam name="T">The type of service to generate.</typeparam>
        /// <returns>A service of the specified type.</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if the DI container has not been initialized. Make sure to call DependencyInjectionHelper.Initialize before using this method.
        /// </exception>
        public static T GetScopedService<T>()
        {
            if (_serviceProvider == null)
            {
                throw new InvalidOperationException("DI container has not been initialized. Call DependencyInjectionHelper.Initialize before using it.");
            }

            // The created scope is never disposed, so every call leaves it open.
            return _serviceProvider.CreateScope().ServiceProvider.GetService<T>();
        }
    }
}
