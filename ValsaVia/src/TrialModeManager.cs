using Windows.ApplicationModel.Store;

namespace ValsaVia
{
    /// <summary>
    /// Tells the game whether it runs as a trial, from the store's licence, now and whenever the
    /// licence changes.
    /// </summary>
    public sealed class TrialModeManager
    {
        public TrialModeManager()
        {
            CurrentApp.LicenseInformation.LicenseChanged += OnLicenseChanged;
            OnLicenseChanged();
        }

        void OnLicenseChanged()
        {
            bool bIsTrial = CurrentApp.LicenseInformation.IsTrial;
            WindowsPlugin.RunOnAppThread( delegate()
            {
                AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.LicenseState = bIsTrial ? JALVANEXMetroBridge.eLicenseState.Trial : JALVANEXMetroBridge.eLicenseState.Full;
            } );
        }
    }
}
