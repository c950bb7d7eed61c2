using MultiDBAptr;

namespace nexus_eipo
{
    /// <summary>
    /// Escapes text that is pasted straight into a single-quoted SQL literal. Every free-text value
    /// going into a built query of the allotment and ASBA handlers must pass through Quote.
    /// </summary>
    internal static partial class CSqlText
    {
        public static string Quote(string sValue)
        {
            // Null becomes an empty string, and each single quote is doubled so the value stays
            // inside a quoted SQL literal. For example, O'Neil becomes O''Neil. MySQL also treats
            // a backslash inside a string literal as an escape, so on MySQL a\b becomes a\\b as
            // well.
            string s = (sValue ?? "").Replace("'", "''");
            if (MDBOps.oDBType == MDBType.MySQL) { s = s.Replace("\\", "\\\\"); }
            return s;
        }
    }
}
