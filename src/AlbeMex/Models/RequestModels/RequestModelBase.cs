/*
 * Turns a request object into a name-to-value dictionary by reflecting over its public instance
 * properties and fields.
 */
using System.Collections.Generic;
using System.Reflection;

namespace AlbeMex.Models.RequestModels;

public class RequestModelBase
{
    public Dictionary<string, object?> ToDictionary()
    {
        var dict = new Dictionary<string, object?>();

        // GetType() returns the runtime type, so members of subclasses are included. Keys are C#
        // member names, not JsonProperty names.
        var properties = GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance);

        foreach (var member in properties)
        {
            // Members that are neither properties nor fields, such as methods, are skipped.
            if (member is PropertyInfo property)
            {
                dict[property.Name] = property.GetValue(this);
            }
            else if (member is FieldInfo field)
            {
                dict[field.Name] = field.GetValue(this);
            }
        }

        return dict;
    }
}
