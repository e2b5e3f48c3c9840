/*
 * Fills the FreshIOC container with the app's services at startup. Many registrations resolve
 * earlier ones immediately, so their order matters. Platform-specific implementations are fetched
 * once from the Xamarin.Forms DependencyService and registered as instances. Several objects are
 * registered under more than one type so all users share one instance. The operation manager is
 * exposed twice: wrapped with user notifications as IOperationManager, and bare as
 * IOperationManagerAdmin. The offline-operation listener forwards completion events to
 * MessagingCenter.
 */
using System;
using System.Reactive.Linq;
using Akavache;
using FreshMvvm;
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Authorization;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Repository;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Services.Login;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Caltevia.Manager.Mobile.Forms.OperationsNew;
using Caltevia.Manager.Mobile.OperationsNew;
using Caltevia.Manager.Mobile.ServerIntegration.RestClient;

namespace Caltevia.Manager.Mobile.Forms.Startup
{
    public static class IocConfigure
    {
        public static void Configure(ConnectionState initialConnectivity)
        {
            // The current-user provider goes first because the caches, ObjectCache and
            // LocalRepository below resolve it at once.
            FreshIOC.Container.Register<ICurrentUserProvider, FormsAppCurrentUserProvider>();
            
            FreshIOC.Container.Register<IConnectionStatusProvider, ConnectionStatusProvider>();
            FreshIOC.Container.Register<IPhoneConnectivity, PhoneConnectivity>();
            FreshIOC.Container.Register<IMessageCenter, FormsMessageCenter>();
            FreshIOC.Container.Register<ILocalization, FormsAppLocalization>();
            FreshIOC.Container.Register<IUserNotifier, FormsAppUserNotifier>();
            FreshIOC.Container.Register<INotificationService, NotificationService>();
            FreshIOC.Container.Register<ISecureStorage, XamarinEssentialsSecureStorage>();
            FreshIOC.Container.Register<IBackendAddressManager, BackendAddressManager>();

            // Authorization + Rest Client

            FreshIOC.Container.Register<IRestClient, GMRestClient>();
            FreshIOC.Container.Register<IAuthenticator, Authenticator>();
            FreshIOC.Container.Register<IPreferredBackendAddressResolver, PreferredIdpAddressResolver>();
            FreshIOC.Container.Register<ILoginService, LoginService>();

            FreshIOC.Container.Register<IOfflineOperationListener, OfflineOperationQueueListener>();

            FreshIOC.Container.Register<IUsageLogging, GMUsageLogger>();

            FreshIOC.Container.Register<ISecureCache, SecureCache>();
            FreshIOC.Container.Register<ISchedulerProvider, SchedulerProvider>();
            // Both caches are built now with the already registered scheduler and user provider,
            // on Akavache's LocalMachine blob cache, and registered as instances.
            FreshIOC.Container.Register<IOperationCache>(new OperationCache(FreshIOC.Container.Resolve<ISchedulerProvider>(),
                                                                            BlobCache.LocalMachine,
                                                                            FreshIOC.Container.Resolve<ICurrentUserProvider>()));
            FreshIOC.Container.Register<IAuditCache>(new AuditCache(FreshIOC.Container.Resolve<ISchedulerProvider>(),
                                                                    BlobCache.LocalMachine,
                                                                    FreshIOC.Container.Resolve<ICurrentUserProvider>()));
            FreshIOC.Container.Register<IGMCache, GMCache>();
            FreshIOC.Container.Register<IGMApi, GMApi>();
            FreshIOC.Container.Register<IAuditRepository, AuditRepository>();
            FreshIOC.Container.Register<IConnectionStatusChecker, ConnectionStatusChecker>();
            // Each platform implementation is looked up once here, and whatever DependencyService
            // returns is registered as the instance.
            FreshIOC.Container.Register<IDeviceNotificationSender>(DependencyService.Get<IDeviceNotificationSender>());
            FreshIOC.Container.Register<IAttachmentManager>(DependencyService.Get<IAttachmentManager>());
            FreshIOC.Container.Register<IErrorLogger>(DependencyService.Get<IErrorLogger>());
            FreshIOC.Container.Register<IToast>(DependencyService.Get<IToast>());
            FreshIOC.Container.Register<INotificationRegistration>(DependencyService.Get<INotificationRegistration>());
            FreshIOC.Container.Register<IOAuth2ClientIdentityProvider>(DependencyService.Get<IOAuth2ClientIdentityProvider>());
            FreshIOC.Container.Register<IRuntimeInformation>(DependencyService.Get<IRuntimeInformation>());

            // Authorization
            FreshIOC.Container.Register<ITokenRequestClient, HttpTokenRequestClient>();
            // The instance resolved now for IAuthenticator is also registered as
            // IAuthenticationProvider, which the API client resolves next.
            FreshIOC.Container.Register<IAuthenticationProvider>(FreshIOC.Container.Resolve<IAuthenticator>());
            
            // Api
            var gmApiClient = new GMApiClient(
                FreshIOC.Container.Resolve<IAuthenticationProvider>(),
                FreshIOC.Container.Resolve<IRestClient>(),
                FreshIOC.Container.Resolve<ILocalization>(),
                FreshIOC.Container.Resolve<IBackendAddressManager>());
            // One GMApiClient serves three registrations, so API, ping and transfer-rate users
            // share its state.
            FreshIOC.Container.Register<GMApiClient>(gmApiClient);
            FreshIOC.Container.Register<IGMPingClient>(gmApiClient);
            FreshIOC.Container.Register<ITransferRateSource>(gmApiClient);

            // The logger is kept in a local because LocalNotificationService is built with it at
            // the end.
            var loggerService = DependencyService.Get<IDebugLogger>();
            FreshIOC.Container.Register<IDebugLogger>(loggerService);

            var cache = new ObjectCache(FreshIOC.Container.Resolve<ICurrentUserProvider>(),
                                        FreshIOC.Container.Resolve<IConnectionStatusProvider>());
            FreshIOC.Container.Register<ObjectCache>(cache);

            // The repository is built by hand with the shared API client and object cache. One
            // instance is registered both as LocalRepository and as
            // ILocalRepositoryOperationsAdmin.
            var repo = new LocalRepository(gmApiClient,
                                           cache,
                                           FreshIOC.Container.Resolve<ICurrentUserProvider>(),
                                           FreshIOC.Container.Resolve<IConnectionStatusProvider>(),
                                           FreshIOC.Container.Resolve<IUserNotifier>(),
                                           FreshIOC.Container.Resolve<ILocalization>(),
                                           FreshIOC.Container.Resolve<IOfflineOperationListener>());
            FreshIOC.Container.Register<LocalRepository>(repo);
            FreshIOC.Container.Register<ILocalRepositoryOperationsAdmin>(repo);
            FreshIOC.Container.Register<IAppStartupService, AppStartupService>();


            // The connectivity state passed to Configure is handed only to the operation manager.
            var operationManager = new OperationManager(
                FreshIOC.Container.Resolve<IGMCache>(),
                FreshIOC.Container.Resolve<IGMApi>(),
                initialConnectivity
            );
            // Translations are read from App.CurrentApp, so the app object must exist before
            // Configure runs.
            var userNotificationProvider = new UserNotificationProvider(
                repo,
                FreshIOC.Container.Resolve<IGMCache>(),
                App.CurrentApp.Translations
            );
            var notifyingOperationManager = new NotifyingOperationManager(
                operationManager,
                FreshIOC.Container.Resolve<IUserNotifier>(),
                userNotificationProvider
            );
            // Ordinary callers get the notifying wrapper. Admin callers such as
            // AppOperationService get the bare manager and send their own toasts.
            FreshIOC.Container.Register<IOperationManager>(notifyingOperationManager);
            FreshIOC.Container.Register<IOperationManagerAdmin>(operationManager);
            
            FreshIOC.Container.Register(new TimeService(TimeSpan.Zero));
            // UsageLogMessages is resolved from the registrations above, then registered as that
            // instance so later resolutions reuse it.
            FreshIOC.Container.Register(FreshIOC.Container.Resolve<UsageLogMessages>());

            // With this registration in place, NotificationService can resolve
            // LocalNotificationService instead of building its fallback.
            FreshIOC.Container.Register(new LocalNotificationService(repo, loggerService));
        }
    }

    /// <summary>
    /// Receives the repository's offline-operation completion callback and rebroadcasts it as a
    /// MessagingCenter message on the main thread.
    /// </summary>
    public class OfflineOperationQueueListener : IOfflineOperationListener
    {
        /// <summary>
        /// The main-thread task is not awaited, so the method returns before subscribers run.
        /// </summary>
        public void OfflineOperationsExecuted(DataUpdatedArgs args) =>
            Device.InvokeOnMainThreadAsync(() => MessagingCenter.Send<IOfflineOperationListener, DataUpdatedArgs>(this, Messaging.OfflineOperationsExecuted, args));
    }
}
