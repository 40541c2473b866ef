using System;

namespace SetupCore.Interfaces.Extensions
{
    public static class ObjectExtensions
    {
        public static bool IsNull(this object value) => value == null;

        public static bool IsNotNull(this object value) => value != null;

        /// <summary>
        /// Throws ArgumentNullException, naming the value when a name is given.
        /// </summary>
        public static void ThrowOnNull(this object value, string name = null)
        {
            if (value == null)
            {
                throw name == null ? new ArgumentNullException() : new ArgumentNullException(name);
            }
        }
    }
}
