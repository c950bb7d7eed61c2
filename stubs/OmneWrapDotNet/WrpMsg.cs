// Stand-in for the messaging layer (the real one can't be had): a message of tagged text fields.
using System.Collections.Generic;
using System.Text;

namespace OmneWrapDotNet
{
    public class WrpMsg
    {
        internal readonly List<KeyValuePair<int, string>> lstFields = new List<KeyValuePair<int, string>>();
        internal WrpRequest oRequest;

        public void MsgAddDataString(int iTag, string sValue)
        {
            lstFields.Add(new KeyValuePair<int, string>(iTag, sValue ?? ""));
        }

        public string MsgGetDataString(int iTag)
        {
            return MsgGetDataString(iTag, 0);
        }

        /// <summary>The iIndex-th value of the tag, in the order added; null when there is none.</summary>
        public string MsgGetDataString(int iTag, int iIndex)
        {
            foreach (KeyValuePair<int, string> oField in lstFields)
            {
                if (oField.Key == iTag && iIndex-- == 0)
                {
                    return oField.Value;
                }
            }
            return null;
        }

        public int MsgGetDataCount(int iTag)
        {
            return lstFields.FindAll(oField => oField.Key == iTag).Count;
        }

        public void MsgDump(StringBuilder sb)
        {
            foreach (KeyValuePair<int, string> oField in lstFields)
            {
                sb.Append("[ " + oField.Key + " 1 " + oField.Value + " ]");
            }
        }

        /// <summary>The fields as one line: tag=value joined by '|', with '\', '|' and line breaks escaped.</summary>
        internal string ToLine()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<int, string> oField in lstFields)
            {
                sb.Append('|').Append(oField.Key).Append('=').Append(oField.Value.Replace("\\", "\\\\")
                    .Replace("|", "\\p").Replace("\n", "\\n").Replace("\r", "\\r"));
            }
            return sb.ToString();
        }

        /// <summary>Reads the fields of a line split on '|', from index iFirst on.</summary>
        internal static WrpMsg FromParts(string[] saParts, int iFirst)
        {
            WrpMsg oMsg = new WrpMsg();
            for (int i = iFirst; i < saParts.Length; i++)
            {
                int iEq = saParts[i].IndexOf('=');
                int iTag;
                if (iEq > 0 && int.TryParse(saParts[i].Substring(0, iEq), out iTag))
                {
                    oMsg.MsgAddDataString(iTag, Unescape(saParts[i].Substring(iEq + 1)));
                }
            }
            return oMsg;
        }

        private static string Unescape(string sValue)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < sValue.Length; i++)
            {
                char c = sValue[i];
                if (c == '\\' && i + 1 < sValue.Length)
                {
                    char n = sValue[++i];
                    c = n == 'p' ? '|' : n == 'n' ? '\n' : n == 'r' ? '\r' : n;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
