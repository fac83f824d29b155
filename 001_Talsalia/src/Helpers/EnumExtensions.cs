/*
 * Gives an enum value's display name from its DisplayAttribute, falling back to the member name.
 */
using System;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using System.Resources;
using Talsalia.Resource;

namespace Talsalia.Helpers {
    public static class EnumExtensions {
        public static string ToDisplayName(this Enum en) {
            Type type = en.GetType();
            // Combined flag values or undefined numbers have no matching field, so they fall
            // through to the ToString result.
            FieldInfo fieldInfo = type.GetRuntimeField(en.ToString());

            if (fieldInfo != null) {
                object[] attributes = fieldInfo.GetCustomAttributes(typeof(DisplayAttribute), false);
                foreach (Attribute attribute in attributes) {
                    var displayAttribute = attribute as DisplayAttribute;
                    if (displayAttribute != null) {
                        // GetName returns the localized text when the attribute names a
                        // ResourceType.
                        return displayAttribute.GetName();
                    }
                }
            }
            return en.ToString();
        }
    }
}
