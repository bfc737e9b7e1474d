/// <remarks>
/// Provides basic functionality for a column in the Jaldetia System Setting Request file
/// </remarks>
using System;
using System.Text.RegularExpressions;


namespace Jaldetia.Configurator.SystemSetting
{
    /// <summary>
    /// Base for each system setting: subclasses fix the name, setting code and data type in their
    /// constructors, and the value is filled later from a text line or by direct assignment.
    /// </summary>
    public abstract class ssAbstract : IJaldetiaSystemSetting, ICloneable
    {

        // Variables specific to the inherited class, will be set in the Classes constructor.
        protected string _value = string.Empty;
        protected string _name;
        protected string _settingCode = string.Empty;
        /// <summary>
        /// Default data type code; subclasses overwrite it, for example with "XMLD", "BOOL" or
        /// "INTE".
        /// </summary>
        protected string _dataType = "STRI";
        /// <summary>
        /// No property of this class returns this field.
        /// </summary>
        protected string _defaultValue = string.Empty;
        protected string _description = string.Empty;

        protected ssAbstract()
        {

        }

        #region "IJaldetiaSystemSetting Members"
        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string SettingCode
        {
            get { return _settingCode; }
        }

        public string DataType
        {
            get { return _dataType; }
        }

        public virtual string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public virtual void SetValue(string lineToRead)
        {
            SetValue(lineToRead, true);
        }

        public virtual void SetValue(string lineToRead, bool removeDoubleQuotes)
        {
            // Keeps the text after the first '='; a line with no '=' is kept whole, since IndexOf
            // gives -1 and adding 1 gives 0.
            _value = lineToRead.Substring(lineToRead.IndexOf("=") + 1);

            int index = _value.IndexOf("'");
            // A single quote at position 2 or later ends the value, and the character just before
            // it is dropped too: after '=' in `A = "x" ' note` the text is ` "x" ' note`, the
            // quote is at 5, and Substring(0, 4) keeps ` "x"`, which trimming and quote removal
            // turn into `x`.
            if (index > 1)
            {
                _value = _value.Substring(0, index - 1);
            }

            _value = _value.Trim();

            if (removeDoubleQuotes)
            {
                _value = _value.Replace("\"", "");
            }
            // remove "RootPath & " if present, with the space after it.
            _value = Regex.Replace(_value, @"RootPath &\s*", "");

        }
        #endregion

        #region "ICloneable Members"
        public object Clone()
        {

            // Shallow copy; the fields are all strings, so reassigning one on the clone leaves the
            // original untouched.
            return this.MemberwiseClone();
        }

        #endregion
    }



    internal class ssTemplateDirectory : ssAbstract
    {

        public ssTemplateDirectory()
        {
            _name = "TEMPLATEDIRECTORY";
            _settingCode = "TemplatePath";
        }

    }

    internal class ssHtmlTemplateUser : ssAbstract
    {

        public ssHtmlTemplateUser()
        {
            _name = "HTML_TEMPLATE_USER";
            _settingCode = "UserHeaderHTML";
            _dataType = "XMLD";
        }

    }

    internal class ssHtmlTemplate508Compliant : ssAbstract
    {

        public ssHtmlTemplate508Compliant()
        {
            _name = "HTML_TEMPLATE_508_COMPLIANT";
            _settingCode = "508HeaderHTML";
            _dataType = "XMLD";
        }

    }

    internal class ssArticleCaching : ssAbstract
    {

        public ssArticleCaching()
        {
            _name = "CACHING_ENABLE";
            _settingCode = "ArticleCachingEnabled";
            _dataType = "BOOL";
            _defaultValue = "1";
        }
    }
}
