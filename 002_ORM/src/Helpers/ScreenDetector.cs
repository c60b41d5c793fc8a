/*
 * Gives monitor information for the display checks: the number of attached monitors, each
 * monitor's physical size read from its EDID data, and the diagonal size in inches. When the
 * metadata flag HDMI_VGA_Enabled is set, the count is fixed at one and the diagonal is fixed at
 * Max_Screen_Size minus one. In that case WMI is not queried and the input size is ignored. The
 * count and the diagonal return 0 on any exception, while the size list catches only WMI errors.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using PELRARA;

namespace SHIELD.Helpers
{
    class ScreenDetector
    {
        public static double GetMonitorSizeInMMToInches(PointF pf)
        {
            double _MonitorSizeInMMToInches = 0;
            try
            {
                var _HDMI_VGA_Enabled = DB_Helper.getInstance().getMetaData().HDMI_VGA_Enabled;
                var _Max_Screen_Size = DB_Helper.getInstance().getMetaData().Max_Screen_Size;
                // With the flag set, pf is not used. For example, a Max_Screen_Size of 22 returns
                // 21.
                if (_HDMI_VGA_Enabled)
                {
                    _MonitorSizeInMMToInches = _Max_Screen_Size - 1;
                    return _MonitorSizeInMMToInches;
                }
                double _widthinMM = pf.X;
                double _heightinMM = pf.Y;
                double _widthinInches = pf.X / 25.4;
                double _heightinInches = pf.Y / 25.4;
                // Pythagoras on sizes converted from millimetres to inches. For example, (531,
                // 299) mm gives 20.91 and 11.77 inches, and a diagonal of about 23.99.
                double _DiagonalInInches = Math.Sqrt((_widthinInches * _widthinInches) + (_heightinInches * _heightinInches));
                _MonitorSizeInMMToInches = _DiagonalInInches;
            }
            catch (Exception)
            {
            }
            return _MonitorSizeInMMToInches;
        }
        public static int GetDesktopMonitorsCount()
        {
            int _DesktopMonitorsCount = 0; 
            try
            {
                var _HDMI_VGA_Enabled = DB_Helper.getInstance().getMetaData().HDMI_VGA_Enabled;
                if (_HDMI_VGA_Enabled)
                {
                    _DesktopMonitorsCount = 1;
                    return _DesktopMonitorsCount;
                }
                var searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM WmiMonitorID");
                // Counts every WmiMonitorID instance that WMI reports, so a failed query leaves
                // the count at 0.
                _DesktopMonitorsCount = searcher.Get().Count;
            }
            catch (Exception)
            {
            }
            return _DesktopMonitorsCount;
        }

        public static List<PointF> GetDesktopMonitorsPhysicalSize()
        {
            var monitorSizes = new List<PointF>();
            try
            {
                // Query monitors
                var oMOS = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM WmiMonitorID");
                // Adds one PointF per WMI monitor, in enumeration order. A monitor without a
                // readable registry key or EDID still adds (0, 0).
                foreach (ManagementObject monitor in oMOS.Get())
                {
                    dynamic productCodeIdChars = monitor["ProductCodeID"];
                    string ProductCodeID = "";
                    for (int i = 0; i < productCodeIdChars.Length; i++)
                    {
                        ProductCodeID += Char.ConvertFromUtf32(productCodeIdChars[i]);
                    }

                    // Get the screen size
                    int nWidthCentimeters = 0;
                    int nHeightCentimeters = 0;
                    var InstanceName = monitor["InstanceName"].ToString();
                    // Drops the last two characters of the WMI instance name and uses the rest as
                    // the device path under the Enum registry key.
                    InstanceName = InstanceName.Substring(0, InstanceName.Length - 2);
                    if (InstanceName != null && InstanceName.Length > 0)
                    {
                        String RegistryKeyHead = "SYSTEM\\CurrentControlSet\\Enum\\";
                        String RegistryKeyLinkToMonitorDetails = RegistryKeyHead + InstanceName + "\\Device Parameters\\";
                        using Microsoft.Win32.RegistryKey openSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegistryKeyLinkToMonitorDetails, false);
                        if (openSubKey != null)
                        {
                            if (openSubKey.GetValue("edid") != null && openSubKey.GetValueKind("edid") == Microsoft.Win32.RegistryValueKind.Binary)
                            {
                                byte[] edidValue = (byte[])openSubKey.GetValue("edid");

                                // EDID bytes 0x15 and 0x16 hold the maximum image width and height
                                // in whole centimetres. Multiplying by 10 stores millimetres,
                                // despite the variable names, and millimetres are the unit
                                // GetMonitorSizeInMMToInches expects.
                                nWidthCentimeters = edidValue[0x15] * 10;
                                nHeightCentimeters = edidValue[0x16] * 10;

                                // Write out the screen estimated size
                                Console.WriteLine("Screen size cx=" + nWidthCentimeters.ToString()
                                    + ", cy=" + nHeightCentimeters.ToString());
                            }
                            openSubKey.Close();
                        }
                    }
                    // Set up adapter values
                    PointF AdapterPf = new PointF();
                    AdapterPf.X = nWidthCentimeters;
                    AdapterPf.Y = nHeightCentimeters;
                    monitorSizes.Add(AdapterPf);
                }
            }
            catch (ManagementException ex)
            {
                Console.WriteLine("An error occurred while querying for WMI data: " + ex.Message);
            }

            return monitorSizes;
        }
    }
}
