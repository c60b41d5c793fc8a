/*
 * Builds the Adapter window's visual tree in code rather than markup. BuildLayout hooks the window
 * events, then assembles a two-row grid: an activity overlay across both rows, a menu bar on top,
 * and below it a dock panel with action buttons, two package lists and a wrap panel of tiles. Many
 * of these elements are stored in fields so other handlers can reach them. CreateMenuItem and
 * CreatePackageTemplate are helpers that BuildLayout calls. The template binds each list item's
 * name, path, validity and IsPackageExpired, which are properties DrivesClass declares, and
 * FilePathClass supplies the attached property that carries a package path on the generated
 * buttons.
 */
using ActivityOverlay;
using PELRARA.CircularProgressBar;
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using System.ComponentModel;
using System.Windows.Media;
using System.Diagnostics;
using Microsoft.Win32;
using System.Data;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Management;
using System.Net.Mail;
using Microsoft.VisualBasic;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Adapter.xaml
    /// </summary>
    public partial class Adapter : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// These three are static, so their values are shared by every Adapter instance and survive
        /// a window being closed and reopened; isPopUpActive is also public, so other classes can
        /// read or change it.
        /// </summary>
        private static int importCount = 0;
        private static int Count = 1;
        public static bool isPopUpActive = false;

        /// <summary>
        /// Runs before the window loads: Window_Loaded only fires if it is subscribed before
        /// loading, and every field assigned here stays null until this method has run.
        /// </summary>
        private void BuildLayout()
        {
            Loaded += Window_Loaded;
            Closing += Window_Closing;
            PreviewKeyDown += Window_PreviewKeyDown;

            // Row 0 sizes to its content, the menu, and row 1 takes all remaining height for the
            // dock panel.
            Grid root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition());

            // The overlay is added first, so it would normally sit under later children; spanning
            // both rows with ZIndex 1 draws it above the menu and the content, which keep the
            // default ZIndex 0.
            Activity = new ActivityControl();
            Grid.SetRowSpan(Activity, 2);
            Panel.SetZIndex(Activity, 1);
            root.Children.Add(Activity);

            Menu menu = new Menu();
            MenuItem miApplication = new MenuItem { Header = "Application" };
            // The returned items are kept in fields so other code can reach them later; Help and
            // Logout are built the same way, but their items are not kept.
            miUpdateApp = CreateMenuItem(miApplication, "Update App", miUpdateApp_Click);
            miUnlockApp = CreateMenuItem(miApplication, "Unlock App", miUnlockApp_Click);
            miServerSettings = CreateMenuItem(miApplication, "Server Settings", miServerSettings_Click);
            miAboutApp = CreateMenuItem(miApplication, "About", miAboutApp_Click);
            CreateMenuItem(miApplication, "Help", MenuItem_Click);
            menu.Items.Add(miApplication);

            MenuItem miProfile = new MenuItem { Header = "Profile" };
            miUpdateProfile = CreateMenuItem(miProfile, "Update Profile", miUpdateProfile_Click);
            miChangePassword = CreateMenuItem(miProfile, "Change Password", miChangePassword_Click);
            miForgotPassword = CreateMenuItem(miProfile, "Forgot Password", miForgotPassword_Click);
            CreateMenuItem(miProfile, "Logout", MenuItemLogOut_Click);
            menu.Items.Add(miProfile);

            MenuItem miPackages = new MenuItem { Header = "Packages" };
            miOnlinePackages = CreateMenuItem(miPackages, "Online Packages", miOnlinePackages_Click);
            miAutoDetectPackage = CreateMenuItem(miPackages, "Auto Detect Package", miAutoDetectPackage_Click);
            miTroubleShoot = CreateMenuItem(miPackages, "Troubleshoot", miTroubleShoot_Click);
            miClearOnlinePkg = CreateMenuItem(miPackages, "Clear Online Packages", miClearOnlinePkg_Click);
            miSyncData = CreateMenuItem(miPackages, "Sync Data", miSyncData_Click);
            miRefresh = CreateMenuItem(miPackages, "Refresh", miRefresh_Click);
            menu.Items.Add(miPackages);
            Grid.SetRow(menu, 0);
            root.Children.Add(menu);

            dp = new DockPanel();
            Grid.SetRow(dp, 1);
            root.Children.Add(dp);

            StackPanel spButtons = new StackPanel { Orientation = Orientation.Horizontal };
            btnBrowsePackageForImport = new Button { Content = "Import Package", Margin = new Thickness(5) };
            btnBrowsePackageForImport.Click += btnBrowsePackageForImport_Click;
            spButtons.Children.Add(btnBrowsePackageForImport);
            // Create Test and Test Online start collapsed, so they take no space in the button row
            // until something sets their Visibility.
            btnCreateTest = new Button { Content = "Create Test", Margin = new Thickness(5), Visibility = Visibility.Collapsed };
            btnCreateTest.Click += btnCreateTest_Click;
            spButtons.Children.Add(btnCreateTest);
            btnTestOnline = new Button { Content = "Test Online", Margin = new Thickness(5), Visibility = Visibility.Collapsed };
            btnTestOnline.Click += btnTestOnline_Click;
            spButtons.Children.Add(btnTestOnline);
            // Docked to the top, the button row spans the full width above both the package list
            // and the tiles.
            DockPanel.SetDock(spButtons, Dock.Top);
            dp.Children.Add(spButtons);

            grdPackageListContainer = new Grid();
            StackPanel spPackages = new StackPanel();
            lblImportedPackages = new Label { Content = "Imported Packages" };
            spPackages.Children.Add(lblImportedPackages);
            lblNoImportedPackagesFound = new Label { Content = "No imported packages found", Visibility = Visibility.Collapsed };
            spPackages.Children.Add(lblNoImportedPackagesFound);
            // Passing true gives this list the Details, Open Location and Remove menu items plus
            // the validity text, Upgrade and Renew License controls; icPackagesList1 below gets
            // false, so each of its items has only the name button and an Open menu item.
            icPackagesList = new ItemsControl { ItemTemplate = CreatePackageTemplate(true) };
            spPackages.Children.Add(icPackagesList);
            lblNotImportedPackages = new Label { Content = "Packages Available For Import" };
            spPackages.Children.Add(lblNotImportedPackages);
            lblNoPackagesFoundForImporting = new Label { Content = "No packages found for importing", Visibility = Visibility.Collapsed };
            spPackages.Children.Add(lblNoPackagesFoundForImporting);
            icPackagesList1 = new ItemsControl { ItemTemplate = CreatePackageTemplate(false) };
            spPackages.Children.Add(icPackagesList1);
            // A StackPanel gives its children unlimited height, so the ScrollViewer is what lets a
            // long package list scroll instead of running off the window.
            grdPackageListContainer.Children.Add(new ScrollViewer { Content = spPackages, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            DockPanel.SetDock(grdPackageListContainer, Dock.Left);
            dp.Children.Add(grdPackageListContainer);

            // The wrap panel moves a tile to the next line when the current line runs out of
            // width.
            WrapPanel wpTiles = new WrapPanel();

            StackPanel spRank = new StackPanel { Margin = new Thickness(5) };
            tbCompetitionName = new TextBlock();
            spRank.Children.Add(tbCompetitionName);
            tbRankFooter = new TextBlock();
            spRank.Children.Add(tbRankFooter);
            grdRank = new Grid();
            // The rank bar is kept in cpbRank, while the score and reading bars are anonymous
            // children reachable only through grdScore and grdReading.
            cpbRank = new CircularProgressBar.CircularProgressBar();
            grdRank.Children.Add(cpbRank);
            spRank.Children.Add(grdRank);
            wpTiles.Children.Add(spRank);

            Border scoreTile = new Border { Margin = new Thickness(5) };
            // The score and reading tiles share Tile_MouseLeftButtonDown; the rank and
            // recommendations tiles have no click handler.
            scoreTile.MouseLeftButtonDown += Tile_MouseLeftButtonDown;
            grdScore = new Grid();
            grdScore.Children.Add(new CircularProgressBar.CircularProgressBar());
            scoreTile.Child = grdScore;
            wpTiles.Children.Add(scoreTile);

            // An ImageBrush with no ImageSource paints nothing, so the recommendations tile stays
            // transparent until a source is assigned to this field.
            imgRecommendationsBg = new ImageBrush();
            Border recommendationsTile = new Border { Margin = new Thickness(5), Background = imgRecommendationsBg };
            spNoRecommendationsMsg = new StackPanel();
            tbRecommendationsTitle = new TextBlock();
            spNoRecommendationsMsg.Children.Add(tbRecommendationsTitle);
            tbRecommendationsDesc = new TextBlock { TextWrapping = TextWrapping.Wrap };
            spNoRecommendationsMsg.Children.Add(tbRecommendationsDesc);
            recommendationsTile.Child = spNoRecommendationsMsg;
            wpTiles.Children.Add(recommendationsTile);

            Border readingTile = new Border { Margin = new Thickness(5) };
            readingTile.MouseLeftButtonDown += Tile_MouseLeftButtonDown;
            grdReading = new Grid();
            grdReading.Children.Add(new CircularProgressBar.CircularProgressBar());
            readingTile.Child = grdReading;
            wpTiles.Children.Add(readingTile);

            grdFuture = new Grid { Margin = new Thickness(5) };
            wpTiles.Children.Add(grdFuture);

            // Added last, the tiles take whatever space is left after the top buttons and the left
            // list, because DockPanel's LastChildFill is true by default.
            dp.Children.Add(wpTiles);

            // Assigning Content replaces anything the window held before, so the tree built here
            // is the whole window.
            Content = root;
        }

        /// <summary>
        /// Takes an ItemsControl so that either a Menu or a MenuItem can be the parent; it wires
        /// the handler, appends the item and returns it so the caller can keep a reference.
        /// </summary>
        private static MenuItem CreateMenuItem(ItemsControl parent, string header, RoutedEventHandler handler)
        {
            MenuItem item = new MenuItem { Header = header };
            item.Click += handler;
            parent.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Builds the template with FrameworkElementFactory, so each list item gets its own
        /// StackPanel and button. The bindings resolve against that item's DataContext. For
        /// example, an item whose name is "Maths" shows a button labelled "Maths" whose Tag is
        /// "Maths".
        /// </summary>
        private DataTemplate CreatePackageTemplate(bool imported)
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(FrameworkElement.MarginProperty, new Thickness(5));

            FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
            button.SetBinding(ContentControl.ContentProperty, new Binding("name"));
            // Tag and the attached FilePath carry the package name and path on the button, which
            // lets a shared click handler tell from the sender which package was clicked.
            button.SetBinding(FrameworkElement.TagProperty, new Binding("name"));
            button.SetBinding(FilePathClass.FilePathProperty, new Binding("path"));
            button.AddHandler(Button.ClickEvent, new RoutedEventHandler(Button_Click));

            // This one ContextMenu object is set as a plain value on the factory, so every button
            // the template creates refers to the same menu instance.
            ContextMenu contextMenu = new ContextMenu();
            MenuItem miOpen = new MenuItem { Header = "Open" };
            miOpen.Click += btnPackage_RightClick;
            contextMenu.Items.Add(miOpen);
            if (imported)
            {
                MenuItem miDetails = new MenuItem { Header = "Details" };
                // Details, Open Location and Remove all call btnImportedPackage_RightClick, which
                // has to tell the three apart from its sender.
                miDetails.Click += btnImportedPackage_RightClick;
                contextMenu.Items.Add(miDetails);
                MenuItem miLocation = new MenuItem { Header = "Open Location" };
                miLocation.Click += btnImportedPackage_RightClick;
                contextMenu.Items.Add(miLocation);
                MenuItem miRemove = new MenuItem { Header = "Remove" };
                miRemove.Click += btnImportedPackage_RightClick;
                contextMenu.Items.Add(miRemove);
            }
            button.SetValue(FrameworkElement.ContextMenuProperty, contextMenu);
            panel.AppendChild(button);

            if (imported)
            {
                FrameworkElementFactory validity = new FrameworkElementFactory(typeof(TextBlock));
                validity.SetBinding(TextBlock.TextProperty, new Binding("validity"));
                panel.AppendChild(validity);

                FrameworkElementFactory upgrade = new FrameworkElementFactory(typeof(Button));
                // Upgrade and Renew License carry the same name and path bindings as the package
                // button, so their handlers can identify the package the same way.
                upgrade.SetValue(ContentControl.ContentProperty, "Upgrade");
                upgrade.SetBinding(FilePathClass.FilePathProperty, new Binding("path"));
                upgrade.SetBinding(FrameworkElement.TagProperty, new Binding("name"));
                upgrade.AddHandler(Button.ClickEvent, new RoutedEventHandler(btnUpgradePackage_Click));
                panel.AppendChild(upgrade);

                FrameworkElementFactory renew = new FrameworkElementFactory(typeof(Button));
                renew.SetValue(ContentControl.ContentProperty, "Renew License");
                renew.SetBinding(FilePathClass.FilePathProperty, new Binding("path"));
                renew.SetBinding(FrameworkElement.TagProperty, new Binding("name"));
                // BooleanToVisibilityConverter maps true to Visible and false to Collapsed, so for
                // a package that has not expired the Renew License button takes no space at all.
                renew.SetBinding(UIElement.VisibilityProperty, new Binding("IsPackageExpired") { Converter = new BooleanToVisibilityConverter() });
                renew.AddHandler(Button.ClickEvent, new RoutedEventHandler(btnRenewLicense_Click));
                panel.AppendChild(renew);
            }

            // The factory tree becomes the template's VisualTree, and WPF builds a fresh copy of
            // it for every item in the list.
            return new DataTemplate { VisualTree = panel };
        }
    }


    /// <summary>
    /// These four classes use public fields rather than properties, so WPF data binding cannot bind
    /// to their members.
    /// </summary>
    public class studentInfo
    {
        public string name;
        public string emailId;
        public string contactNumber;
    }
    public class deviceInfo {
        public String brand;
        public String model;
        public String os;
        public String macAddress;
    }
    public class securityInfo {
        public String token;
        public String secretKey;
    }
    /// <summary>
    /// Groups one student record, one device record and one security record into a single object.
    /// </summary>
    public class offlinePkgInfoss {
        public studentInfo studentInfo;
        public deviceInfo deviceInfo;
        public securityInfo securityInfo;
    }


    /// <summary>
    /// Registers FilePath as an attached string property that can be set on any element. The Get
    /// and Set pair follows the accessor pattern the property system uses for attached properties.
    /// </summary>
    public static class FilePathClass
    {
        public static string GetFilePath(UIElement element)
        {
            // A null element is rejected here, before GetValue is ever called on it.
            if (element == null)
                throw new ArgumentNullException("element");
            // Returns null for an element where FilePath was never set, because the registered
            // default value is null.
            return (string)element.GetValue(FilePathProperty);
        }

        public static void SetFilePath(UIElement element, string value)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.SetValue(FilePathProperty, value);
        }

        // Using a DependencyProperty as the backing store for FilePath.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FilePathProperty =
            DependencyProperty.RegisterAttached("FilePath", typeof(string), typeof(FilePathClass), new FrameworkPropertyMetadata(null));
    }

    #region to create a file info with only two properties

    /// <summary>
    /// Exposes properties rather than fields, so the template's bindings on name, path, validity
    /// and IsPackageExpired resolve. It does not implement INotifyPropertyChanged, so changing a
    /// value after an item is displayed does not update the UI.
    /// </summary>
    public class DrivesClass
    {
        public string path { get; set; }
        public string ShortPath { get; set; }
        public bool hasIt { get; set; }
        public string name { get; set; }
        public string Expiresin { get; set; }
        public bool Expiresinvalidity { get; set; }
        public string validity { get; set; }
        public bool validityVisibility { get; set; }
        public string thumbnailPath { get; set; }
        /// <summary>
        /// Defaults to false, so the Renew License button stays collapsed unless this is set to
        /// true.
        /// </summary>
        public Boolean IsPackageExpired { get; set; } = false;
    }

    /// <summary>
    /// The setters are internal, so only code in this assembly can fill these values in; length is
    /// a uint, which caps it at 4,294,967,295.
    /// </summary>
    internal class FileInfo_Class
    {
        internal uint length;
        /// <summary>
        /// A string representing the directory's full path
        /// </summary>
        public string DirectoryName { get; internal set; }

        /// <summary>
        /// The string representing the extension part of the file
        /// </summary>
        public string Extension { get; internal set; }

        /// <summary>
        /// The fully qualified path of the file
        /// </summary>
        public string FullName { get; internal set; }

        /// <summary>
        /// A string repsenting the name of the file
        /// </summary>
        public string Name { get; internal set; }
    }
    #endregion



    public class clsRecommendations
    {
        public int RecommendationType { get; set; }
        public string Text { get; set; }

    }

    #region Classes related to Upgrading 
    public class UpgradeFile
    {
        public string FullName { get; set; }
        public string Category { get; set; }
        public bool UpgradeStatus { get; set; }
    }
    #endregion
}
