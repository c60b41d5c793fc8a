/*
 * Stores one student's profile fields behind get/set methods and keeps a shared current profile in
 * a static field. The getInstance overloads that take fields build a new profile, make it the
 * shared one and return it. The parameterless getInstance returns whatever was stored last.
 * Profiles made with the public constructors are not stored. Two static fields hold a server error
 * flag and message that any code can read or set.
 */
namespace PELRARA
{
    class StudentProfile
    {
        /// <summary>
        /// id starts at -1, and the constructor without an id keeps that value, so -1 marks a
        /// profile that was never given an id.
        /// </summary>
        int id = -1;
        string loginID, name, emailID, mobileNum, picturePath, password;
        /// <summary>
        /// The shared current profile. It starts null and changes only when a getInstance overload
        /// that takes fields runs.
        /// </summary>
        static StudentProfile THIS_INSTANCE;

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string LOGIN_ID = "LoginID";
            public static readonly string NAME = "Name";
            public static readonly string EMAIL_ID = "Email_ID";
            public static readonly string MOBILE_NUM = "MobileNumber";
            public static readonly string PICTURE_PATH = "PicturePath";
            public static readonly string PASSWORD = "Password";
        }

        /// <summary>
        /// A global, mutable error flag and message. This class only declares them and never reads
        /// or changes them.
        /// </summary>
        public static bool SERVER_HAS_ERROR = false;
        public static string SERVER_ERROR_MSG = "";

        /// <summary>
        /// Private, so a full profile with an id can only be built through the matching
        /// getInstance, which also stores it as the shared profile.
        /// </summary>
        private StudentProfile(int id, string loginID, string name, string emailID, string mobileNum, string picturePath, string password)
        {
            this.loginID = loginID;
            this.name = name;
            this.emailID = emailID;
            this.mobileNum = mobileNum;
            this.picturePath = picturePath;
            this.password = password;
            this.id = id;
        }

        /// <summary>
        /// Sets only id and password. Every string field other than password stays null.
        /// </summary>
        public StudentProfile(int id, string password)
        {
            this.password = password;
            this.id = id;
        }

        /// <summary>
        /// id is not a parameter here, so it stays at -1.
        /// </summary>
        public StudentProfile(string loginID, string name, string emailID, string mobileNum, string picturePath, string password)
        {
            this.loginID = loginID;
            this.name = name;
            this.emailID = emailID;
            this.mobileNum = mobileNum;
            this.picturePath = picturePath;
            this.password = password;
        }

        /// <summary>
        /// Each call replaces the shared profile. References taken earlier still point to the old
        /// object, while getInstance() returns the new one.
        /// </summary>
        public static StudentProfile getInstance(string loginID, string name, string emailID, string mobileNum, string picturePath, string password)
        {
            THIS_INSTANCE = new StudentProfile(loginID, name, emailID, mobileNum, picturePath, password);
            return THIS_INSTANCE;
        }

        public static StudentProfile getInstance(int id, string loginID, string name, string emailID, string mobileNum, string picturePath, string password)
        {
            THIS_INSTANCE = new StudentProfile(id, loginID, name, emailID, mobileNum, picturePath, password);
            return THIS_INSTANCE;
        }

        /// <summary>
        /// Returns null until a getInstance overload that takes fields has run. It never creates a
        /// profile itself.
        /// </summary>
        public static StudentProfile getInstance()
        {
            return THIS_INSTANCE;
        }

        public void setId(int id)
        {
            this.id = id;
        }

        public void setLoginID(string loginID)
        {
            this.loginID = loginID;
        }

        public void setName(string name)
        {
            this.name = name;
        }

        public void setEmailID(string emailID)
        {
            this.emailID = emailID;
        }

        public void setMobileNum(string mobileNum)
        {
            this.mobileNum = mobileNum;
        }

        public void setPicturePath(string picturePath)
        {
            this.picturePath = picturePath;
        }

        public void setPassword(string password)
        {
            this.password = password;
        }

        public int getId()
        {
            return id;
        }

        public string getLoginID()
        {
            return loginID;
        }

        public string getName()
        {
            return name;
        }

        public string getEmailID()
        {
            return emailID;
        }

        public string getMobileNum()
        {
            return mobileNum;
        }

        public string getPicturePath()
        {
            return picturePath;
        }

        public string getPassword()
        {
            return password;
        }
    }
}
