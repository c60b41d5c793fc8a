using ActivityOverlay;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PELRARA
{
    /// <summary>
    /// The elements of the main window's view, which BuildLayout() creates in code.
    /// </summary>
    public partial class Adapter : Window, INotifyPropertyChanged
    {
        ActivityControl Activity;
        DockPanel dp;

        MenuItem miUpdateApp;
        MenuItem miUnlockApp;
        MenuItem miServerSettings;
        MenuItem miAboutApp;
        MenuItem miUpdateProfile;
        MenuItem miChangePassword;
        MenuItem miForgotPassword;
        MenuItem miOnlinePackages;
        MenuItem miAutoDetectPackage;
        MenuItem miTroubleShoot;
        MenuItem miClearOnlinePkg;
        MenuItem miSyncData;
        MenuItem miRefresh;

        Button btnBrowsePackageForImport;
        Button btnCreateTest;
        Button btnTestOnline;

        Grid grdPackageListContainer;
        Label lblImportedPackages;
        Label lblNoImportedPackagesFound;
        ItemsControl icPackagesList;
        Label lblNotImportedPackages;
        Label lblNoPackagesFoundForImporting;
        ItemsControl icPackagesList1;

        TextBlock tbCompetitionName;
        TextBlock tbRankFooter;
        Grid grdRank;
        CircularProgressBar.CircularProgressBar cpbRank;
        Grid grdScore;
        ImageBrush imgRecommendationsBg;
        StackPanel spNoRecommendationsMsg;
        TextBlock tbRecommendationsTitle;
        TextBlock tbRecommendationsDesc;
        Grid grdReading;
        Grid grdFuture;
    }
}
