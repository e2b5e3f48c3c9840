/*
 * When the startup page appears, it initializes the login service and refreshes any notification
 * passed in its init data from the locally stored notifications. It then routes to one of three
 * places: the login page when not signed in, the notifications page when the launch carried an
 * unread notification, or otherwise the favorite portfolios page after starting pending
 * operations. Init must run before the page appears, because it stores the settings that the
 * appearing handler reads.
 */
using Caltevia.Manager.Mobile.Forms.Features.Login;
using Caltevia.Manager.Mobile.Forms.Features.Notifications;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Services.Login;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using FreshMvvm;

namespace Caltevia.Manager.Mobile.Forms.Features
{
   public class StartupPageModel : ApplicationPageModel
   {
      private readonly ILoginService loginService;
      private readonly AppOperationService appOperationService;
      private StartupSettings settings;
      private IDebugLogger logger;
      public StartupPageModel(LocalRepository repo, ILoginService loginService, AppOperationService appOperationService) : base(repo)
      {
         this.loginService = loginService;
         // The logger comes from the Xamarin.Forms DependencyService global instance, not from the
         // constructor arguments.
         logger = Xamarin.Forms.DependencyService.Get<IDebugLogger>( Xamarin.Forms.DependencyFetchTarget.GlobalInstance );

         this.appOperationService = appOperationService;
      }

        public override void Init(object initData)
        {
            base.Init(initData);
            // A null init value, or one of another type, leaves settings null, which the appearing
            // handler treats as a plain start with no notification.
            settings = initData as StartupSettings;
        }

        protected override async Task ViewIsAppearingAsync( object sender, EventArgs e )
        {
	        await base.ViewIsAppearingAsync( sender, e );

	        // Awaited before the login check, so IsLoggedIn below sees the initialized state.
	        await loginService.Initialize();
			
	        if( settings != null && settings.NotificationData != null && settings.NotificationData != string.Empty )
	        {
		        // Runs before routing, so the id and ReadAt used below come from the stored copy
		        // when one matches.
		        await UpdateNotificationSettingsFromCache();
	        }

	        // Stop at login page if we don't have signed in
			if ( !loginService.IsLoggedIn() ) {
				logger.Log("Not logged in");
				await LoginPageModel.ShowLoginPage();
			}
			else {
				// Needs both a notification id and a null ReadAt, so a notification that was
				// already read falls through to the favorites path.
				if ( settings?.NotificationId != null && HasUnreadNotifications() ) {
					await FreshIOC.Container.Resolve<INotificationService>().ProcessNotification(settings.NotificationData, settings.NotificationId.Value);
					await CoreMethods.PushPageModel<NotificationsPageModel>(settings, false, false);
					await App.LogLogIn();
					logger.Log( "Start from notification");
				}
				else {
					logger.Log( "Authenticated, goto favorites" );
					// Pending operations start only on the favorites path, and the call is not
					// awaited before navigating.
					appOperationService.ExecutePendingOperations( resources );
					await CoreMethods.PushPageModel<ObjectSelection.FavoritePortfoliosPageModel>( false );
					await App.LogLogIn();
				}
			}
		}

	   private bool HasUnreadNotifications() {
		   var nro = JsonConvert.DeserializeObject<GMNotification>(settings?.NotificationData);
		   return nro.ReadAt == null;
	   }
	   /// <summary>
	   /// Replaces the settings' id and JSON with the stored notification that has the same Id. If
	   /// nothing matches, settings stay unchanged, and if several match, the last one wins.
	   /// </summary>
	   private async Task UpdateNotificationSettingsFromCache() {
		   var notificationInSettings = JsonConvert.DeserializeObject<GMNotification>(settings.NotificationData);
		   var foundNotifications = await repo.GetNotifications();
		   foreach ( var n in foundNotifications ) {
				if ( n.Id == notificationInSettings.Id ) {
					settings.NotificationId = n.Id;
					settings.NotificationData = JsonConvert.SerializeObject(n);
				}
		   }
	   }
   }
}
