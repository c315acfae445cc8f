/*
 * Converts a database value to int; null gives 0, DBNull throws.
 */
using System;

namespace TravelEntities.Extersions
{
    public static class DbValueExtersions
    {
        public static int ToDbInt(this object value)
        {
            return Convert.ToInt32(value);
        }
    }
}
