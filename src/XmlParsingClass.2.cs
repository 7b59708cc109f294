/*
 * Decrypts an XML configuration and turns a drive's raw SMART buffer into parallel id, name and
 * value tables for display. ReadXmlData produces the whole document as one string with line breaks
 * and tabs removed. Every other public method then opens its own forward-only XmlReader over that
 * string and walks to one section: version, product lists, flash-type lists, firmware UIDs, or the
 * per-controller SMART table. ParseDiskSMART ties these together. It looks up the controller's
 * attribute list, classifies the model as SLC, TLC or MLC, picks a decoding branch by controller
 * string or interface, and finally copies a few headline values into ref strings. Errors are
 * reported to App Center and mostly leave partial results rather than throwing.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows;
using System.Security.Cryptography;
using Microsoft.AppCenter.Crashes;

namespace SSDScopeApp
{
    public static class XmlParsingClass
    {
        /// <summary>
        /// sKey serves as both the DES key and the IV, so it must encode to exactly 8 ASCII bytes.
        /// Otherwise the Key setter throws, and the catch leaves XmlData as the caller passed it. A
        /// missing file yields an empty string. CR and LF are removed so the XML becomes one line,
        /// and tabs are removed afterwards whenever the file exists.
        /// </summary>
        public static void ReadXmlData(ref string XmlData,string xmlPath,string sKey)
        {
            if (!File.Exists(xmlPath))
            {
                XmlData = "";
            }
            else
            {
                try
                {
                    DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                    des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
                    des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);
                    FileStream fs = new FileStream(xmlPath, FileMode.Open, FileAccess.Read);
                    ICryptoTransform ct = des.CreateDecryptor();
                    CryptoStream cs = new CryptoStream(fs, ct, CryptoStreamMode.Read);
                    StreamReader sr = new StreamReader(cs);
                    XmlData = sr.ReadToEnd();
                    XmlData = XmlData.Replace("\r", "").Replace("\n", "");
                    fs.Close();
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    Console.WriteLine("The file could not be read:\n");
                    Console.WriteLine(e.Message);
                }
                XmlData = XmlData.Replace("\t", "");
            }
        }

        /// <summary>
        /// Reads the text of the xmlVer element that follows Version. After that read, the reader
        /// stands on the next node, and toolVer is read from there. Any XML error is reported and
        /// leaves the ref values not yet assigned unchanged.
        /// </summary>
        public static void GetToolXmlVer(ref string toolVer, ref string xmlVer, ref string cloneVer, string xmlData)
        {
            try
            {
                using (XmlReader myRead = XmlReader.Create(new StringReader(xmlData)))
                {
                    myRead.ReadToFollowing("Version");
                    myRead.ReadToFollowing("xmlVer");
                    xmlVer = myRead.ReadElementContentAsString();

                    myRead.MoveToAttribute("ToolVer");
                    toolVer = myRead.ReadElementContentAsString();

                    myRead.Close();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Collects the entries under Support-PN/Standard into std_list in document order, taking
        /// each string element's text. The first element with another name stops the loop. The list
        /// is finally trimmed to the count read, so it holds exactly the names found, and an error
        /// keeps those read before it.
        /// </summary>
        public static void GetStdProductList(ref string[] std_list, string xmlData)
        {
            // Capacity is 1000. A further entry throws inside the try, and the list is then
            // trimmed to the 1000 already read.
            Array.Resize(ref std_list, 1000);
            using (XmlReader myRead = XmlReader.Create(new StringReader(xmlData)))
            {
                int i = 0;

                myRead.ReadOuterXml();
                myRead.ReadToFollowing("Support-PN");
                myRead.ReadToFollowing("Standard");
                // A Read issued while positioned on an attribute moves to the node after the owner
                // element's start tag, so the loop begins inside Standard.
                myRead.MoveToFirstAttribute();
                try
                {
                    bool bCMD = false;
                    while (myRead.Read() && bCMD == false)
                    {
                        switch (myRead.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (myRead.Name == "string")
                                {
                                    std_list[i] = myRead.ReadElementContentAsString();
                                    i++;
                                }
                                else
                                {
                                    bCMD = true;
                                }
                                break;
                            // ReadElementContentAsString leaves the reader on the next string
                            // start tag, and the loop's Read then steps into that tag's text. So
                            // entries alternate between the two cases. For
                            // "<string>A</string><string>B</string>", A comes from the Element
                            // case and B from this Text case.
                            case XmlNodeType.Text:
                                std_list[i] = myRead.Value;
                                i++;
                                break;
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
                Array.Resize(ref std_list, i);
                myRead.Close();
            }                
        }

        /// <summary>
        /// Unlike the standard list, every element is read as text with no name check. The loop
        /// ends at the end of the document or at the first element whose content is not simple
        /// text, where ReadElementContentAsString throws into the catch. The same Element/Text
        /// alternation applies as in GetStdProductList.
        /// </summary>
        public static void GetCusProductList(ref string[] cus_list, string xmlData)
        {
            Array.Resize(ref cus_list, 1000);
            using (XmlReader myRead = XmlReader.Create(new StringReader(xmlData)))
            {
                int i = 0;

                myRead.ReadOuterXml();
                myRead.ReadToFollowing("Support-PN");
                myRead.ReadToFollowing("Customized");
                myRead.MoveToFirstAttribute();
                try
                {
                    while (myRead.Read())
                    {
                        switch (myRead.NodeType)
                        {
                            case XmlNodeType.Element:
                                cus_list[i] = myRead.ReadElementContentAsString();
                                i++;
                                break;
                            case XmlNodeType.Text:
                                cus_list[i] = myRead.Value;
                                i++;
                                break;
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    Array.Resize(ref cus_list, i);
                    myRead.Close();
                }
                // On the normal exit path, the array is still 1000 long and is trimmed to the
                // count here. After the catch has trimmed it, this test usually fails.
                if (cus_list.Length == 1000)
                    Array.Resize(ref cus_list, i);
                myRead.Close();
            }            
        }

        // SLC
        public static bool GetSLCProductList(ref string[] SLC_list, string xmlData)
        {
            // Returns true only when a start element other than string ends the SLC list, with the
            // trimmed text of each string element stored in order. Reaching the end of the data or
            // hitting an error returns false with the entries read so far. On that path, exactly
            // 1000 entries are cleared to an empty list.
            using (XmlReader myRead = XmlReader.Create(new StringReader(xmlData)))
            {
                myRead.ReadOuterXml();
                myRead.ReadToFollowing("FlashType");
                int i = 0;
                Array.Resize(ref SLC_list, 1000);
                myRead.ReadToFollowing("SLC");
                myRead.MoveToFirstAttribute();
                try
                {
                    while (myRead.Read())
                    {
                        if (myRead.IsStartElement())
                        {
                            switch (myRead.Name)
                            {
                                case "string":
                                    // Read moves from the string start tag onto its text node,
                                    // whose Value is the entry.
                                    if (myRead.Read())
                                    {
                                        SLC_list[i] = myRead.Value.Trim();
                                        i++;
                                    }
                                    break;
                                default:
                                    Array.Resize(ref SLC_list, i);
                                    return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    Array.Resize(ref SLC_list, i);
                }
                Array.Resize(ref SLC_list, i);
                if (SLC_list.Length == 1000)
                    Array.Resize(ref SLC_list, 0);
                myRead.Close();
            }            
            return false;
        }

        /// <summary>
        /// Same walk as the SLC reader but for the TLC section found after FlashType. true means
        /// another element closed the list, and false carries the same trimming rules.
        /// </summary>
        public static bool GetTLCProductList(ref string[] TLC_list, string xmlData)
        {
            using (XmlReader myRead = XmlReader.Create(new StringReader(xmlData)))
            {
                myRead.ReadOuterXml();
                myRead.ReadToFollowing("FlashType");
                int i = 0;
                Array.Resize(ref TLC_list, 1000);
                myRead.ReadToFollowing("TLC");
                myRead.MoveToFirstAttribute();
                try
                {
                    while (myRead.Read())
                    {
                        if (myRead.IsStartElement())
                        {
                            switch (myRead.Name)
                            {
                                case "string":
                                    if (myRead.Read())
                                    {
                                        TLC_list[i] = myRead.Value.Trim();
                                        i++;
                                    }
                                    break;
                                default:
                                    Array.Resize(ref TLC_list, i);
                                    return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    Array.Resize(ref TLC_list, i);
                }
                Array.Resize(ref TLC_list, i);
                if (TLC_list.Length == 1000)
                    Array.Resize(ref TLC_list, 0);
                myRead.Close();
            }            
            return false;
        }
        /// <summary>
        /// Gathers the trimmed text of UID elements following FWSetting into a list capped at 100.
        /// MoveToFirstAttribute acts on FWSetting itself, so the loop starts at its first child.
        /// The first non-UID start element returns true. The end of the data or an error returns
        /// false, and exactly 100 entries on that path are cleared.
        /// </summary>
        public static bool GetFWUIDList(ref string[] UID_list, string xmlData)
        {
            using (XmlReader myRead = XmlReader.Create(new StringReader(xmlData)))
            {
                myRead.ReadOuterXml();
                myRead.ReadToFollowing("FWSetting");

                int i = 0;
                Array.Resize(ref UID_list, 100);
                myRead.MoveToFirstAttribute();
                try
                {
					while (myRead.Read())
					{
						if (myRead.IsStartElement())
						{
							switch (myRead.Name)
							{
								case "UID":
									if (myRead.Read())
									{
										UID_list[i] = myRead.Value.Trim();
										i++;
									}
									break;
								default:
									Array.Resize(ref UID_list, i);
									return true;
							}
						}
					}
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    Array.Resize(ref UID_list, i);
                }
                Array.Resize(ref UID_list, i);
                if (UID_list.Length == 100)
                    Array.Resize(ref UID_list, 0);
                myRead.Close();
            }
            return false;
        }

        /// <summary>
        /// Returns whether GetFunctionalData found a SMART table for this controller and firmware
        /// that ends in an Erase entry. healthType is set in every case. Values are decoded when
        /// the lookup succeeded, or for one specific controller even when it failed, because that
        /// controller's branch uses fixed offsets and does not read smart_list.
        /// </summary>
        public static bool ParseDiskSMART(InterfaceType interfaceType, string str_controller, string str_FW, string xmlData, string model, byte[] buf_smart, ref string[] smart_list, ref string[] smart_id, ref string[] smart_feature, ref string[] smart_content,String[] SLCProductList, String[] TLCProductList,String[] UIDList, ref string a9Life, ref string nvme_percentUsed, ref string avgEraseCnt, ref string validSpare, ref string badSpare, ref string healthType, ref string eraseType)
        {
            bool bParse = GetFunctionalData(str_controller, str_FW, ref smart_list, ref eraseType, xmlData);
            healthType = getHealthType(SLCProductList, TLCProductList, model);
            if (bParse || str_controller == "SM2232AD")
                SeparatSmartValue(interfaceType, str_controller, buf_smart, ref smart_list, ref smart_id, ref smart_feature, ref smart_content, ref a9Life, ref nvme_percentUsed, ref avgEraseCnt, ref validSpare, ref badSpare);
            return bParse;
        }

        /// <summary>
        /// Picks one decoder by testing the controller string in a fixed order. The two exact
        /// controller names come before the generic substring checks and the NVMe interface test,
        /// so a name matching several tests takes the earliest branch. Each branch resizes the
        /// three output arrays to its own row count, and with no match they keep the caller's
        /// contents. PeriodicMonitorDevice then scans whatever rows result.
        /// </summary>
        private static void SeparatSmartValue(InterfaceType interfaceType, string str_controller, byte[] buf_smart, ref string[] smart_list, ref string[] smart_id, ref string[] smart_feature, ref string[] smart_content, ref string a9Life, ref string nvme_percentUsed, ref string avgEraseCnt, ref string validSpare, ref string badSpare)
        {
            int i = 0;
            // Sized at three rows per smart_list line, because one line in the substring-list
            // branch can describe several rows.
            string[] offset = new string[smart_list.Length * 3];

            if (str_controller.Contains("SM2232AD"))
            {
                Array.Resize(ref smart_id, 4);
                Array.Resize(ref smart_feature, 4);
                Array.Resize(ref smart_content, 4);
                smart_id[0] = "0x05";
                smart_feature[0] = "Number of Run Time Bad Blocks";
                // 16-bit values here are big-endian across two bytes: 0x01 then 0x2C gives 300.
                // The power-cycle value takes its high byte from the later index, so its bytes are
                // read in the opposite order.
                smart_content[0] = ((buf_smart[398] << 8) + buf_smart[399]).ToString();
                smart_id[1] = "0x0C";
                smart_feature[1] = "Power Cycle Count";
                smart_content[1] = ((buf_smart[116] << 8) + buf_smart[115]).ToString();
                smart_id[2] = "0xA1";
                smart_feature[2] = "Number of Valid Spare Blocks";
                smart_content[2] = (buf_smart[400]).ToString();
                smart_id[3] = "0xA3";
                smart_feature[3] = "Number of Initial Invalid Blocks";
                smart_content[3] = ((buf_smart[396] << 8) + buf_smart[397]).ToString();
            }
            else if (str_controller.Contains("SMI2242"))
            {
                Array.Resize(ref smart_id, 7);
                Array.Resize(ref smart_feature, 7);
                Array.Resize(ref smart_content, 7);
                smart_id[0] = "0x05";
                smart_feature[0] = "Number of Run Time Bad Blocks";
                smart_content[0] = ((buf_smart[398] << 8) + buf_smart[399]).ToString();
                smart_id[1] = "0x0C";
                smart_feature[1] = "Power Cycle Count";
                smart_content[1] = ((buf_smart[116] << 8) + buf_smart[115]).ToString();
                smart_id[2] = "0xA1";
                smart_feature[2] = "Number of Valid Spare Blocks";
                smart_content[2] = ((buf_smart[418] << 8) + buf_smart[419]).ToString();
                smart_id[3] = "0xA3";
                smart_feature[3] = "Number of Initial Invalid Blocks";
                smart_content[3] = ((buf_smart[396] << 8) + buf_smart[397]).ToString();
                smart_id[4] = "0xA5";
                smart_feature[4] = "Maximum Erase Count";
                // 24-bit big-endian values: bytes 0x00, 0x01, 0x02 give 258.
                smart_content[4] = ((buf_smart[426] << 16) + (buf_smart[427] << 8) + buf_smart[428]).ToString();
                smart_id[5] = "0xA6";
                smart_feature[5] = "Minimum Erase Count";
                smart_content[5] = ((buf_smart[429] << 16) + (buf_smart[430] << 8) + buf_smart[431]).ToString();
                smart_id[6] = "0xA7";
                smart_feature[6] = "Average Erase Count";
                smart_content[6] = ((buf_smart[421] << 16) + (buf_smart[422] << 8) + buf_smart[423]).ToString();
            }
            else if (str_controller.Contains("JM"))
            {
                Array.Resize(ref smart_id, (smart_list.Length * 3));
                Array.Resize(ref smart_feature, (smart_list.Length * 3));
                Array.Resize(ref smart_content, (smart_list.Length * 3));
                // Each line has the form id,offset,name;offset,name;... Every ';'-terminated pair
                // becomes one row with its own offset and name. For "0x09,0-3,Hours;" that gives
                // id "0x09", offset "0-3" and name "Hours". Text after the last ';' is ignored,
                // and a line without a comma adds no rows.
                for (int loop1 = 0; loop1 < smart_list.Length; loop1++)
                {
                    int iFindIndex1 = 1;
                    int iFindIndex2 = -1;

                    int iCommaPos = smart_list[loop1].IndexOf(",");
                    if (iCommaPos > 0)
                    {
                        smart_id[i] = smart_list[loop1].Substring(0, iCommaPos);
                        while (iFindIndex1 > 0)
                        {
                            iFindIndex1 = smart_list[loop1].IndexOf(";", (iCommaPos + 1));
                            if (iFindIndex1 > 0)
                            {
                                string str_temp = smart_list[loop1].Substring((iCommaPos + 1), (iFindIndex1 - (iCommaPos + 1)));
                                iFindIndex2 = str_temp.IndexOf(",");
                                offset[i] = str_temp.Substring(0, iFindIndex2);
                                smart_feature[i] = str_temp.Substring((iFindIndex2 + 1), (str_temp.Length - (iFindIndex2 + 1)));
                                // Only the first row of a line receives the id. Later rows of the
                                // same line get an empty id, which JMISmartTableClassify uses to
                                // group them under the preceding id.
                                if (smart_id[i] == null) //at the end of Report.ListOfSmart
                                    smart_id[i] = "";
                                iCommaPos = iFindIndex1;
                                i++;
                            }
                        }
                    }

                }
                // Trims all four arrays to the rows actually produced, so offset[k] lines up with
                // smart_id[k] for the classifier.
                Array.Resize(ref smart_id, i);
                Array.Resize(ref smart_feature, i);
                Array.Resize(ref offset, i);
                Array.Resize(ref smart_content, i);
                JMISmartTableClassify(buf_smart, smart_id, offset, ref smart_content);
            }
            else if (Utilities.GetInterfaceProp(interfaceType).Interface.ToUpper().Contains("NVME"))
            {
                // Exactly 17 rows are assumed to match the 17 slots filled by
                // SeparatNVMeSmartValue, so smart_list must have at least 17 entries. An entry
                // without a comma leaves that row's id and name null.
                Array.Resize(ref smart_id, 17);
                Array.Resize(ref smart_feature, 17);
                Array.Resize(ref smart_content, 17);
                for (int iLoop1 = 0; iLoop1 < smart_id.Length; iLoop1++)
                {
                    int iCommaPos = smart_list[iLoop1].IndexOf(",");
                    if (iCommaPos > 0)
                    {
                        smart_id[iLoop1] = smart_list[iLoop1].Substring(0, iCommaPos);
                        smart_feature[iLoop1] = smart_list[iLoop1].Substring((iCommaPos + 1), (smart_list[iLoop1].Length - iCommaPos - 1));
                    }
                }
                SeparatNVMeSmartValue(buf_smart, ref smart_content);
            }
            else if (str_controller.Contains("SM") || str_controller.Contains("TS") || str_controller.Contains("PS"))
            {
                // One row per smart_list entry, with the id before the first comma and the name
                // after it. Rows whose id matches no record in the buffer keep whatever value
                // smart_content already held.
                Array.Resize(ref smart_id, smart_list.Length);
                Array.Resize(ref smart_feature, smart_list.Length);
                Array.Resize(ref smart_content, smart_list.Length);
                for (int loop1 = 0; loop1 < smart_list.Length; loop1++)
                {
                    int iCommaPos = smart_list[loop1].IndexOf(",");
                    if (iCommaPos > 0)
                    {
                        smart_id[loop1] = smart_list[loop1].Substring(0, iCommaPos);
                        smart_feature[loop1] = smart_list[loop1].Substring((iCommaPos + 1), (smart_list[loop1].Length - iCommaPos - 1));
                    }
                }
                SMISmartTableClassify(buf_smart, smart_id, str_controller, ref smart_content);

            }


            //存取一些再主畫面會有快速顯示的值
            PeriodicMonitorDevice(smart_id, smart_feature, smart_content, ref a9Life, ref nvme_percentUsed, ref avgEraseCnt, ref validSpare, ref badSpare);

        }

        /// <summary>
        /// Scans every row and overwrites an output whenever the row's id and upper-cased name
        /// contain the keywords and its value is non-empty, so a later matching row wins. Outputs
        /// with no match keep the caller's value. validSpare accepts VALID+SPARE or AVAILABLE+SPARE
        /// names, and badSpare accepts RUNTIME+INVALID or REALLOCATE+SECTOR+COUNT names.
        /// </summary>
        private static void PeriodicMonitorDevice(string[] smart_id, string[] smart_feature, string[] smart_content, ref string a9Life, ref string nvme_percentUsed, ref string avgEraseCnt, ref string validSpare, ref string badSpare)
        {
            for (int loop = 0; loop < smart_feature.Length; loop++)
            {
                if (smart_id[loop].ToUpper().Contains("A7") && smart_feature[loop].ToUpper().Contains("AVER") && smart_feature[loop].ToUpper().Contains("ERASE") && !string.IsNullOrEmpty(smart_content[loop]))
                {
                    avgEraseCnt = smart_content[loop];
                }
                if (smart_feature[loop].ToUpper().Contains("PERCENTAGE") && smart_feature[loop].ToUpper().Contains("USED") && !string.IsNullOrEmpty(smart_content[loop]))
                {
                    nvme_percentUsed = smart_content[loop];
                }
                if (smart_id[loop].ToUpper().Contains("A9") && smart_feature[loop].ToUpper().Contains("REMAIN") && smart_feature[loop].ToUpper().Contains("LIFE") && !string.IsNullOrEmpty(smart_content[loop]))
                {
                    a9Life = smart_content[loop];
                }
                if ((smart_feature[loop].ToUpper().Contains("VALID") && smart_feature[loop].ToUpper().Contains("SPARE")) && !string.IsNullOrEmpty(smart_content[loop]))
                {
                    validSpare = smart_content[loop];
                }
                if ((smart_feature[loop].ToUpper().Contains("AVAILABLE") && smart_feature[loop].ToUpper().Contains("SPARE")) && !string.IsNullOrEmpty(smart_content[loop]))
                {
                    validSpare = smart_content[loop];
                }
                if ((smart_feature[loop].ToUpper().Contains("RUNTIME") && smart_feature[loop].ToUpper().Contains("INVALID")) && !string.IsNullOrEmpty(smart_content[loop]))
                {
                    badSpare = smart_content[loop];
                }
                if ((smart_feature[loop].ToUpper().Contains("REALLOCATE") && smart_feature[loop].ToUpper().Contains("SECTOR") && smart_feature[loop].ToUpper().Contains("COUNT")) && !string.IsNullOrEmpty(smart_content[loop]))
                {
                    badSpare = smart_content[loop];
                }
                //20191202 860 EVO FW4B0QBXM average erase count
                if (smart_id[loop].ToUpper().Contains("F4") && smart_feature[loop].ToUpper().Contains("AVG") && smart_feature[loop].ToUpper().Contains("ERASE") && !string.IsNullOrEmpty(smart_content[loop]))
                {
                    avgEraseCnt = smart_content[loop];
                }
            }
        }

        /// <summary>
        /// Walks 30 records of 12 bytes starting at byte 2, each record's first byte being its id.
        /// Records with id 0 are skipped, and the id scan alone needs at least 351 bytes. For a
        /// record whose id, formatted like "0x09", matches a row id, that row and up to 15
        /// following empty-id rows get values read at their own offsets from the record start. The
        /// next non-empty id ends the group, and only the first matching row is used.
        /// </summary>
        private static void JMISmartTableClassify(byte[] SmartTableArray, string[] Des, string[] Offset, ref string[] smart_content)
        {
            for (int i = 0; i < 30; i++)
            {
                if (SmartTableArray[2 + i * 12] != 0)
                {
                    string Current_SMART_ID = "0x" + SmartTableArray[2 + i * 12].ToString("X2");
                    for (int j = 0; j < Des.Length; j++)
                    {
                        if (Des[j] != null)
                            if (Des[j].ToUpper() == Current_SMART_ID.ToUpper() && Des[j]!="" )
                            {
                                for (int k = 0; k < 16 && (j + k) < Des.Length; k++)
                                {
                                    if (Des[j + k] != "" && k!=0)
                                    {
                                        break;
                                    }
                                    // Record i starts at 2 + i*12, so record 1 starts at byte 14,
                                    // and offsets are added to that address.
                                    smart_content[j + k] = getJMISmartTableData(2 + i * 12, Offset[j + k], SmartTableArray);
                                }
                                break;
                            }
                    }
                }
            }
        }

        private static string getJMISmartTableData(int Address, string offset, byte[] SmartTableArray)
        {
            int Min = 0;
            int Max = 0;
            int Data = 0;
            string a1 = string.Empty;
            // An offset shorter than 3 characters is a single byte index. A longer one has the
            // form "low-high" and is read from the high index down, making the value
            // little-endian. With "0-3" at address 2, bytes 0x10, 0, 0, 0 at 2..5 give 16.
            if (offset.Length < 3) //1byte
            {
                a1 = SmartTableArray[Address + Convert.ToInt32(offset)].ToString();
            }
            else
            {
                Min = Convert.ToInt32(offset.Substring(offset.IndexOf("-") + 1, offset.Length - offset.IndexOf("-") - 1));
                Max = Convert.ToInt32(offset.Substring(0, offset.IndexOf("-")));
                for (int j = Min; j >= Max; j--)
                {
                    Data = (Data << 8) + SmartTableArray[Address + j];
                }
                a1 = Data.ToString();
            }
            // The loop reduces the lone "0" that ToString can produce to empty, and the else
            // branch then restores it as "0". So the result is plain decimal with no leading
            // zeros.
            while (a1.Contains("\0"))
            {
                a1 = a1.Replace("\0", "");
            }
            while (true)
			{
				if (a1 != "" && a1!=null)
				{
					string Check = a1.Substring(0, 1);
					if (Check == "0") //remove leading 0
						a1 = a1.Substring(1, a1.Length - 1);
					else
						break;
				}
				else
				{
					a1 = "0";
					break;
				}
			}
			return a1;
        }

        /// <summary>
        /// Uses the same 12-byte record scan as the substring-list path, but fills only the first
        /// row whose id matches. For id 0xC2, that row gets the single byte at record offset 5.
        /// Every other id takes a 4-byte value through getSMISmartTableData.
        /// </summary>
        private static void SMISmartTableClassify(byte[] SmartTableArray, string[] smart_id, string controller, ref string[] smart_content)
        {
            for (int i = 0; i < 30; i++)
            {
                if (SmartTableArray[2 + i * 12] != 0)
                {
                    string Current_SMART_ID = "0x" + SmartTableArray[2 + i * 12].ToString("X2");
                    for (int j = 0; j < smart_id.Length; j++)
                    {
                        if (smart_id[j] != null)
                            if (smart_id[j].ToUpper() == Current_SMART_ID.ToUpper() && smart_id[j] != "")
                            {
                                if (Current_SMART_ID.ToUpper() == "0XC2")
                                {
                                    smart_content[j] = SmartTableArray[2 + i * 12 + 5].ToString();
                                    break;
                                }
                                smart_content[j] = getSMISmartTableData((2 + i * 12), SmartTableArray);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Reads record offsets 5 to 8 little-endian: bytes 0x2C, 0x01, 0, 0 give 300.
        /// </summary>
        private static string getSMISmartTableData(int Address, byte[] SmartTableArray)
        {
            int Data = 0;
            string a1 = string.Empty;
            for (int j = 3; j >= 0; j--)
            {
                Data = (Data << 8) + SmartTableArray[Address + j + 5];
            }
            a1 = Data.ToString();
            while (a1.Contains("\0"))
            {
                a1 = a1.Replace("\0", "");
            }
            while (true)
            {
                if (a1 != "" && a1 != null)
                {
                    string Check = a1.Substring(0, 1);
                    if (Check == "0") //remove leading 0
                        a1 = a1.Substring(1, a1.Length - 1);
                    else
                        break;
                }
                else
                {
                    a1 = "0";
                    break;
                }
            }
            return a1;
        }

        /// <summary>
        /// Fills the 17 rows from fixed byte positions, so smart_content must already have 17 slots
        /// and buf_smart at least 196 bytes. Rows 0 and 2 to 4 are single bytes, and rows 5 to 16
        /// are little-endian byte ranges.
        /// </summary>
        private static void SeparatNVMeSmartValue(byte[] buf_smart, ref string[] smart_content)
        {
            smart_content[0] = (buf_smart[0]).ToString();
            // A little-endian 16-bit value less 273: bytes 0x3D, 0x01 give 317 - 273 = 44.
            smart_content[1] = ((buf_smart[2] << 8) + buf_smart[1] - 273).ToString();
            smart_content[2] = buf_smart[3].ToString();
            smart_content[3] = buf_smart[4].ToString();
            smart_content[4] = buf_smart[5].ToString();
            
            smart_content[5] = getNVMeSmartTableData(buf_smart, 6, 31);
            smart_content[6] = getNVMeSmartTableData(buf_smart, 32, 47);
            smart_content[7] = getNVMeSmartTableData(buf_smart, 48, 63);
            smart_content[8] = getNVMeSmartTableData(buf_smart, 64, 79);
            smart_content[9] = getNVMeSmartTableData(buf_smart, 80, 95);
            smart_content[10] = getNVMeSmartTableData(buf_smart, 96, 111);
            smart_content[11] = getNVMeSmartTableData(buf_smart, 112, 127);
            smart_content[12] = getNVMeSmartTableData(buf_smart, 128, 143);
            smart_content[13] = getNVMeSmartTableData(buf_smart, 144, 159);
            smart_content[14] = getNVMeSmartTableData(buf_smart, 160, 175);
            smart_content[15] = getNVMeSmartTableData(buf_smart, 176, 191);
            smart_content[16] = getNVMeSmartTableData(buf_smart, 192, 195);
        }

        /// <summary>
        /// Reads from finish down to begin, so SmartTableArray[begin] ends up as the least
        /// significant byte: 192..195 holding 0x05, 0, 0, 0 gives 5. The ulong keeps the low 8
        /// bytes of a wider range, and higher bytes are shifted out.
        /// </summary>
        private static string getNVMeSmartTableData(byte[] SmartTableArray, int begin, int finish)
        {
            ulong Data = 0;

            for (Int32 j = finish; j >= begin; j--)
            {
                Data = (Data << 8) + SmartTableArray[j];
            }

            return Data.ToString();
        }

        /// <summary>
        /// Returns SLC on the first non-empty SLC entry contained in the model, then TLC likewise,
        /// and otherwise MLC. SLC is checked first, so a model matching both lists counts as SLC.
        /// Empty entries match every string through Contains but are rejected by the inner test.
        /// </summary>
        private static string getHealthType(string[] SLCList, string[] TLCList, string model)
        {
            foreach (string SLCProduct in SLCList)
            {
                if (model.Contains(SLCProduct))
                    if (SLCProduct != "" && SLCProduct != null)
                        return "SLC";
            }
            foreach (string TLCProduct in TLCList)
            {
                if (model.Contains(TLCProduct))
                    if (TLCProduct != "" && TLCProduct != null)
                        return "TLC";
            }
            return "MLC";
        }

        /// <summary>
        /// Finds the CTL element whose first attribute equals CTL, then the first following FW
        /// element whose first attribute is FW or Default. It reads the text of each attribute
        /// element in the next SmartTable into smart_list. It returns true only when an Erase
        /// element ends the table and its Type text is read into eraseType.
        /// </summary>
        public static bool GetFunctionalData(string CTL, string FW, ref string[] smart_list, ref string eraseType, string xmlData)
        {
            using (XmlReader myRead = XmlReader.Create(new StringReader(xmlData)))
            {
                myRead.ReadOuterXml();
                myRead.ReadToFollowing("Each-CTL");

                string ctl_attribute = string.Empty;

                // When no further CTL exists, ReadToFollowing fails at the end of the data and
                // Value is empty, which ends the search with false instead of looping.
                while (ctl_attribute != CTL)
                {
                    myRead.ReadToFollowing("CTL");
                    myRead.MoveToFirstAttribute();
                    ctl_attribute = myRead.Value;
                    if (string.IsNullOrEmpty(ctl_attribute))
                        return false;
                }
                string FW_attribute = string.Empty;
                // A Default entry placed before the exact firmware stops the search there, so the
                // order of FW elements in the XML decides which table is used.
                while (FW_attribute != FW)
                {
                    // Neither the firmware nor a Default entry is listed.
                    if (!myRead.ReadToFollowing("FW"))
                        return false;
                    myRead.MoveToFirstAttribute();
                    FW_attribute = myRead.Value;
                    if (FW_attribute == "Default")
                    {
                        break;
                    }
                }

                // Capacity is 100 rows. An error keeps the rows read before it, but an unexpected
                // element name returns false with the array still at 100 slots.
                int i = 0;
                Array.Resize(ref smart_list, 100);
                myRead.ReadToFollowing("SmartTable");
                myRead.MoveToFirstAttribute();
                try
                {
                    while (myRead.Read())
                    {
                        if (myRead.IsStartElement())
                        {
                            switch (myRead.Name)
                            {
                                // break leaves only the switch, so the Read below steps onto the
                                // element's text and stores it as the next smart_list entry.
                                case "attribute":
                                    break;
                                case "Erase":
                                    // The list is trimmed before Type is read, so a true result
                                    // always comes with an exact-length smart_list.
                                    Array.Resize(ref smart_list, i);
                                    myRead.ReadToFollowing("Type");
                                    if (myRead.Read())
                                    {
                                        eraseType = myRead.Value.Trim();
                                        return true;
                                    }
                                    else
                                        return false;
                                default:
                                    return false;
                            }
                            if (myRead.Read())
                            {
                                smart_list[i] = myRead.Value.Trim();
                                i++;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    Array.Resize(ref smart_list, i);
                }
                // Reached only when the data ends or an error occurs before any Erase element, so
                // the method returns false with the rows read so far.
                Array.Resize(ref smart_list, i);
            }            
            return false;
        }
    }
}
