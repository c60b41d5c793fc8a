/*
 * Lists packages whose copy is recorded as unsuccessful and lets the user delete each record.
 * Every deletion reloads the whole list from the database, so the view follows the table.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SHIELD;
using SHIELD.Helpers;
using System.Security.Cryptography;

namespace PELRARA
{
    /// <summary>
    /// List item bound into icUnsCopyList, carrying the name and path copied from a CopyStatus
    /// record.
    /// </summary>
    public class Copy
    {
        public string name { get; set; }
        public string path { get; set; }
    }
    /// <summary>
    /// Interaction logic for CopyStatusDialog.xaml
    /// </summary>
    public partial class CopyStatusDialog : Window
    {
        public CopyStatusDialog()
        {
            InitializeComponent();
            Populatelist();
        }
        private void btnClearData_OnClick(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            // The package name comes from the clicked button's ToolTip, so the record that gets
            // deleted depends on what that tooltip holds.
            string packageName = button.ToolTip.ToString();
            DB_Helper.getInstance().DeleteCopyStatus(packageName);
            Populatelist();
        }
        public void Populatelist()
        {
            List<Copy> copies = new List<Copy>();
            //copied packages that are tagged as unsuccessful
            List<CopyStatus> Packages = new List<CopyStatus>();
            // If the copy status table does not exist, the list stays empty and the dialog shows
            // no items instead of failing.
            if (DB_Helper.getInstance().isTableExists(DB_Helper.TBL_COPY_STATUS))
            {
                Packages = DB_Helper.getInstance().GetUnsuccessfulCopyPackages();
            }
            foreach (var Package in Packages)
            {
                Copy p = new Copy();
                p.name = Package.packageName;
                p.path = Package.packagePath;

                copies.Add(p);
            }
            // A new list is assigned on every call, so the control redraws fully.
            icUnsCopyList.ItemsSource = copies;
        }
    }
}
