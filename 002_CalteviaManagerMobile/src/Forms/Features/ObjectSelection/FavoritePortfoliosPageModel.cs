/*
 * Loads the favourite portfolios through the base selector model when the view appears. It then
 * fetches the server's mobile version record and compares it with the running assembly version.
 * Being below the minimum version brings up a prompt whose only button opens the platform store.
 * Being below the release version brings up an optional prompt once, remembered through the
 * "VersionIsChecked" entry in Application.Current.Properties. Assembly version, store address and
 * map availability come from the IRuntimeInformation dependency service on each read.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public class FavoritePortfoliosPageModel : ObjectSelectorPageModel
    {
        public ICommand OpenSearchCommand { get; private set; }

        private void OpenSearch()
        {
            CoreMethods.PushPageModel<SearchPageModel>();
        }

        public FavoritePortfoliosPageModel(LocalRepository repo, ObjectCache cache):base(repo, cache)
		{
            OpenSearchCommand = new Command(OpenSearch);
		}

        public async Task<MobileVersion> LoadVersions(bool forceRefresh = false)
        {
            // The lambda ignores the force flag that GetData passes in, so forceRefresh only
            // reaches GetData itself and never the repository call.
            var data = await GetData(force => repo.GetMobileVersion(), "CodedObjectLTPPageModel_CouldNotRefresh", "CodedObjectLTPPageModel_NoDataAvailable", forceRefresh);

            return data;
        }

        public string AssemblyVersion
        {
            // Resolved from the dependency service on every read rather than cached.
            get { return DependencyService.Get<IRuntimeInformation>().AssemblyVersion; }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
        }

        private async Task CheckMobileVersion(MobileVersion versions)
        {
            // Without a version record neither prompt is shown.
            if (versions == null)
            {
                return;
            }

            // weak implementation, only valid for semantic version numbering
            bool update = ApplicationUpdateAvailable(versions);
            bool require = ApplicationRequiresUpdate(versions);

            object checkedValue;
            // Read once here, before either branch writes the flag, so a required-update prompt in
            // this same call does not suppress the optional prompt below.
            Application.Current.Properties.TryGetValue("VersionIsChecked", out checkedValue);
            var versionChecked = checkedValue as string;

            if (require)
            {
                // With a null accept button the alert shows only the cancel button, labelled
                // Update, and tapping it returns false, so the !answer branch is the one that
                // opens the store.
                bool answer = await CoreMethods.DisplayAlert(R("UpdateApp_Title"), R("UpdateRequired_Message"), null, R("Update"));
                if (!answer)
                {
                    var uri = new Uri(PlatformStoreAddress);
                    Application.Current.Properties["VersionIsChecked"] = "checked";
                    await Launcher.OpenAsync(uri);
                }
            }

            // The optional prompt appears only while the flag is unset, and both answers store
            // "checked", so it is not shown again while that property persists.
            if (string.IsNullOrWhiteSpace(versionChecked) && update)
            {
                bool answer = await CoreMethods.DisplayAlert(R("UpdateApp_Title"), R("Update_App_Message"), R("Update"), R("Skip"));

                if (answer == true)
                {
                    await Launcher.OpenAsync(new Uri(PlatformStoreAddress));
                    Application.Current.Properties["VersionIsChecked"] = "checked";
                }
                else
                {
                    Application.Current.Properties["VersionIsChecked"] = "checked";
                }
            }
        }

        /// <summary>
        /// Version strings are compared part by part; where one does not parse, as integers after
        /// the dots are removed, e.g. "1.2.3" becomes 123.
        /// </summary>
        private bool ApplicationUpdateAvailable(MobileVersion version)
        {
            string assemblyVersion = AssemblyVersion;

            assemblyVersion = assemblyVersion.Replace(".", string.Empty);

            // A missing release version becomes "0", and TryParse on null fails, so the fallback
            // compares against 0 and reports no update.
            string serverSideVersion = version?.MobileReleaseVersion?.Replace(".", string.Empty) ?? "0";

            System.Version assemblyParsed, serverParsed;
            // Example of the parsed path: assembly 1.2.10 against server 1.3 compares 1.2.10 < 1.3
            // and returns true.
            if (System.Version.TryParse(AssemblyVersion, out assemblyParsed) && System.Version.TryParse(version?.MobileReleaseVersion, out serverParsed))
            {
                return assemblyParsed < serverParsed;
            }

            if (ParseInt(assemblyVersion, 0) < ParseInt(serverSideVersion, 0))
            {
                return true;
            }

            return false;
        }

        private bool ApplicationRequiresUpdate(MobileVersion version)
        {
            string assemblyVersion = AssemblyVersion;

            assemblyVersion = assemblyVersion.Replace(".", string.Empty);

            // Same steps as ApplicationUpdateAvailable, but against MobileMinimumVersion, which
            // decides the required prompt.
            string serverSideVersion = version?.MobileMinimumVersion?.Replace(".", string.Empty) ?? "0";

            System.Version assemblyParsed, serverParsed;
            if (System.Version.TryParse(AssemblyVersion, out assemblyParsed) && System.Version.TryParse(version?.MobileMinimumVersion, out serverParsed))
            {
                return assemblyParsed < serverParsed;
            }

            if (ParseInt(assemblyVersion, 0) < ParseInt(serverSideVersion, 0))
            {
                return true;
            }

            return false;
        }

        private int ParseInt(string value, int defaultIntValue = 0)
        {
            int v;
            // int.TryParse fails on null, empty, non-digit or out-of-range text, such as a digit
            // string above int.MaxValue, and then the default is returned.
            if (int.TryParse(value, out v))
            {
                return v;
            }

            return defaultIntValue;
        }

        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            try
            {
                IsRefreshing = true;

                // refresh follows IsDataDirty, so the repository is only forced when the data was
                // marked dirty, and service request counts load in the background.
                await LoadCodedObjects(IsDataDirty, false);

                // Versions are checked only after the favourites have loaded, so any store prompt
                // appears over a filled list.
                var version = await LoadVersions();
                await CheckMobileVersion(version);
            }
            finally { IsRefreshing = false; }

            // Reached only when loading and the version check did not throw; the finally block
            // still clears IsRefreshing when they do throw.
            UsageLogging.LogFavoritePortfolios(CurrentPage);
        }

        public ICommand Refresh
        {
            get
            {
                // A new command is built on each read. It forces a repository refresh and does not
                // await counts, so IsRefreshing clears before the counts arrive.
                return new GMAsyncCommand(async () =>
                {
                    try
                    {
                        await LoadCodedObjects(awaitServiceRequestCounts: false, refresh: true);
                    }
                    finally { IsRefreshing = false; }
                });
            }
        }

        public bool IsMapAvailable
        {
            get { return DependencyService.Get<IRuntimeInformation>().IsMapAvailable; }
        }

        public string PlatformStoreAddress
        {
            // Store link opened by both update prompts.
            get { return DependencyService.Get<IRuntimeInformation>().PlatformStoreAddress; }
        }
    }
}
