using System.Xml.Linq;

namespace LanreTor.Useful.Helpers
{
    public static class ElementValue
    {
        /// <summary>
        /// Returns the Value of the named child, or an empty string when the container is null or
        /// has no such child.
        /// </summary>
        public static string GetElementValue(this XContainer element, string name)
        {
            if (element == null || element.Element(name) == null)
                return string.Empty;
            return element.Element(name).Value;
        }
    }
}
