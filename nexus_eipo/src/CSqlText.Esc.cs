/*
 * Escapes a value for a single-quoted SQL literal: null becomes empty, quotes are doubled, and on
 * MySQL backslashes are doubled too.
 */
using MultiDBAptr;

namespace nexus_eipo
{
    internal static partial class CSqlText
    {
        internal static string Esc(string sValue)
        {
            if (sValue == null)
            {
                return "";
            }

            string sEscaped = sValue.Replace("'", "''");

            if (MDBOps.oDBType == MDBType.MySQL)
            {
                sEscaped = sEscaped.Replace("\\", "\\\\");
            }

            return sEscaped;
        }
    }
}
