namespace LanreTor.Useful.Enum
{
    public static class StringEnum
    {
        /// <summary>
        /// Returns the text of the value's StringValue attribute, or null when the value has none.
        /// </summary>
        public static string GetStringValue(this System.Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            if (field == null)
                return null;
            var attributes = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
            return attributes.Length > 0 ? attributes[0].Value : null;
        }
    }
}
