/*
 * A named, described setting whose string Value can be assigned directly or set from a text line;
 * ICloneable lets callers copy it.
 */
using System;

namespace Jaldetia.Configurator.SystemSetting
{
    public interface IJaldetiaSystemSetting : ICloneable
    {
        string Name { get; }
        string SettingCode { get; }
        string Description { get; }
        string DataType { get; }
        string Value { get; set; }
        void SetValue(string lineToRead);
        void SetValue(string lineToRead, bool removeDoubleQuotes);
    }
}
