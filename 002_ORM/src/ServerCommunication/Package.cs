/*
 * Models a content package: its id, name, path, date strings, an availability flag, a CID and two
 * open limits, read and changed through get/set methods. A single static slot lets the program
 * pass one Package around as the one to import. Three constructors cover a package without an id,
 * an id with only its dates, and a full package with an id. COLUMN_NAMES gives a string key for
 * each stored field.
 */
using System;
using System.Windows;

namespace PELRARA
{
    class Package
    {
        /// <summary>
        /// Shared and mutable. It starts null and holds whatever Package was last assigned, so
        /// readers must allow for null.
        /// </summary>
        public static Package PACKAGE_TO_BE_IMPORTED;
        private int id;
        private String name;
        private String path;
        private String addedOn;
        private bool isAvailableFlag;
        public bool isQuestionBankAdded = false;
        /// <summary>
        /// These limits are public fields that start at 0, unlike the private fields, which are
        /// reached through getters and setters.
        /// </summary>
        public int OpenLimit = 0;
        public int OriginalOpenLimit = 0;

        public static class COLUMN_NAMES
        {
            public static readonly String ID = "ID";
            public static readonly String NAME = "Name";
            public static readonly String PATH = "Path";
            public static readonly String ADDED_ON = "AddedOn";
            public static readonly String CID = "CID";
            public static readonly String START_DATE = "StartDate";
            public static readonly String EXPIRY_DATE = "ExpiryDate";
            public static readonly String IS_PACKAGE_EXPIRED = "IsPackageExpired";
            public static readonly String IS_QUESTION_BANK_ADDED = "IsQuestionBankAdded";
            public static readonly String OpenLimit = "OpenLimit";
            public static readonly String OriginalOpenLimit = "OriginalOpenLimit";
        }
        /// <summary>
        /// Dates are kept as plain strings with no parsing or checks, so any format passed to the
        /// constructors or setters is stored unchanged.
        /// </summary>
        private String cid;
        private String startDate;
        private String expiryDate;

        public String getStartDate()
        {
            return startDate;
        }

        public void setStartDate(String startDate)
        {
            this.startDate = startDate;
        }

        public String getExpiryDate()
        {
            return expiryDate;
        }

        public void setExpiryDate(String expiryDate)
        {
            this.expiryDate = expiryDate;
        }

        /// <summary>
        /// id is left at its default of 0, so a package built here has no real id until setId is
        /// called.
        /// </summary>
        public Package(String name, String path, String addedOn, bool isAvailableFlag, String cid, String startDate, String expiryDate)
        {
            this.name = name;
            this.path = path;
            this.addedOn = addedOn;
            this.isAvailableFlag = isAvailableFlag;
            this.startDate = startDate;
            this.expiryDate = expiryDate;
            setCID(cid);

        }

        /// <summary>
        /// Sets only the id and the dates. name, path, addedOn and cid stay null, and
        /// isAvailableFlag stays false.
        /// </summary>
        public Package(int id,String startDate, String expiryDate)
        {
            this.id = id;
            this.startDate = startDate;
            this.expiryDate = expiryDate;
        }

        /// <summary>
        /// Same as the first constructor except that it also sets id.
        /// </summary>
        public Package(int id, String name, String path, String addedOn, bool isAvailableFlag, String cid, String startDate, String expiryDate)
        {
            this.id = id;
            this.name = name;
            this.path = path;
            this.addedOn = addedOn;
            this.isAvailableFlag = isAvailableFlag;
            this.startDate = startDate;
            this.expiryDate = expiryDate;
            setCID(cid);
        }

        public void setId(int id)
        {
            this.id = id;
        }

        public void setName(String name)
        {
            this.name = name;
        }

        public void setPath(String path)
        {
            this.path = path;
        }

        public void setAddedDate(String addedOn)
        {
            this.addedOn = addedOn;
        }

        public void setIsAvailable(bool isAvailable)
        {
            this.isAvailableFlag = isAvailable;
        }

        public int getId()
        {
            return id;
        }

        public String getName()
        {
            return name;
        }

        public String getPath()
        {
            return path;
        }

        public String getAddedDate()
        {
            return addedOn;
        }

        public bool isAvailable()
        {
            return isAvailableFlag;
        }
        public String getCID()
        {
            return cid;
        }
        /// <summary>
        /// This setter is private, so cid can only be given through the two full constructors.
        /// </summary>
        void setCID(String cid)
        {
            this.cid = cid;
        }
    }
}
