/*
 * A plain data holder that pairs an integer result code and a tag with a notification caption, a
 * message and an untyped result object.
 */
using System;
using System.Xml.Serialization;

namespace PELRARA
{
    public class Result
    {
        public int resultCode { get; set; }
        public string SpecialTag { get; set; }

        #region Members for Generating Notifications 

        public string Caption { get; set; }

        public string Message { get; set; }

        #endregion

        public Object resultObject { get; set; }
    }
}
