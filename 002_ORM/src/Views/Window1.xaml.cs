using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Window1.xaml: renames a package folder whose name is already taken by
    /// an imported package ("Package Name Conflict"), with its thumbnail. It shows itself as a
    /// dialog of the window that opened it; the dashboard (Adapter) lists its packages again after
    /// a rename.
    /// </summary>
    public partial class Window1 : Window
    {
        private readonly Window caller;
        private readonly string packagePath;
        private readonly string packageName;

        public Window1(Window owner, string pkgPath, string pkgName)
        {
            InitializeComponent();
            caller = owner;
            packagePath = pkgPath;
            packageName = pkgName;
            try
            {
                lblMessage.Text = "A package named '" + pkgName + "' is already imported. Enter a new name for this package.";
                txtNewName.Text = pkgName;
                txtNewName.SelectAll();
                txtNewName.Focus();
                if (owner != null && owner.IsVisible && new WindowInteropHelper(owner).Handle != IntPtr.Zero)
                    Owner = owner;
                else
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string newName = txtNewName.Text.Trim();
                if (newName == string.Empty || newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || newName.StartsWith("."))
                {
                    Utils.ErrorDialog("Invalid", "Please input a valid package name.");
                    return;
                }
                string oldFolder = Path.Combine(packagePath, packageName);
                string newFolder = Path.Combine(packagePath, newName);
                if (string.Equals(newName, packageName, StringComparison.OrdinalIgnoreCase)
                    || Directory.Exists(newFolder)
                    || DB_Helper.getInstance().isPackageNameExists(newName))
                {
                    Utils.ErrorDialog("Invalid", "A package with this name already exists, please input another name.");
                    return;
                }
                if (!Directory.Exists(oldFolder))
                {
                    MessageBox.Show("Please mount the drive and try again.", "Removable drive not found");
                    return;
                }

                Directory.Move(oldFolder, newFolder);

                string thumbsFolder = ConfigurationManager.AppSettings.Get("thumbsFolder") ?? "";
                foreach (string extension in new[] { ".png", ".jpg" })
                {
                    try
                    {
                        string oldThumb = Path.Combine(packagePath, thumbsFolder, packageName + extension);
                        string newThumb = Path.Combine(packagePath, thumbsFolder, newName + extension);
                        if (File.Exists(oldThumb) && !File.Exists(newThumb))
                            File.Move(oldThumb, newThumb);
                    }
                    catch (Exception ex)
                    {
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                    }
                }

                MessageBox.Show("Package has been renamed to '" + newName + "'.\nOpen it again to import it.", "Package Renamed");
                Close();

                Adapter adapter = caller as Adapter;
                if (adapter != null)
                    adapter.PopulatePackages();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                MessageBox.Show("Package could not be renamed.\n" + ex.Message, "Rename Failed");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
