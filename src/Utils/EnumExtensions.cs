/*
 * Reads attributes placed on InternalErrorCode members by reflecting over the enum field with the
 * same name. GetAttribute returns the single match, or the default when there is none, and throws
 * if several are present. HasAttribute only checks whether any are present.
 */
using SetupCore.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace SetupLanbero.Utils
{
    public static class EnumExtensions
    {
        public static T GetAttribute<T>(this InternalErrorCode value)
        {
            return value.GetAttributes<T>().SingleOrDefault();
        }

        public static bool HasAttribute<T>(this InternalErrorCode value)
        {
            return value.GetAttributes<T>().Any();
        }

        private static IEnumerable<T> GetAttributes<T>(this InternalErrorCode value)
        {
            var type = value.GetType();
            var name = System.Enum.GetName(type, value);
            return type.GetField(name)
                .GetCustomAttributes(false)
                .OfType<T>();
        }
    }
}
