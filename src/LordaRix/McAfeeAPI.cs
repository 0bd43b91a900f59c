/*
 * Reads antivirus and subscription state from the native McSysSecCheck.dll, whose two exports
 * return XML text through BSTR reference parameters. GetAVProducts makes the summary call and
 * turns each AV productdetails element into an AVProduct. Only when one product matches by name
 * does it make the second call and attach expiry details; GetMcAfeeStatus makes just the second
 * call. Neither method throws: failures are written to ExceptionString and signalled by a null
 * return. The public string fields keep the raw XML and the error text from the latest call on
 * this instance.
 */
#region

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml;
using HP.SupportFramework.Common.Utilities;

#endregion

namespace LordaRix
{
    internal class McAfeeAPI
    {
        /// <summary>
        /// Raw XML from the last summary call. It is cleared just before each call.
        /// </summary>
        public string SummaryString = String.Empty;
        /// <summary>
        /// Raw XML from the last subscription call, reset before each call in the same way.
        /// </summary>
        public string McAfeeProtectionStatusString = String.Empty;

        /// <summary>
        /// Written only on failure paths and never cleared by either method, so after a later
        /// success it can still hold text from an earlier failure.
        /// </summary>
        public string ExceptionString = String.Empty;
        /// <summary>
        /// Both imports load this DLL on first use through the normal DLL search. If it cannot be
        /// loaded, the call throws and the callers' catch blocks record the message.
        /// </summary>
        private const string McAfeeAPIDll = "McSysSecCheck.dll";

        #region API Declares

        /// This method will do the functionality of your old dll's WMI 
        /// This call will auto detect the latest McAfee and retun the status in SummaryProtectionStatusString as a string containing xml.  
        /// Parse this according to the status you want to take to UI
        [DllImport(McAfeeAPIDll, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetSummaryProtectionStatus([MarshalAs(UnmanagedType.BStr)] ref String pbstrSummaryProtectionStatus);

        /// This call can be used to decide the renewal status of the subscription.  
        /// Using this information you can display renew message in your NOC tagging. 
        /// if return is 1 ..expired version
        /// if return is 2 .. unsupported version
        [DllImport(McAfeeAPIDll, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetMcAfeeProtectionStatus([MarshalAs(UnmanagedType.BStr)] ref String pbstrMcAfeeProtectionStatus);

        #endregion

        #region AntiViruse Status funcitons
        /// <summary>
        /// Returns one entry per AV product, possibly an empty array. It returns null when the
        /// summary call fails or any parsing step throws, and any products already parsed are then
        /// discarded.
        /// </summary>
        public AVProduct[] GetAVProducts()
        {
            try
            {
                SummaryString = String.Empty;
                // The native side fills SummaryString through the BSTR marshaller. Zero means
                // success; any other value is recorded in hex further down.
                int ret = GetSummaryProtectionStatus(ref SummaryString);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("SummaryProtectionStatus is:" + ret + "summaryString:" + SummaryString, DebugLog.IndentType.None);
                }

                if (ret == 0)
                {
                    XmlDocument XmlDoc = new XmlDocument();
                    XmlDoc.LoadXml(SummaryString);
                    // Only direct children of the root named productdetails with product-type AV
                    // are taken; other product types are ignored.
                    XmlNodeList avProds = XmlDoc.DocumentElement.SelectNodes("productdetails[@product-type='AV']");

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("the count of avProds is: " + avProds.Count, DebugLog.IndentType.None);
                    }
                       
                    // The array is sized from the node count, so zero matching nodes gives an
                    // empty array rather than null.
                    AVProduct[] retArray = new AVProduct[avProds.Count];
                    AVProduct mcAfeeProduct = null;
                    for (int i = 0; i < avProds.Count; i++)
                    {
                        retArray[i] = new AVProduct();
                        retArray[i].Name = avProds[i].Attributes["product-name"].Value;
                        // The name match is case-sensitive. If several names match, the last one
                        // receives the expiry details.
                        if (retArray[i].Name.Contains("McAfee"))
                        {
                            mcAfeeProduct = retArray[i];
                        }
                        // The numeric product-status maps onto StatusType by position: 0 On, 1
                        // Off, 2 Snoozed, 3 Expired. A number outside 0 to 3 is kept as an unnamed
                        // enum value, while a non-numeric value or a missing attribute throws and
                        // the whole call returns null.
                        retArray[i].Status = (AVProduct.StatusType)Convert.ToInt16(avProds[i].Attributes["product-status"].Value);
                        retArray[i].SignatureUpToDate = avProds[i].Attributes["signature-status"].Value == "1";
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("the name of avProd is: " + retArray[i].Name, DebugLog.IndentType.None);
                        }
                    }

                    if (mcAfeeProduct != null)
                    {
                        McAfeeProtectionStatusString = String.Empty;
                        // The second call reuses XmlDoc. LoadXml replaces the summary document,
                        // which is no longer needed because the array is already built.
                        ret = GetMcAfeeProtectionStatus(ref McAfeeProtectionStatusString);
                        if (ret == 0)
                        {
                            XmlDoc.LoadXml(McAfeeProtectionStatusString);
                            XmlNode expiryDetails = XmlDoc.DocumentElement.SelectSingleNode("mcafeeSubscriptionstatus/expirydetails");
                            // Without the expirydetails node the product keeps a null
                            // McAfeeStatus, but the array is still returned.
                            if (expiryDetails == null)
                            {
                                ExceptionString = "mcafeeSubscriptionstatus/expirydetails node doesn't exist; Might be an unsupport McAfee suite";
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage(ExceptionString, DebugLog.IndentType.None);
                                }
                            }
                            else
                            {
                                mcAfeeProduct.McAfeeStatus = new McAfeeStatusInfo();
                                // Both flags use 0 for false: expired="0" means active and
                                // trial="0" means paid. The day counts must be integers, or
                                // Convert throws and the whole array is lost to the catch.
                                mcAfeeProduct.McAfeeStatus.IsActive = expiryDetails.Attributes["expired"].Value == "0";
                                mcAfeeProduct.McAfeeStatus.IsPaid = expiryDetails.Attributes["trial"].Value == "0";
                                mcAfeeProduct.McAfeeStatus.DaysSinceExpiry = Convert.ToInt32(expiryDetails.Attributes["days-since-expiry"].Value);
                                mcAfeeProduct.McAfeeStatus.DaysLeft = Convert.ToInt32(expiryDetails.Attributes["days-left"].Value);
                            }
                        }
                        else
                        {
                            // A failed detail call is only recorded. The product array is still
                            // returned, with McAfeeStatus left null.
                            ExceptionString = "Return code from GetMcAfeeProtectionStatus: " + ret.ToString("x");
                        }
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("the count of retArray is: " + retArray.Length, DebugLog.IndentType.None);
                    }
                    return retArray;
                }
                ExceptionString = "Return code from GetSummaryProtectionStatus: " + ret.ToString("x");
            }
            catch (Exception ex)
            {
                // Message and stack trace are stored together, so the log shows where parsing
                // failed.
                ExceptionString = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(ExceptionString, DebugLog.IndentType.None);
            }
            // Reached after a non-zero summary code or any exception.
            return null;
        }

        /// <summary>
        /// Checks the subscription alone, without the product list. Returns a filled
        /// McAfeeStatusInfo, or null when the call fails, the expirydetails node is missing or
        /// parsing throws.
        /// </summary>
        public McAfeeStatusInfo GetMcAfeeStatus()
        {
            McAfeeStatusInfo retValue = null;

            try
            {
                XmlDocument XmlDoc = new XmlDocument();
                McAfeeProtectionStatusString = String.Empty;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("start getMcafeeProtectionstatus", DebugLog.IndentType.None);
                }
                int ret = GetMcAfeeProtectionStatus(ref McAfeeProtectionStatusString);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("ret:" + ret, DebugLog.IndentType.None);
                }
                if (ret == 0)
                {
                    XmlDoc.LoadXml(McAfeeProtectionStatusString);
                    XmlNode expiryDetails = XmlDoc.DocumentElement.SelectSingleNode("mcafeeSubscriptionstatus/expirydetails");
                    if (expiryDetails == null)
                    {
                        ExceptionString = "mcafeeSubscriptionstatus/expirydetails node doesn't exist; Might be an unsupport McAfee suite";
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage(ExceptionString, DebugLog.IndentType.None);
                        }
                    }
                    else
                    {
                        retValue = new McAfeeStatusInfo();
                        retValue.IsActive = expiryDetails.Attributes["expired"].Value == "0"; // 1 for expired licence
                        retValue.IsPaid = expiryDetails.Attributes["trial"].Value == "0";
                        retValue.DaysSinceExpiry = Convert.ToInt32(expiryDetails.Attributes["days-since-expiry"].Value);
                        retValue.DaysLeft = Convert.ToInt32(expiryDetails.Attributes["days-left"].Value);
                    }
                }
                else
                {
                    ExceptionString = "Return code from GetMcAfeeProtectionStatus: " + ret.ToString("x");
                }
            }
            catch (Exception ex)
            {
                ExceptionString = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (DebugLog.IsDebug)
            {
                // Logged on every path, including success, where the text is whatever
                // ExceptionString already held.
                DebugLog.LogDebugMessage(ExceptionString, DebugLog.IndentType.None);
            }
            return retValue;
        }
        #endregion

        /// <summary>
        /// Data returned for each AV product. McAfeeStatus stays null unless GetAVProducts filled
        /// it for the name-matched entry.
        /// </summary>
        public class AVProduct
        {
            public string Name;
            public StatusType Status;
            public bool SignatureUpToDate;

            /// <summary>
            /// Declaration order fixes the values 0 to 3 that product-status is cast onto, so
            /// reordering the names would change the mapping.
            /// </summary>
            public enum StatusType { On, Off, Snoozed, Expired };
            public McAfeeStatusInfo McAfeeStatus;
        }

        /// <summary>
        /// DaysSinceExpiry and DaysLeft are copied as the XML gives them; nothing checks that they
        /// agree with IsActive.
        /// </summary>
        public class McAfeeStatusInfo
        {
            public bool IsActive;
            public bool IsPaid;
            public int DaysSinceExpiry;
            public int DaysLeft;
        }
    }
}
