/*
 * Flattens an object's public readable properties into a NameValueCollection of names and ToString
 * text, skipping properties whose value is null.
 */
using System.Collections.Specialized;

namespace TheraMon2Client.Communication.Helper
{
    public static class NameValueExtension
    {
        public static NameValueCollection ToNameValueCollection(this object objectItem)
        {
            var result = new NameValueCollection();
            // Properties come from the runtime type, so a derived object adds its own properties
            // too.
            foreach (var objProperty in objectItem.GetType().GetProperties())
            {
                if (objProperty.CanRead)
                {
                    var propertyName = objProperty.Name;
                    var propertyValue = objProperty.GetValue(objectItem, null);
                    if (propertyValue != null)
                    {
                        result.Add(propertyName, propertyValue.ToString());
                    }
                }
            }

            return result;
        }
    }
}
