/*
 * Holds app-wide static state and helpers shared across the program: settings strings, a file log,
 * a status event, control redraw helpers, number-to-words for amounts, string encryption,
 * delimited text and date parsing, logging for OmneWrapDotNet messages, and a locked order-number
 * counter. LogToFile writes through swLog and fsLog, so lines logged before those are opened are
 * dropped without error. EncryptStr and DecryptStr wrap the private byte routines with UTF-8 and
 * Base64 so strings round-trip. The message log helpers dump a WrpMsg into a StringBuilder and
 * hand the text to LogToFile. BeginControlUpdate and EndControlUpdate must be called in pairs
 * because they share one saved event mask.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Security.Cryptography;
using System.Globalization;

using OmneWrapDotNet;

namespace nexus_eipo
{
    static partial class CGeneral
    {
        #region "General App Info"
        internal const string APP_NAME = "nexus_eipo";
        #endregion // General App Info

        #region "General Global var"
        internal static string sLogFileName = "";
        /// <summary>
        /// The log stream pair is used by LogToFile; both stay null until assigned, and LogToFile
        /// then does nothing visible.
        /// </summary>
        internal static System.IO.FileStream fsLog = null;
        internal static System.IO.StreamWriter swLog = null;
        /// <summary>
        /// Continuation prefix for multi-line log entries: 21 spaces plus ": " is 23 characters,
        /// the same width as the "[yyyyMMdd.HHmmss.fff]: " timestamp prefix LogToFile writes, so
        /// dumped lines line up under the message text.
        /// </summary>
        internal static string sLogNewLine = System.Environment.NewLine + "                     : ";
        const int EM_SETEVENTMASK = 1093;
        /// <summary>
        /// Event mask saved by BeginControlUpdate and restored by EndControlUpdate; being a single
        /// static, only one control can be between the two calls at a time, or the first saved mask
        /// is overwritten.
        /// </summary>
        static IntPtr OldEventMask;

        /// <summary>
        /// Connection, domain, logger and SSL settings kept as strings; they start empty.
        /// </summary>
        static internal string sMmlLocBrokAddr = "";
        static internal string sMmlLicSrvrAddr = "";
        static internal string sMmlDmnSrvrAddr = "";
        static internal string sMmlLoggerAddr = "";

        static internal string sMmlDomainName = "";
        static internal string sMmlLogType = "";
        static internal string sMmlUser = "";
        static internal string sMmlLoggerFile = "";
        static internal string sMmlFilesDir = "";

        static internal string sMmlSslCertName = "";
        static internal string sMmlSslClntAuthFile = "";
        static internal string sMmlSslClntCertFile = "";
        static internal string sMmlSslClntKeyFile = "";

        static internal string sRequiredDBVersion = "";
        static internal string sInstanceId = "";
        static internal string sFilesPath = "";
        /// <summary>
        /// List of account status values, empty until filled.
        /// </summary>
        static internal List<string> sltAllowAcctStats = new List<string>();
        static internal string sPrintDataPath = "";

        /// <summary>
        /// Default extension and field separator for IPO print files.
        /// </summary>
        static internal string sIPOPrnFileExtn = "prn";
        static internal string sIPOPrnFileDelim = "|";

        static internal bool bValidateAcctExchMap = false;
        static internal bool bOnlineIPO = false;
        static internal bool bShowClosedIPOInOB = false;

        #endregion // General Global var

        #region "Common Externals"
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll",
            EntryPoint = "SendMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam);
        #endregion // Common Externals

        #region "Common Events"
        internal delegate void StatusHandler(string sEvtType, string sEvtMsg);
        /// <summary>
        /// Starts with an empty delegate so raising the event with no subscribers does not throw.
        /// </summary>
        internal static event StatusHandler StatusEvent = delegate { };
        #endregion // Common Events

        #region "DataGridView Performance utils"
        /// <summary>
        /// Extension method that sets DataGridView's non-public DoubleBuffered property through
        /// reflection, since it cannot be set from outside the class directly.
        /// </summary>
        internal static void DoubleBuffered(this DataGridView dgv, bool setting)
        {
            System.Reflection.PropertyInfo dgvPropertyInfo = dgv.GetType().GetProperty(
            "DoubleBuffered",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            dgvPropertyInfo.SetValue(dgv, setting, null);
        }

        /// <summary>
        /// Sends message 11 with a zero wParam, then clears the control's event mask with
        /// EM_SETEVENTMASK, keeping the previous mask in OldEventMask for EndControlUpdate.
        /// </summary>
        internal static void BeginControlUpdate(Control oControl)
        {
            SendMessage(oControl.Handle, 11, IntPtr.Zero, IntPtr.Zero);
            OldEventMask = SendMessage(oControl.Handle, EM_SETEVENTMASK, IntPtr.Zero, IntPtr.Zero);
        }

        internal static void EndControlUpdate(Control oControl)
        {
            // Sends message 11 with wParam 1, undoing the first step of BeginControlUpdate, then
            // puts back the event mask saved there.
            SendMessage(oControl.Handle, 11, (IntPtr)1, IntPtr.Zero);
            SendMessage(oControl.Handle, EM_SETEVENTMASK, IntPtr.Zero, OldEventMask);
        }
        #endregion

        #region "General Utils"
        /// <summary>
        /// Word for each value below 20, indexed by the value itself; ToWords uses it for the last
        /// two digits under 20 and for the ones after a tens word.
        /// </summary>
        internal static string[] saNumToWordsUnits = new string[]
        {
            "zero",
            "one",
            "two",
            "three",
            "four",
            "five",
            "six",
            "seven",
            "eight",
            "nine",
            "ten",
            "eleven",
            "twelve",
            "thirteen",
            "fourteen",
            "fifteen",
            "sixteen",
            "seventeen",
            "eighteen",
            "nineteen"
        };

        /// <summary>
        /// Tens words indexed by the tens digit; ToWords only reaches indexes 2 to 9 here, since
        /// values under 20 use the units table.
        /// </summary>
        internal static string[] saNumToWordsTens = new string[]
        {
            "zero",
            "ten",
            "twenty",
            "thirty",
            "forty",
            "fifty",
            "sixty",
            "seventy",
            "eighty",
            "ninety"
        };


        /// <summary>
        /// Spells a number with Indian grouping below a billion: each scale divides out its count,
        /// spells it recursively and keeps the remainder. For 1234567: no crore, 12 lakh, then 34
        /// thousand from 34567, 5 hundred from 567, and "and sixty-seven", giving "twelve lakh
        /// thirty-four thousand five hundred and sixty-seven". Values of a billion and up take
        /// billion, trillion and higher words first, then crore and lakh for what is left.
        /// </summary>
        internal static string ToWords(this long lNumber)
        {
            if (lNumber == 0)
            {
                return saNumToWordsUnits[lNumber];
            }
            else if (lNumber < 0)
            {
                // Negative values are spelled as "minus" followed by their absolute value.
                return string.Format("minus {0}", ToWords(-1 * lNumber));
            }
            else
            {
                List<string> words = new List<string>();

                if ((lNumber / 1000000000000000000) > 0)
                {
                    words.Add(string.Format("{0} quintillion", ToWords(lNumber / 1000000000000000000)));
                    lNumber %= 1000000000000000000;
                }
                if ((lNumber / 1000000000000000) > 0)
                {
                    words.Add(string.Format("{0} quadrillion", ToWords(lNumber / 1000000000000000)));
                    lNumber %= 1000000000000000;
                }
                if ((lNumber / 1000000000000) > 0)
                {
                    words.Add(string.Format("{0} trillion", ToWords(lNumber / 1000000000000)));
                    lNumber %= 1000000000000;
                }
                if ((lNumber / 1000000000) > 0)
                {
                    words.Add(string.Format("{0} billion", ToWords(lNumber / 1000000000)));
                    lNumber %= 1000000000;
                }
                if ((lNumber / 10000000) > 0)
                {
                    words.Add(string.Format("{0} crore", ToWords(lNumber / 10000000)));
                    lNumber %= 10000000;
                }
                if ((lNumber / 100000) > 0)
                {
                    words.Add(string.Format("{0} lakh", ToWords(lNumber / 100000)));
                    lNumber %= 100000;
                }
                if ((lNumber / 1000) > 0)
                {
                    words.Add(string.Format("{0} thousand", ToWords(lNumber / 1000)));
                    lNumber %= 1000;
                }
                if ((lNumber / 100) > 0)
                {
                    words.Add(string.Format("{0} hundred", ToWords(lNumber / 100)));
                    lNumber %= 100;
                }
                if (lNumber > 0)
                {
                    // "and" goes in only when a larger part came before, so 67 alone is
                    // "sixty-seven" but 167 is "one hundred and sixty-seven".
                    if (words.Count != 0)
                    {
                        words.Add("and");
                    }

                    if (lNumber < 20)
                    {
                        words.Add(saNumToWordsUnits[lNumber]);
                    }
                    else
                    {
                        var tens = saNumToWordsTens[lNumber / 10];

                        if ((lNumber % 10) > 0)
                        {
                            tens += string.Format("-{0}", saNumToWordsUnits[lNumber % 10]);
                        }

                        words.Add(tens);
                    }
                }

                return string.Join(" ", words.ToArray());
            }
        }

        /// <summary>
        /// Splits the invariant-culture text of the number at the point and spells each side as a
        /// whole number, so the digits after the point are read as one number: 1.25 gives "one
        /// point twenty-five", and -2.5 gives "minus two point five" because the sign stays on the
        /// whole part.
        /// </summary>
        internal static string ToWords(this double dNumber)
        {
            string sWholeDecStr = dNumber.ToString(CultureInfo.InvariantCulture);
            string sWholeNumStr = "";
            string sDecimalStr = "";

            if (sWholeDecStr.Contains("."))
            {
                sWholeNumStr = sWholeDecStr.Remove(sWholeDecStr.IndexOf("."));
                sDecimalStr = sWholeDecStr.Substring(sWholeDecStr.IndexOf(".") + 1);
            }
            else
            {
                sWholeNumStr = sWholeDecStr;
                // Without a point the fraction is set to "0", which spells "zero" and makes the
                // method return only the whole part.
                sDecimalStr = "0";
            }

            long WholeNum = Int64.Parse(sWholeNumStr);
            long Decimal = Int64.Parse(sDecimalStr);
            // Zeros right after the point are said one by one: 1.05 is "one point zero five".
            string sLeadZeros = sDecimalStr.Substring(0, sDecimalStr.Length - sDecimalStr.TrimStart('0').Length).Replace("0", "zero ");

            sWholeNumStr = ToWords(WholeNum);
            sDecimalStr = ToWords(Decimal);

            if (sDecimalStr == "zero")
                return sWholeNumStr;
            else
                return sWholeNumStr + " point " + sLeadZeros + sDecimalStr;
        }

        /// <summary>
        /// Spells an amount as rupees and paise for the whole and fractional parts.
        /// </summary>
        internal static string ToCurrency(this double dNumber)
        {
            // Rounded to whole paise.
            string sWholeDecStr = dNumber.ToString("0.##", CultureInfo.InvariantCulture);
            string sWholeNumStr = "";
            string sDecimalStr = "";

            if (sWholeDecStr.Contains("."))
            {
                sWholeNumStr = sWholeDecStr.Remove(sWholeDecStr.IndexOf("."));
                // Padding to two digits makes one decimal mean tens of paise: 12.5 gives "50", so
                // "Rupees twelve and paise fifty only"; 0.05 gives "05", read as five paise.
                sDecimalStr = sWholeDecStr.Substring(sWholeDecStr.IndexOf(".") + 1).PadRight(2, '0');
            }
            else
            {
                sWholeNumStr = sWholeDecStr;
                // A whole amount has no paise part, so "zero" is produced and the result is
                // "Rupees twelve only".
                sDecimalStr = "0";
            }

            long WholeNum = Int64.Parse(sWholeNumStr);
            long Decimal = Int64.Parse(sDecimalStr);

            sWholeNumStr = "Rupees " + ToWords(WholeNum);
            sDecimalStr = ToWords(Decimal);

            if (sDecimalStr == "zero")
                return sWholeNumStr + " only";
            else
                return sWholeNumStr + " and paise " + sDecimalStr + " only";
        }
        #endregion // General Utils

        #region "Crypto utils"
        /// <summary>
        /// Encrypts bytes with Rijndael using a key and IV derived by Rfc2898DeriveBytes from fixed
        /// inputs, so every call derives the same pair and DecryptBytes can reverse the result.
        /// Null or empty input is returned as it is.
        /// </summary>
        private static byte[] EncryptBytes(byte[] ba)
        {
            if ((ba == null) || (ba.Length == 0))
                return ba;

            byte[] encryptedBa;

            using (RijndaelManaged oRijndael = new RijndaelManaged())
            {
                var key = new Rfc2898DeriveBytes(CGeneral.APP_NAME + "KEY_SUFFIX_PLACEHOLDER",
                                                    System.Text.Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));

                oRijndael.Key = key.GetBytes(32);
                // Successive GetBytes calls on the same instance return successive bytes, so the
                // IV is the 16 bytes following the 32-byte key, and the order of these two calls
                // must match DecryptBytes.
                oRijndael.IV = key.GetBytes(16);

                using (var encryptStream = new System.IO.MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(encryptStream, oRijndael.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(ba, 0, ba.Length);
                        // FlushFinalBlock writes the padded last block; the memory stream is read
                        // only after the crypto stream is closed.
                        cryptoStream.FlushFinalBlock();
                    }
                    encryptedBa = encryptStream.ToArray();
                }
            }

            return encryptedBa;
        }

        /// <summary>
        /// Reverses EncryptBytes with the same derived key and IV, writing through a decryptor into
        /// a memory stream; input not produced by EncryptBytes is expected to throw at
        /// FlushFinalBlock on bad padding. Null or empty input is returned as it is.
        /// </summary>
        private static byte[] DecryptBytes(byte[] ba)
        {
            if ((ba == null) || (ba.Length == 0))
                return ba;

            byte[] decryptedBa;

            using (RijndaelManaged oRijndael = new RijndaelManaged())
            {
                var key = new Rfc2898DeriveBytes(CGeneral.APP_NAME + "KEY_SUFFIX_PLACEHOLDER",
                                                    System.Text.Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"));

                oRijndael.Key = key.GetBytes(32);
                oRijndael.IV = key.GetBytes(16);

                using (var encryptStream = new System.IO.MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(encryptStream, oRijndael.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(ba, 0, ba.Length);
                        cryptoStream.FlushFinalBlock();
                    }
                    decryptedBa = encryptStream.ToArray();
                }
            }

            return decryptedBa;
        }
        #endregion // Crypto utils

        #region "Common Methods"
        internal static void Common_StatusHandler(string sStatusType, string sStatusMsg)
        {
            FireStatusEvent(sStatusType, sStatusMsg);
        }

        /// <summary>
        /// Raises StatusEvent with a "[CGeneral]: " prefix on the message; any exception from a
        /// subscriber is swallowed so status reporting never breaks the caller.
        /// </summary>
        internal static void FireStatusEvent(string sEvtType, string sEvtMsg)
        {
            try
            {
                StatusEvent(sEvtType, "[CGeneral]: " + sEvtMsg);
            }
            catch
            { }
        }
        #endregion // Common Methods

        #region "Log to file CGeneral"
        /// <summary>
        /// Writes one timestamped line and flushes both the writer and its file stream so each
        /// entry reaches the file at once; any failure, including an unopened log, is swallowed.
        /// </summary>
        internal static void LogToFile(string sMsg)
        {
            try
            {
                swLog.WriteLine("[" + System.DateTime.Now.ToString("yyyyMMdd.HHmmss.fff") + "]: " + sMsg);
                swLog.Flush();
                fsLog.Flush();
            }
            catch
            { }
        }
        #endregion // Log to file CGeneral

        #region "General BOE functions"
        /// <summary>
        /// Returns the Base64 text of the encrypted UTF-8 bytes; an empty string stays empty
        /// because EncryptBytes passes empty input through.
        /// </summary>
        internal static string EncryptStr(string sData)
        {
            byte[] ba = System.Text.Encoding.UTF8.GetBytes(sData);
            return Convert.ToBase64String(EncryptBytes(ba));
        }

        /// <summary>
        /// Base64-decodes, decrypts and reads the result as UTF-8; text that is not valid Base64
        /// throws from Convert.FromBase64String.
        /// </summary>
        internal static string DecryptStr(string sData)
        {
            byte[] ba = Convert.FromBase64String(sData);
            return System.Text.Encoding.UTF8.GetString(DecryptBytes(ba));
        }
        #endregion // General BOE functions

        #region "DSV Functions"
        /// <summary>
        /// Returns the 1-based column iCol of a delimited line, or an empty string when the line
        /// has fewer columns: GetCol("a|b|c", "|", 2) is "b" and column 4 is "". Each character of
        /// sDel is a separate delimiter, not one multi-character separator.
        /// </summary>
        internal static string GetCol(string sOrig, string sDel, int iCol)
        {
            string sRet;
            int iZerothCol = iCol - 1;
            string[] saSplitRet;

            saSplitRet = sOrig.Split(sDel.ToCharArray());

            if (iZerothCol <= saSplitRet.Length - 1)
            {
                sRet = saSplitRet[iZerothCol];
            }
            else
            {
                sRet = "";
            }

            return sRet;
        }

        /// <summary>
        /// Counts fields the same way GetCol splits them, so an empty string counts as one column
        /// and "a|b|" as three.
        /// </summary>
        internal static int GetColCount(string sOrig, string sDel)
        {
            string[] saSplitRet;

            saSplitRet = sOrig.Split(sDel.ToCharArray());
            return saSplitRet.Length;
        }

        /// <summary>
        /// Parses text in day/month/year order; fewer than three parts, a non-number or an invalid
        /// day or month returns false with dtDate set to DateTime.MinValue.
        /// </summary>
        internal static bool TryParseDateBrit(string sDate, out DateTime dtDate)
        {
            string[] saDateSplits = sDate.Split('/');
            int iDay, iMonth, iYear;

            try
            {
                iDay = Int32.Parse(saDateSplits[0]);
                iMonth = Int32.Parse(saDateSplits[1]);
                iYear = Int32.Parse(saDateSplits[2]);

                dtDate = new DateTime(iYear, iMonth, iDay);
            }
            catch
            {
                dtDate = DateTime.MinValue;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same as TryParseDateBrit but in month/day/year order.
        /// </summary>
        internal static bool TryParseDateAmer(string sDate, out DateTime dtDate)
        {
            string[] saDateSplits = sDate.Split('/');
            int iDay, iMonth, iYear;

            try
            {
                iMonth = Int32.Parse(saDateSplits[0]);
                iDay = Int32.Parse(saDateSplits[1]);
                iYear = Int32.Parse(saDateSplits[2]);

                dtDate = new DateTime(iYear, iMonth, iDay);
            }
            catch
            {
                dtDate = DateTime.MinValue;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes a DataTable as delimited text, overwriting sFileName: columns from iStartColNo to
        /// the last, the delimiter between fields and none after the last, and an optional header
        /// of column names first. Values are written with ToString and no quoting. Any failure is
        /// rethrown with a "[DtbToDsvFile]: " prefix and the original exception as the inner one.
        /// </summary>
        internal static void DtbToDsvFile(DataTable dtbInput, int iStartColNo, string sFileName, string sDelim, bool bIncludeHdr)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(sFileName, false))
                {
                    int iColCount = dtbInput.Columns.Count;
                    int iColCountExZerth = iColCount - 1;

                    if (bIncludeHdr)
                    {
                        for (int i = iStartColNo; i < iColCount; i++)
                        {
                            sw.Write(dtbInput.Columns[i].ColumnName);

                            if (i < iColCountExZerth)
                            {
                                sw.Write(sDelim);
                            }
                        }

                        sw.Write(Environment.NewLine);
                    }

                    foreach (DataRow drRow in dtbInput.Rows)
                    {
                        for (int i = iStartColNo; i < iColCount; i++)
                        {
                            sw.Write(drRow[i].ToString());

                            if (i < iColCountExZerth)
                            {
                                sw.Write(sDelim);
                            }
                        }

                        sw.Write(Environment.NewLine);
                    }

                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("[DtbToDsvFile]: " + ex.Message, ex);
            }
        }
        #endregion // DSV Functions

        #region "ddtype to Wrapper conversion"
        /// <summary>
        /// Maps a connection type name to the wrapper enum; names are matched exactly and
        /// case-sensitively, and anything else, null included, gives CNN_NORMAL.
        /// </summary>
        static internal OmneWrapDotNet.WrpCnnType GetWrpCnnType(string sDDType)
        {
            switch (sDDType)
            {
                case "NORMAL":
                    {
                        return WrpCnnType.CNN_NORMAL;
                    }
                case "COMPRESS":
                    {
                        return WrpCnnType.CNN_COMPRESS;
                    }
                case "SSL":
                    {
                        return WrpCnnType.CNN_SSL;
                    }
                case "COMPSSL":
                    {
                        return WrpCnnType.CNN_COMPRESS_SSL;
                    }
            }

            return WrpCnnType.CNN_NORMAL;
        }
        #endregion // ddtype to Wrapper conversion

        #region "Time conversion"
        /// <summary>
        /// Adds the given count of seconds to a fixed base time; text that does not parse as an
        /// Int32 counts as zero and returns the base time itself.
        /// </summary>
        internal static DateTime GetBOEDate(string sSeconds)
        {
            int iElapsedSeconds;
            var oBaseTime = new DateTime(1970, 01, 01, 05, 30, 00);

            if (!Int32.TryParse(sSeconds, out iElapsedSeconds))
                iElapsedSeconds = 0;

            return oBaseTime.AddSeconds(iElapsedSeconds);
        }
        #endregion // Time conversion

        #region "Multicode String MMLs"
        /// <summary>
        /// Joins every response code string of the message with " ~ ", for example three codes give
        /// "A ~ B ~ C". Returns an empty string when there are no codes or the first one is empty.
        /// </summary>
        internal static string GetCodeMsgString(WrpMsg oCodeMsg)
        {
            string sRetMsg = "";
            int iMsgCount = oCodeMsg.MsgGetDataCount(MNM_RESPONSE_CODE);

            if ((iMsgCount > 0) && (oCodeMsg.MsgGetDataString(MNM_RESPONSE_CODE, 0) != ""))
            {
                for (int i = 0; i < (iMsgCount - 1); i++)
                {
                    sRetMsg += oCodeMsg.MsgGetDataString(MNM_RESPONSE_CODE, i) + " ~ ";
                }

                sRetMsg += oCodeMsg.MsgGetDataString(MNM_RESPONSE_CODE, iMsgCount - 1);
            }
            return (sRetMsg);
        }
        #endregion // Multicode String MMLs

        #region "Debug log Methods"
        internal static void LogReqSent(WrpMsg oReqMsg, string sLogMethodName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(sLogMethodName + "Request Sent: " + CGeneral.sLogNewLine);
            oReqMsg.MsgDump(sb);
            CGeneral.LogToFile(sb.ToString());
            sb.Length = 0;
        }

        internal static void LogBcastReceived(WrpMsg oReadMsg, string sLogMethodName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(sLogMethodName + "Broadcast Received: " + CGeneral.sLogNewLine);
            oReadMsg.MsgDump(sb);
            CGeneral.LogToFile(sb.ToString());
            sb.Length = 0;
        }

        internal static void LogReqReceived(WrpMsg oReadMsg, string sLogMethodName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(sLogMethodName + "Request Received: " + CGeneral.sLogNewLine);
            oReadMsg.MsgDump(sb);
            CGeneral.LogToFile(sb.ToString());
            sb.Length = 0;
        }

        /// <summary>
        /// The message is dumped before SendMsg but written to the log only after it, so a send
        /// that throws leaves no log entry.
        /// </summary>
        internal static void SendAndLogResponse(WrpMsg oRespMsg, WrpResponseMessage oResponseMessage, string sLogMethodName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(sLogMethodName + "Sent Response: " + CGeneral.sLogNewLine);
            oRespMsg.MsgDump(sb);
            oResponseMessage.SendMsg(oRespMsg);
            CGeneral.LogToFile(sb.ToString());
            sb.Length = 0;
        }

        /// <summary>
        /// Same order as SendAndLogResponse: dump, send as a broadcast through the engine, then
        /// log; sDevice appears only in the log text.
        /// </summary>
        internal static void SendAndLogBcast(WrpMsg oBcastMsg, WrpEngine oEngine, string sDevice, string sLogMethodName)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(sLogMethodName + "Sent Bcast (Dest: " + sDevice + "): " + CGeneral.sLogNewLine);
            oBcastMsg.MsgDump(sb);
            oEngine.SendBcast(oBcastMsg);
            CGeneral.LogToFile(sb.ToString());
            sb.Length = 0;
        }
        #endregion // Debug log Methods

        #region "Gen new order numbers"
        /// <summary>
        /// Last order number issued; GenNewNestOrderNo increments it under the lock below, and it
        /// is internal so other code can set a starting value.
        /// </summary>
        static internal long lGlobNestOrderNumber = 0;
        static internal object oLckIncGlobNestOrderNumber = new object();

        /// <summary>
        /// Increments and reads the counter inside one lock so concurrent callers each get a
        /// distinct, increasing number; from the initial zero the first number is 1.
        /// </summary>
        static internal long GenNewNestOrderNo()
        {
            long lRet;

            lock (oLckIncGlobNestOrderNumber)
            {
                lGlobNestOrderNumber++;
                lRet = lGlobNestOrderNumber;
            }

            return lRet;
        }
        #endregion // Gen new order numbers

        #region "MML number constants"
        /// <summary>
        /// Field numbers used to address data in WrpMsg; MNM_RESPONSE_CODE is the field
        /// GetCodeMsgString reads.
        /// </summary>
        internal const int MNM_TRADE_DATE = 16;
        internal const int MNM_BID_SIZE = 30;
        internal const int MNM_TRADE_VOLUME = 32;
        internal const int MNM_EXPIRATION_DATE = 67;
        internal const int MNM_RESPONSE_CODE = 32766;

        #endregion // MML number constants
    }
}
