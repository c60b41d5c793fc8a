/*
 * A bindable view-model for one file or folder entry, meant for WPF data binding through
 * INotifyPropertyChanged. Each public property stores its value in a private backing member and
 * raises PropertyChanged with its own name only when the value actually changes. The constructor
 * fills the descriptive fields through those same setters. Three Visibility properties drive parts
 * of the item's UI. Setting IsFileDownloadRequired also sets ShowDeleteVsiability to the opposite
 * state, so a delete control shows only when no download is needed.
 */
using System;

using System.Management;
using System.ComponentModel;
using System.Windows;

namespace PELRARA
{
     public class FileOrFolderInfo : INotifyPropertyChanged
     {
          public event PropertyChangedEventHandler PropertyChanged;

          /// <summary>
          /// The null check is needed because the event field stays null until a handler
          /// subscribes, and invoking null would throw.
          /// </summary>
          protected void NotifyPropertyChanged(String propertyName)
          {
               if (PropertyChanged != null)
               {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
               }
          }

          /// <summary>
          /// Backing members are private auto-properties. Strings start null, the bool starts
          /// false, and an uninitialised Visibility starts at Visible, the enum's zero value.
          /// </summary>
          private String _directoryName { get; set; }
          private String _extension { get; set; }
          private String _fullName { get; set; }
          private String _name { get; set; }
          private bool _isDirectory { get; set; }
          private String _imageSource { get; set; }
          private Visibility _IsTestHistoryAvailable { get; set; }
          /// <summary>
          /// Starts Collapsed, and ShowDeleteVsiability also starts Collapsed. The two stay
          /// unlinked until the IsFileDownloadRequired setter runs for the first time.
          /// </summary>
          private Visibility _IsFileDownloadRequired { get; set; } = Visibility.Collapsed;

          private Visibility _reDownloadRequired { get; set; } = Visibility.Collapsed;
          private Visibility _showDeleteVsiability = Visibility.Collapsed;

          /// <summary>
          /// Values go through the public setters, but no handler can be attached during
          /// construction, so these assignments notify nobody. A true bIsTestHistoryAvailable
          /// becomes Visible and a false one becomes Collapsed.
          /// </summary>
          public FileOrFolderInfo(String dn, String ext, String fn, String n, bool isDir, String imgSrc, bool bIsTestHistoryAvailable)
          {
               directoryName = dn;
               extension = ext;
               fullName = fn;
               name = n;
               isDirectory = isDir;
               imageSource = imgSrc;
               IsTestHistoryAvailable = (bIsTestHistoryAvailable ? Visibility.Visible : Visibility.Collapsed);
          }
          public String directoryName
          {
               get
               {
                    return this._directoryName;
               }
               set
               {
                    // For strings, != compares contents rather than references. Assigning an equal
                    // string therefore raises no notification.
                    if (value != this._directoryName)
                    {
                         this._directoryName = value;
                         NotifyPropertyChanged("directoryName");
                    }
               }
          }

          public String extension
          {
               get
               {
                    return this._extension;
               }
               set
               {
                    if (value != this._extension)
                    {
                         this._extension = value;
                         NotifyPropertyChanged("extension");
                    }
               }
          }

          public String fullName
          {
               get
               {
                    return this._fullName;
               }
               set
               {
                    if (value != this._fullName)
                    {
                         this._fullName = value;
                         NotifyPropertyChanged("fullName");
                    }
               }
          }

          public String name
          {
               get
               {
                    return this._name;
               }
               set
               {
                    if (value != this._name)
                    {
                         this._name = value;
                         NotifyPropertyChanged("name");
                    }
               }
          }

          public bool isDirectory
          {
               get
               {
                    return this._isDirectory;
               }
               set
               {
                    if (value != this._isDirectory)
                    {
                         this._isDirectory = value;
                         NotifyPropertyChanged("isDirectory");
                    }
               }
          }

          public String imageSource
          {
               get { return this._imageSource; }
               set
               {
                    if (value != this._imageSource)
                    {
                         this._imageSource = value;
                         NotifyPropertyChanged("imageSource");
                    }
               }
          }



          public Visibility IsTestHistoryAvailable
          {
               get
               {
                    return this._IsTestHistoryAvailable;
               }
               set
               {
                    if (value != this._IsTestHistoryAvailable)
                    {
                         this._IsTestHistoryAvailable = value;
                         NotifyPropertyChanged("IsTestHistoryAvailable");
                    }
               }
          }



          /// <summary>
          /// The linked delete visibility is set on every assignment, even when the value is
          /// unchanged. Setting Collapsed makes ShowDeleteVsiability Visible; Visible or Hidden
          /// makes it Collapsed.
          /// </summary>
          public Visibility IsFileDownloadRequired
          {
               get
               {
                    return this._IsFileDownloadRequired;
               }
               set
               {
                    if (value != this._IsFileDownloadRequired)
                    {
                         this._IsFileDownloadRequired = value;
                         NotifyPropertyChanged("IsFileDownloadRequired");
                    }
                    // Equals on the boxed enum compares values, so Hidden counts as "not
                    // Collapsed" here.
                    if (value.Equals(Visibility.Collapsed))
                    {
                         ShowDeleteVsiability = Visibility.Visible;
                    }
                    else
                    {
                         ShowDeleteVsiability = Visibility.Collapsed;
                    }
               }
          }

          public Visibility ShowDeleteVsiability
          {
               get
               {
                    return this._showDeleteVsiability;
               }
               set
               {
                    if (value != this._showDeleteVsiability)
                    {
                         this._showDeleteVsiability = value;
                    }
                    // Unlike the other setters, this raises PropertyChanged on every assignment,
                    // including when the value is unchanged.
                    NotifyPropertyChanged("ShowDeleteVsiability");
               }
          }

          /// <summary>
          /// Independent of the other visibility flags: nothing in this class sets it except its
          /// own setter.
          /// </summary>
          public Visibility reDownloadRequired
          {
               get
               {
                    return _reDownloadRequired;
               }
               set
               {
                    if (value != this._reDownloadRequired)
                    {
                         this._reDownloadRequired = value;
                         NotifyPropertyChanged("reDownloadRequired");
                    }
               }
          }
     }
}
