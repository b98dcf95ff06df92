using System;

namespace LanreTor.Useful.Enum
{
    /// <summary>
    /// Attaches a text to an enum value; StringEnum.GetStringValue reads it back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
