using System.Collections;
using System.Reflection;

namespace Seagull.PrinterDriver.Operations.Utils;

/// <summary>
    /// Provides methods for comparing objects based on their properties, excluding specified properties.
    /// </summary>
    public class ComparisonTool
    {
    /// <summary>
    /// Compares two objects based on the values of all their properties, excluding specified properties.
    /// </summary>
    /// <param name="obj1">The first object to compare.</param>
    /// <param name="obj2">The second object to compare.</param>
    /// <param name="propsToExclude">The set of property names to exclude from comparison.</param>
    /// <returns>True if the objects are equal based on property values; otherwise, false.</returns>
    public static bool ArePropertiesEqual(object obj1, object obj2, HashSet<string>? propsToExclude = null)
        {
            // Return true if both objects are null
            if (obj1 == null && obj2 == null) return true;

            // Return false if one object is null but not the other
            if (obj1 == null || obj2 == null) return false;

            propsToExclude ??= new HashSet<string>();

            // Get the types of the objects
            Type type1 = obj1.GetType();
            Type type2 = obj2.GetType();

            // Return false if the types are different
            if (type1 != type2) return false;

            // Get all properties of the object's type
            PropertyInfo[] properties = type1.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // Compare the values of each property, excluding those specified
            foreach (var property in properties)
            {
                if (!propsToExclude.Contains(property.Name))
                {
                    var value1 = property.GetValue(obj1);
                    var value2 = property.GetValue(obj2);

                    // If any property values are not equal, return false
                    if (!ArePropertyValuesEqual(value1, value2, propsToExclude)) return false;
                }
            }

            // If all properties are equal, return true
            return true;
        }

    /// <summary>
    /// Compares two property values, recursively comparing properties of complex objects while excluding specified properties.
    /// </summary>
    /// <param name="value1">The first value to compare.</param>
    /// <param name="value2">The second value to compare.</param>
    /// <param name="propsToExclude">The set of property names to exclude from comparison.</param>
    /// <returns>True if the values are equal; otherwise, false.</returns>
    public static bool ArePropertyValuesEqual(object value1, object value2, HashSet<string> propsToExclude)
        {
            // Return true if both values are null
            if (value1 == null && value2 == null) return true;

            // Return false if one value is null but not the other
            if (value1 == null || value2 == null) return false;

            Type type1 = value1.GetType();
            Type type2 = value2.GetType();

            // Return false if the types are different
            if (type1 != type2) return false;

            if (!type1.IsValueType && type1 != typeof(string))
            {
                // Attempt to handle collections
                if (value1 is IEnumerable enumerable1 && value2 is IEnumerable enumerable2)
                {
                    var list1 = enumerable1.Cast<object>().ToList();
                    var list2 = enumerable2.Cast<object>().ToList();

                    if (list1.Count != list2.Count) return false;

                    for (int i = 0; i < list1.Count; i++)
                    {
                        if (!ArePropertyValuesEqual(list1[i], list2[i], propsToExclude)) return false;
                    }
                }
                else
                {
                    // Compare reference types by recursively comparing their properties
                    PropertyInfo[] properties1 = type1.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    PropertyInfo[] properties2 = type2.GetProperties(BindingFlags.Public | BindingFlags.Instance);

                    foreach (var property1 in properties1)
                    {
                        if (!propsToExclude.Contains(property1.Name))
                        {
                            var property2 = properties2.FirstOrDefault(p => p.Name == property1.Name);
                            if (property2 == null || !ArePropertyValuesEqual(property1.GetValue(value1), property2.GetValue(value2), propsToExclude))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            else
            {
                // Compare value types using Equals
                if (!value1.Equals(value2)) return false;
            }

            return true;
        }
    }
