// Stand-in for the vendor's server: what it has been sent, kept in memory and in one XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VendorServer;

// vendor-data.xml: <VendorData> Settings (Max_Screen_Size, HDMI_VGA_Enabled), Students/Student, Devices/Device,
// Results/Result (attributes), LiveEvents/LSDP (child elements as GetLiveStreamDetailsForPlayer answers them).
class Store
{
    readonly string path;
    public readonly XElement Root;

    public Store(string path)
    {
        this.path = path;
        Root = File.Exists(path) ? XElement.Load(path) : new XElement("VendorData");
        foreach (string part in new[] { "Settings", "Students", "Devices", "Results", "LiveEvents" })
            if (Root.Element(part) == null) Root.Add(new XElement(part));
        if (Settings.Attribute("Max_Screen_Size") == null) Settings.SetAttributeValue("Max_Screen_Size", 100);
        if (Settings.Attribute("HDMI_VGA_Enabled") == null) Settings.SetAttributeValue("HDMI_VGA_Enabled", "false");
    }

    public XElement Settings => Root.Element("Settings");
    public IEnumerable<XElement> Students => Root.Element("Students").Elements();
    public IEnumerable<XElement> Results => Root.Element("Results").Elements();
    public IEnumerable<XElement> LiveEvents => Root.Element("LiveEvents").Elements("LSDP");

    public void Save()
    {
        Root.Save(path + ".tmp");
        if (File.Exists(path)) File.Delete(path);
        File.Move(path + ".tmp", path);
    }

    public static string A(XElement e, string name) => (string)e.Attribute(name) ?? "";
    public static bool Is(XElement e, string name, string value) => A(e, name).Equals(value.Trim(), StringComparison.OrdinalIgnoreCase);

    public XElement Student(string loginId) => Students.FirstOrDefault(s => Is(s, "LoginId", loginId));
    public XElement StudentByEmail(string email) => Students.FirstOrDefault(s => Is(s, "Email", email));
    public XElement Login(string loginId, string password) => Students.FirstOrDefault(s => Is(s, "LoginId", loginId) && A(s, "Password") == password);

    public void PutStudent(string loginId, string password, string name, string email, string mobile)
    {
        XElement s = Student(loginId);
        if (s == null) Root.Element("Students").Add(s = new XElement("Student"));
        s.ReplaceAttributes(new XAttribute("LoginId", loginId), new XAttribute("Password", password),
            new XAttribute("Name", name), new XAttribute("Email", email), new XAttribute("Mobile", mobile));
    }

    public XElement FindDevice(string mac) => Root.Element("Devices").Elements().FirstOrDefault(d => Is(d, "Mac", mac));

    // The device of this MAC address; a new one is enabled.
    public XElement Device(string mac, string model)
    {
        XElement d = FindDevice(mac);
        if (d == null) Root.Element("Devices").Add(d = new XElement("Device", new XAttribute("Mac", mac.Trim()), new XAttribute("Enabled", "true")));
        if (!string.IsNullOrEmpty(model)) d.SetAttributeValue("Model", model);
        return d;
    }
}
