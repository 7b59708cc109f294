/*
 * Decrypts an XML configuration file into a single string, pulls lists out of it (standard and
 * customized product numbers, SLC and TLC model lists, firmware UIDs, per-controller SMART
 * attribute definitions), and decodes a raw SMART buffer into SMARTItem rows. ReadXmlData must run
 * first, because its output string is the xmlData every other parser reads. ParseDiskSMART calls
 * GetFunctionalData to fetch the "id,feature" strings for a controller and firmware. It then
 * passes them to SeparatSmartValue, which picks a decoding branch by controller name or interface
 * and fills the list through the classify helpers. Most XML errors are reported with
 * Crashes.TrackError and produce trimmed lists instead of exceptions.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace SSDScopeApp
{
    public static class XmlParsingClass
    {
        /// <summary>
        /// Decrypts the file with DES, using the ASCII bytes of sKey as both key and IV. DES needs
        /// an 8-byte key, so a sKey of any other ASCII length throws when Key is set, and control
        /// goes to the catch.
        /// </summary>
        public static void ReadXmlData(ref string XmlData, string xmlPath, string sKey)
        {
            // A missing file yields an empty string and no error report.
            if (!File.Exists(xmlPath))
            {
                XmlData = string.Empty;
                return;
            }

            try
            {
                DESCryptoServiceProvider decServiceProvider = new DESCryptoServiceProvider();
                decServiceProvider.Key = Encoding.ASCII.GetBytes(sKey);
                decServiceProvider.IV = Encoding.ASCII.GetBytes(sKey);

                FileStream fileStream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read);

                ICryptoTransform decryptor = decServiceProvider.CreateDecryptor();
                CryptoStream cryptoStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cryptoStream);

                XmlData = sr.ReadToEnd();
                // The decrypted text becomes one line with no CR or LF characters. This means the
                // list parsers below see adjacent elements with no whitespace nodes between them.
                XmlData = XmlData.Replace("\r", "").Replace("\n", "");

                fileStream.Close();
            }
            catch (Exception ex)
            {
                // If the failure happens before ReadToEnd finishes, XmlData keeps the value the
                // caller passed in.
                Crashes.TrackError(ex);
                System.Console.WriteLine("The file could not be read:\n");
                System.Console.WriteLine(ex.Message);
            }

            // This runs on both success and failure, so the caller's XmlData must not be null when
            // the read fails.
            XmlData = XmlData.Replace("\t", "");
        }

        /// <summary>
        /// Reads the text of the first xmlVer element after Version into xmlVer, then reads the
        /// content of the node the reader reaches next into toolVer.
        /// </summary>
        public static void GetToolXmlVer(ref string toolVer, ref string xmlVer, ref string cloneVer, string xmlData)
        {
            try
            {
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlData)))
                {
                    xmlReader.ReadToFollowing("Version");

                    xmlReader.ReadToFollowing("xmlVer");
                    // ReadElementContentAsString leaves the reader on the node after the xmlVer
                    // end tag, not on xmlVer.
                    xmlVer = xmlReader.ReadElementContentAsString();
                    xmlReader.MoveToAttribute("ToolVer");
                    toolVer = xmlReader.ReadElementContentAsString();

                    xmlReader.Close();
                }
            }
            catch (Exception ex)
            {
                // An XML error is only reported, so any output not yet assigned keeps its value
                // from before the call.
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Collects the text of the string elements under Standard (inside Support-PN) into
        /// std_list, sized to exactly the number found.
        /// </summary>
        public static void GetStdProductList(ref string[] std_list, string xmlData)
        {
            // There are 1000 working slots. A 1001st entry throws IndexOutOfRangeException, which
            // the catch reports, and the list is kept at 1000.
            Array.Resize(ref std_list, 1000);

            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlData)))
            {
                int i = 0;

                xmlReader.ReadOuterXml();   //skip unused node
                xmlReader.ReadToFollowing("Support-PN");
                xmlReader.ReadToFollowing("Standard");
                // Whether or not Standard has an attribute, the loop's first Read moves to
                // Standard's first child.
                xmlReader.MoveToFirstAttribute();

                try
                {
                    bool error = false;
                    while (xmlReader.Read() && !error)
                    {
                        switch (xmlReader.NodeType)
                        {
                            // ReadElementContentAsString leaves the reader on the node after the
                            // end tag. With <string>A</string><string>B</string>, A is taken here
                            // and the reader stops on B's start tag. The loop's Read then lands on
                            // B's text node, which the Text case takes, so the two cases
                            // alternate.
                            case XmlNodeType.Element:
                                {
                                    if (xmlReader.Name == "string")
                                    {
                                        std_list[i] = xmlReader.ReadElementContentAsString();
                                        i++;
                                    }
                                    else
                                    {
                                        // The first element with another name, for example the
                                        // sibling that follows Standard, ends the scan. Because
                                        // the flag is tested after Read, one more node is consumed
                                        // before the loop exits.
                                        error = true;
                                    }
                                }
                                break;
                            // This catches the values whose start tag was skipped by the Read that
                            // followed a ReadElementContentAsString.
                            case XmlNodeType.Text:
                                {
                                    std_list[i] = xmlReader.Value;
                                    i++;
                                }
                                break;
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                // The array is trimmed to the count after a normal end and after an error. With
                // three entries read, std_list ends with Length 3.
                Array.Resize(ref std_list, i);

                xmlReader.Close();
            }
        }

        /// <summary>
        /// Works like GetStdProductList, but for the Customized section, and it takes elements of
        /// any name. Reading therefore continues past the end of Customized. It stops at the end of
        /// the document, or at an element ReadElementContentAsString rejects, such as one with
        /// child elements, which goes to the catch.
        /// </summary>
        public static void GetCusProductList(ref string[] cus_list, string xmlData)
        {
            Array.Resize(ref cus_list, 1000);

            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlData)))
            {
                int i = 0;

                xmlReader.ReadOuterXml();   //skip unused node
                xmlReader.ReadToFollowing("Support-PN");
                xmlReader.ReadToFollowing("Customized");
                xmlReader.MoveToFirstAttribute();

                try
                {
                    while (xmlReader.Read())
                    {
                        switch (xmlReader.NodeType)
                        {
                            // Every element name is accepted here, so no element stops the scan.
                            case XmlNodeType.Element:
                                {
                                    cus_list[i] = xmlReader.ReadElementContentAsString();
                                    i++;
                                }
                                break;
                            case XmlNodeType.Text:
                                {
                                    cus_list[i] = xmlReader.Value;
                                    i++;
                                }
                                break;
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    // The array is trimmed here so that the check below leaves it alone.
                    Array.Resize(ref cus_list, i);
                    xmlReader.Close();
                }

                // This is true only when the loop ended without an exception, because the catch
                // has already set the length to i.
                if (cus_list.Length == 1000) Array.Resize(ref cus_list, i);

                xmlReader.Close();
            }
        }

        /// <summary>
        /// Collects the trimmed text of each string element under FlashType/SLC. It returns true
        /// when the list is ended by a sibling element, and false when the document ends or an
        /// error occurs.
        /// </summary>
        public static bool GetSLCProductList(ref string[] SLC_list, string xmlData)
        {

            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlData)))
            {
                xmlReader.ReadOuterXml();   //skip unused node
                xmlReader.ReadToFollowing("FlashType");

                int i = 0;
                Array.Resize(ref SLC_list, 1000);

                // The reader is positioned on SLC only after FlashType has been reached, so an SLC
                // element earlier in the document is not used.
                xmlReader.ReadToFollowing("SLC");
                xmlReader.MoveToFirstAttribute();

                try
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.IsStartElement())
                        {
                            switch (xmlReader.Name)
                            {
                                case "string":
                                    // The Read moves onto the element's text. For an empty
                                    // <string></string> it lands on the end tag, whose Value is
                                    // "", so an empty entry is stored.
                                    if (xmlReader.Read())
                                    {
                                        SLC_list[i] = xmlReader.Value.Trim();
                                        i++;
                                    }
                                    break;
                                // Any other element, for example the TLC sibling that follows SLC,
                                // marks the end of the list. This is the only path that returns
                                // true.
                                default:
                                    Array.Resize(ref SLC_list, i);
                                    return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Array.Resize(ref SLC_list, i);
                }

                Array.Resize(ref SLC_list, i);

                // After the resize this holds only when exactly 1000 entries were read. In that
                // case the list is emptied, so a full list comes back empty.
                if (SLC_list.Length == 1000) Array.Resize(ref SLC_list, 0);

                xmlReader.Close();
            }
            return false;

        }

        /// <summary>
        /// Same walk as GetSLCProductList, but it starts at the TLC element under FlashType and
        /// stops at the first sibling element not named string.
        /// </summary>
        public static bool GetTLCProductList(ref string[] TLC_list, string xmlData)
        {
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlData)))
            {
                xmlReader.ReadOuterXml();   //skip unused node
                xmlReader.ReadToFollowing("FlashType");

                int i = 0;
                Array.Resize(ref TLC_list, 1000);

                xmlReader.ReadToFollowing("TLC");
                xmlReader.MoveToFirstAttribute();

                try
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.IsStartElement())
                        {
                            switch (xmlReader.Name)
                            {
                                case "string":
                                    if (xmlReader.Read())
                                    {
                                        TLC_list[i] = xmlReader.Value.Trim();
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
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Array.Resize(ref TLC_list, i);
                }

                Array.Resize(ref TLC_list, i);

                if (TLC_list.Length == 1000) Array.Resize(ref TLC_list, 0);

                xmlReader.Close();
            }
            return false;
        }

        /// <summary>
        /// Collects the trimmed text of each UID child of FWSetting, with 100 slots. It returns
        /// true when a non-UID element ends the list.
        /// </summary>
        public static bool GetFWUIDList(ref string[] UID_list, string xmlData)
        {

            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlData)))
            {
                xmlReader.ReadOuterXml();   //skip unused node
                xmlReader.ReadToFollowing("FWSetting");

                int i = 0;
                Array.Resize(ref UID_list, 100);

                // No child element is searched for here, so the scan begins directly inside
                // FWSetting.
                xmlReader.MoveToFirstAttribute();
                try
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.IsStartElement())
                        {
                            switch (xmlReader.Name)
                            {
                                case "UID":
                                    if (xmlReader.Read())
                                    {
                                        UID_list[i] = xmlReader.Value.Trim();
                                        i++;
                                    }
                                    break;
                                // The first element not named UID ends the list and is the only
                                // true return.
                                default:
                                    Array.Resize(ref UID_list, i);
                                    return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Array.Resize(ref UID_list, i);
                }

                Array.Resize(ref UID_list, i);

                // This holds only when exactly 100 UIDs were read, and then the list is returned
                // empty.
                if (UID_list.Length == 100) Array.Resize(ref UID_list, 0);

                xmlReader.Close();
            }
            return false;
        }

        /// <summary>
        /// Looks up the SMART attribute definitions for the controller and firmware and, when
        /// found, decodes buf_smart into smartItemList. The result tells whether the XML lists the
        /// controller with a usable table.
        /// </summary>
        public static bool ParseDiskSMART(string phyDrive, InterfaceType interfaceType, bool isenclosure, ref string str_controller, string str_FW, string model, byte[] buf_smart, XmlInfo xmlInfo, ref List<SMARTItem> smartItemList)
        {
            // GetFunctionalData resizes this array when it reaches the attribute table. If the
            // controller is not found, the array stays as 16 nulls.
            string[] xml_smart_list = new string[16];

            bool IsControllerSupport = GetFunctionalData(str_controller, str_FW, xmlInfo.xmlContent, ref xml_smart_list);
            // For a drive in an enclosure with no entry of its own, the lookup is retried as
            // "SATACTL", and that name is written back to the caller through str_controller.
            if (!IsControllerSupport & isenclosure)
            {
                str_controller = "SATACTL";
                IsControllerSupport = GetFunctionalData(str_controller, str_FW, xmlInfo.xmlContent, ref xml_smart_list);
            }

            // SM2232AD is decoded even when the lookup fails, because its branch reads fixed
            // buffer offsets and does not use xml_smart_list.
            if (IsControllerSupport || str_controller == "SM2232AD") SeparatSmartValue(phyDrive, interfaceType, str_controller, buf_smart, xml_smart_list, ref smartItemList);

            return IsControllerSupport;
        }

        //Separat SMART value
        private static void SeparatSmartValue(string physicalDrive, InterfaceType interfaceType, string str_controller, byte[] buf_smart, string[] xml_smart_list, ref List<SMARTItem> smartItemList)
        {
            // Chooses one decoding branch, and the order matters. SM2232AD and SMI2242 both
            // contain "SM" and must come before the generic SM test. An NVMe interface wins over
            // an SM, TS or PS controller name. "SATACTL" contains none of SM, TS or PS, so it
            // reaches the SATA branch. Rows are appended but filled from index 0, so the caller's
            // list is expected to be empty on entry.
            int counter = 0;
            // One address per JM row, and it stays index-aligned with smartItemList.
            string[] Address = new string[xml_smart_list.Length * 3];

            if (str_controller.Contains("SM2232AD"))
            {
                for (int i = 0; i < 4; i++)
                {
                    smartItemList.Add(new SMARTItem());
                }
                //0x05	Number of Run Time Bad Blocks
                smartItemList[0].id                     = "0x05";
                smartItemList[0].feature                = "Number of Run Time Bad Blocks";
                // Big-endian 16-bit value: bytes 398 and 399 of 0x01 and 0x2C give 300.
                smartItemList[0].content                = ((buf_smart[398] << 8) + buf_smart[399]).ToString();

                //0x0C Power Cycle Count
                smartItemList[1].id                     = "0x0C";
                smartItemList[1].feature                = "Power Cycle Count";
                // Little-endian: byte 115 = 0x10 and byte 116 = 0x02 give 0x0210, which is 528.
                smartItemList[1].content                = ((buf_smart[116] << 8) + buf_smart[115]).ToString();

                //0xA1	Number of Valid Spare Blocks
                smartItemList[2].id                     = "0xA1";
                smartItemList[2].feature                = "Number of Valid Spare Blocks";
                smartItemList[2].content                = buf_smart[400].ToString();

                //0xA3	Number of Initial Invalid Blocks
                smartItemList[3].id                     = "0xA3";
                smartItemList[3].feature                = "Number of Initial Invalid Blocks";
                smartItemList[3].content                = ((buf_smart[396] << 8) + buf_smart[397]).ToString();

            }
            else if (str_controller.Contains("SMI2242"))
            {
                for (int i = 0; i < 7; i++)
                {
                    smartItemList.Add(new SMARTItem());
                }
                //0x05	Number of Run Time Bad Blocks
                smartItemList[0].id                     = "0x05";
                smartItemList[0].feature                = "Number of Run Time Bad Blocks";
                smartItemList[0].content                = ((buf_smart[398] << 8) + buf_smart[399]).ToString();

                //0x0C Power Cycle Count
                smartItemList[1].id                     = "0x0C";
                smartItemList[1].feature                = "Power Cycle Count";
                smartItemList[1].content                = ((buf_smart[116] << 8) + buf_smart[115]).ToString();

                //0xA1	Number of Valid Spare Blocks
                smartItemList[2].id                     = "0xA1";
                smartItemList[2].feature                = "Number of Valid Spare Blocks";
                smartItemList[2].content                = ((buf_smart[418] << 8) + buf_smart[419]).ToString();

                //0xA3	Number of Initial Invalid Blocks
                smartItemList[3].id                     = "0xA3";
                smartItemList[3].feature                = "Number of Initial Invalid Blocks";
                smartItemList[3].content                = ((buf_smart[396] << 8) + buf_smart[397]).ToString();

                //0xA5	Maximum Erase Count
                smartItemList[4].id                     = "0xA5";
                smartItemList[4].feature                = "Maximum Erase Count";
                // Three-byte big-endian counter: bytes 426 to 428 of 0x00, 0x01, 0x00 give 256.
                smartItemList[4].content                = ((buf_smart[426] << 16) + (buf_smart[427] << 8) + buf_smart[428]).ToString();

                //0xA6	Minimum Erase Count
                smartItemList[5].id                     = "0xA6";
                smartItemList[5].feature                = "Minimum Erase Count";
                smartItemList[5].content                = ((buf_smart[429] << 16) + (buf_smart[430] << 8) + buf_smart[431]).ToString();

                //0xA7	Average Erase Count
                smartItemList[6].id                     = "0xA7";
                smartItemList[6].feature                = "Average Erase Count";
                smartItemList[6].content                = ((buf_smart[421] << 16) + (buf_smart[422] << 8) + buf_smart[423]).ToString();
            }
            else if (str_controller.Contains("JM"))
            {
                // This pre-allocates three rows per XML entry. The rows are trimmed or padded to
                // the real count after parsing.
                for (int i = 0; i < xml_smart_list.Length * 3; i++)
                {
                    smartItemList.Add(new SMARTItem());
                }

                for (int i = 0; i < xml_smart_list.Length; i++)
                {
                    int flag_end = 1;
                    int index = -1;
                    // An entry has the form "id,addr,feature;addr,feature;". For example,
                    // "0xF1,0,Name;1-4,Total;" gives row [0xF1, addr 0, Name] and row ["", addr
                    // 1-4, Total]. Only the first row carries the id. A segment not ended by ';'
                    // is ignored.
                    int index_start = xml_smart_list[i].IndexOf(",");
                    if (index_start > 0)
                    {
                        smartItemList[counter].id = xml_smart_list[i].Substring(0, index_start); // get id

                        while (flag_end > 0)
                        {
                            flag_end = xml_smart_list[i].IndexOf(";", index_start + 1);
                            if (flag_end > 0)
                            {
                                //total
                                string temp = xml_smart_list[i].Substring(index_start + 1, flag_end - index_start - 1);
                                index = temp.IndexOf(",");
                                Address[counter] = temp.Substring(0, index); // get Address
                                smartItemList[counter].feature = temp.Substring(index + 1, temp.Length - index - 1); // get feature
                                if (smartItemList[counter].id == null) smartItemList[counter].id = string.Empty;
                                index_start = flag_end;
                                counter++;
                            }
                        }
                    }
                }

                // Rows are removed from the end back to counter, so the list holds exactly one row
                // per parsed segment.
                if (smartItemList.Count > counter)
                {
                    for (int i = smartItemList.Count() - 1; i >= counter; i--)
                    {
                        smartItemList.Remove(smartItemList[i]);
                    }
                }
                else
                {
                    for (int i = smartItemList.Count; i < counter; i++) smartItemList.Add(new SMARTItem());
                }
                // Trimming keeps Address[j] paired with smartItemList[j] for
                // JMISmartTableClassify.
                Array.Resize(ref Address, counter);

                JMISmartTableClassify(buf_smart, Address, ref smartItemList);
            }
            else if (Utilities.GetInterfaceProp(interfaceType).Interface.ToUpper().Contains("NVME"))
            {
                // Each entry is split at its first comma only. "0x05,Name, more" gives id 0x05 and
                // feature "Name, more".
                for (int i = 0; i < xml_smart_list.Length; i++)
                {
                    smartItemList.Add(new SMARTItem());
                }

                for (int i = 0; i < smartItemList.Count; i++)
                {
                    int index_start = xml_smart_list[i].IndexOf(",");
                    if (index_start > 0)
                    {
                        smartItemList[i].id = xml_smart_list[i].Substring(0, index_start);
                        smartItemList[i].feature = xml_smart_list[i].Substring(index_start + 1, xml_smart_list[i].Length - index_start - 1);
                    }
                }

                SeparatNVMeSmartValue(buf_smart, ref smartItemList);               
            }
            else if (str_controller.Contains("SM") || str_controller.Contains("TS") || str_controller.Contains("PS"))
            {
                // Same "id,feature" split as the NVMe branch, but the values come from the 12-byte
                // attribute records instead of fixed NVMe offsets.
                for (int i = 0; i < xml_smart_list.Length; i++)
                {
                    smartItemList.Add(new SMARTItem());
                }

                for (int i = 0; i < xml_smart_list.Length; i++)
                {
                    int index_start = xml_smart_list[i].IndexOf(",");
                    if (index_start > 0)
                    {
                        smartItemList[i].id = xml_smart_list[i].Substring(0, index_start);
                        smartItemList[i].feature = xml_smart_list[i].Substring(index_start + 1, xml_smart_list[i].Length - index_start - 1);
                    }
                }
                SMISmartTableClassify(buf_smart, str_controller, ref smartItemList);
            }
            else if (str_controller.Contains("SATA"))
            {
                //read threshold value for SATA
                for (int i = 0; i < 30; i++)
                {
                    // GeneralSmartTableClassify indexes rows 0 to 29 by record slot, so exactly 30
                    // rows are added.
                    smartItemList.Add(new SMARTItem());
                }
                byte[] buf_smart_thr = new byte[512];                
                Utilities ut_ext = new Utilities();               
                // The threshold table comes from a separate handle on physicalDrive, which is
                // closed as soon as it has been read.
                nint hPhysical = Utilities.createDiskHandle(physicalDrive);
                ut_ext.ReadSMARTThreshold_SCSI(hPhysical, ref buf_smart_thr);
                Utilities.closeHandle(hPhysical);

                GeneralSmartTableClassify(buf_smart, buf_smart_thr, ref smartItemList);
            }
        }

        //JMIC original format           
        private static void JMISmartTableClassify(byte[] SmartTableArray, string[] Offset, ref List<SMARTItem> smartItem_list)
        {
            // buf_smart holds up to 30 records of 12 bytes each, starting at offset 2, with the
            // attribute id in the first byte and 0 for an unused slot. Each record's value fills
            // the row with the matching id plus its continuation rows.
            for (int i = 0; i < 30; i++)
            {
                // For example, slot 3 starts at 2 + 3*12 = 38.
                int target = 2 + i * 12;
                byte table_id = SmartTableArray[target];
                if (table_id != 0x00)
                {
                    // The id is formatted as "0x" plus two uppercase hex digits, for example 9
                    // gives "0x09". It is compared without case, so XML ids in "0x0a" style still
                    // match.
                    string id = "0x" + ((byte)(table_id)).ToString("X2");

                    for (int j = 0; j < smartItem_list.Count(); j++)
                    {
                        if (smartItem_list[j].id != null && smartItem_list[j].id.ToUpper() == id.ToUpper() && smartItem_list[j].id != "")
                        {
                            // Continuation rows are the rows with an empty id that follow the
                            // matching row, up to 16 rows. The scan stops at the next row with its
                            // own id or at the end of the list.
                            for (int k = 0; k < 16; k++)
							{
								if (j + k >= smartItem_list.Count()) break;
								if (smartItem_list[j + k].id != "" && k != 0) break;

                                //get attribute content
                                smartItem_list[j + k].content = getJMISmartTableData(target, Offset[j + k], SmartTableArray);
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns one JM address into a decimal string of bytes taken from the record that starts at
        /// Address.
        /// </summary>
        private static string getJMISmartTableData(int Address, string offset, byte[] SmartTableArray)
        {
            int start = 0, end = 0;
            int result = 0;
            string content = string.Empty;


            // An address shorter than 3 characters, such as "12", is a single byte offset. A
            // longer one, such as "1-2", is a byte range.
            if (offset.Length < 3) content = SmartTableArray[Address + Convert.ToInt32(offset)].ToString();
            else
            {
                start = Convert.ToInt32(offset.Substring(offset.IndexOf("-") + 1, offset.Length - offset.IndexOf("-") - 1));
                end = Convert.ToInt32(offset.Substring(0, offset.IndexOf("-")));

                // The higher offset is the most significant byte. With "5-6", byte 5 = 0x34 and
                // byte 6 = 0x12 give 0x1234, which is 4660. If the first number is larger, as in
                // "6-5", no bytes are read and the result is "0".
                for (int i = start; i >= end; i--)
                    result = (result << 8) + SmartTableArray[Address + i];

                content = result.ToString();
            }

            while (content.Contains("\0"))
                content = content.Replace("\0", "");

            // Leading zeros are removed, and an empty result becomes "0", so a zero value is shown
            // as "0".
            while (true)
            {
                if (content != "" && content != null)
                {
                    string check = content.Substring(0, 1);
                    if (check == "0") content = content.Substring(1, content.Length - 1);
                    else break;
                }
                else
                {
                    content = "0";
                    break;
                }
            }

            return content;
        }

        //SMI/Toshiba/Phison
        private static void SMISmartTableClassify(byte[] SmartTableArray, string controller, ref List<SMARTItem> smartItem_list)
        {
            // Uses the same 12-byte record layout as the JM parser, but fills only the first row
            // whose id matches the record.
            for (int i = 0; i < 30; i++)
            {
                int target = 2 + i * 12;
                byte table_id = SmartTableArray[target];
                if (table_id != 0x00)
                {
                    string id = "0x" + ((byte)table_id).ToString("X2");
                    for (int j = 0; j < smartItem_list.Count(); j++)
                    {
                        //get attribute table
                        if (smartItem_list[j].id != null && smartItem_list[j].id.ToUpper() == id.ToUpper() && smartItem_list[j].id != "")
                        {
                            // For 0xC2, only the single byte at record offset 5 is used, not a
                            // multi-byte raw value.
                            if (id.ToUpper() == "0XC2")
                            {
                                smartItem_list[j].content    = SmartTableArray[target + 5].ToString();
                                break;
                            }
                            //get attribute content
                            smartItem_list[j].content = getSMISmartTableData(target, SmartTableArray);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads record bytes 5 to 11 as a little-endian 7-byte number. Bytes 5 and 6 of 0x10 and
        /// 0x27 with the rest 0 give 0x2710, which is 10000.
        /// </summary>
        private static string getSMISmartTableData(int Address, byte[] SmartTableArray)
        {
            long result = 0;
            string content;

            for (int i = 6; i >= 0; i--)
                result = (result << 8) + SmartTableArray[Address + i + 5];

            content = result.ToString();

            while (content.Contains("\0"))
                content = content.Replace("\0", "");

            while (true)
            {
                if (content != "" && content != null)
                {
                    string check = content.Substring(0, 1);
                    if (check == "0") content = content.Substring(1, content.Length - 1);
                    else break;
                }
                else
                {
                    content = "0";
                    break;
                }
            }
            return content;
        }

        /// <summary>
        /// Fills rows directly from the record slots, then adds thresholds from a second table with
        /// the same layout. SmartItem_list must have at least 30 rows.
        /// </summary>
        private static void GeneralSmartTableClassify(byte[] SmartTableArray, byte[] SmartThresholdArray, ref List<SMARTItem> smartItem_list)
        {
            //SMART value
            for (int i = 0; i < 30; i++)
            {
                int target = 2 + i * 12;
                byte table_id = SmartTableArray[target];
                if (table_id != 0x00)
                {
                    string id                           = "0x" + ((byte)table_id).ToString("X2");
                    // Rows are placed by slot position, not by XML order. A row whose slot is
                    // empty keeps an empty id and cannot match a threshold.
                    smartItem_list[i].id                = id;
                    smartItem_list[i].current           = SmartTableArray[target + 3].ToString();
                    smartItem_list[i].worst             = SmartTableArray[target + 4].ToString();
                    smartItem_list[i].content           = getGeneralSmartTableData(target, SmartTableArray);
                }
            }

            //SMART THRESHOLD
            for (int i = 0; i < 30; i++)
            {
                int target = 2 + i * 12;
                byte table_id = SmartThresholdArray[target];
                if (table_id != 0x00)
                {
                    string id = "0x" + ((byte)table_id).ToString("X2");
                    for (int j = 0; j < smartItem_list.Count(); j++)
                    {
                        if (smartItem_list[j].id != null && smartItem_list[j].id.ToUpper() == id.ToUpper() && smartItem_list[j].id != "")
                        {
                            // In the threshold table, the threshold is the byte right after the
                            // id, at record offset 1.
                            smartItem_list[j].threshold = SmartThresholdArray[target + 1].ToString();
                            break;
                        }
                    }

                }
                else
                {
                    // An empty threshold slot sets threshold "0" on the row at the same position,
                    // whether or not that row has a value.
                    smartItem_list[i].threshold = "0";
                }
            }
        }

        /// <summary>
        /// Reads record bytes 5 to 10 as a little-endian 6-byte raw value. For example, 0x01 and
        /// 0x02 followed by zeros give 0x0201, which is 513.
        /// </summary>
        private static string getGeneralSmartTableData(int Address, byte[] SmartTableArray)
        {
            long result = 0;
            string content = string.Empty;

            for (int i = 5; i >= 0; i--) result = (result << 8) + SmartTableArray[Address + i + 5];

            content = result.ToString();

            while (content.Contains("\0"))
                content = content.Replace("\0", "");

            while (true)
            {
                if (content != "" && content != null)
                {
                    string check = content.Substring(0, 1);
                    if (check == "0") content = content.Substring(1, content.Length - 1);
                    else break;
                }
                else
                {
                    content = "0";
                    break;
                }
            }
            return content;
        }

        //NVMe
        private static void SeparatNVMeSmartValue(byte[] buf_smart, ref List<SMARTItem> smartItem_list)
        {
            // Maps fixed NVMe buffer offsets onto rows 0 to 16 in XML order, so the XML must list
            // these attributes in this order.
            try
            {
                smartItem_list[0].content           = buf_smart[0].ToString();
                // Little-endian 16-bit value minus 273. Bytes 1 and 2 of 0x3C and 0x01 give 316 -
                // 273 = 43.
                smartItem_list[1].content           = ((buf_smart[2] << 8) + buf_smart[1] - 273).ToString();
                smartItem_list[2].content           = buf_smart[3].ToString();
                smartItem_list[3].content           = buf_smart[4].ToString();
                smartItem_list[4].content           = buf_smart[5].ToString();
                // Ten 16-byte little-endian counters at 32 to 191, each 16 bytes after the
                // previous one.
                smartItem_list[5].content           = getNVMeSmartTableData(buf_smart, 32, 47);
                smartItem_list[6].content           = getNVMeSmartTableData(buf_smart, 48, 63);
                smartItem_list[7].content           = getNVMeSmartTableData(buf_smart, 64, 79);
                smartItem_list[8].content           = getNVMeSmartTableData(buf_smart, 80, 95);
                smartItem_list[9].content           = getNVMeSmartTableData(buf_smart, 96, 111);
                smartItem_list[10].content          = getNVMeSmartTableData(buf_smart, 112, 127);
                smartItem_list[11].content          = getNVMeSmartTableData(buf_smart, 128, 143);
                smartItem_list[12].content          = getNVMeSmartTableData(buf_smart, 144, 159);
                smartItem_list[13].content          = getNVMeSmartTableData(buf_smart, 160, 175);
                smartItem_list[14].content          = getNVMeSmartTableData(buf_smart, 176, 191);
                
                // Two 4-byte little-endian fields follow, at 192 to 195 and 196 to 199.
                smartItem_list[15].content          = getNVMeSmartTableData(buf_smart, 192, 195);
                smartItem_list[16].content          = getNVMeSmartTableData(buf_smart, 196, 199);
            }
            catch
            {
                // A list with fewer than 17 rows, or a buffer shorter than 200 bytes, lands here.
                // Rows filled before the failure keep their values.
                Utilities.writeLog_DeviceDetect("[Error] Parsing NVMe SMART, Size not match (<17)");
            }
        }

        /// <summary>
        /// Folds bytes begin through finish into one number, with the byte at finish most
        /// significant.
        /// </summary>
        private static string getNVMeSmartTableData(byte[] SmartTableArray, int begin, int finish)
        {
            ulong result = 0;

            //little - endian
            for (int i = finish; i >= begin; i--)
            {
                result = (result << 8) + SmartTableArray[i];
            }

            return result.ToString();
        }

        /// <summary>
        /// Returns "TLC" when the model name contains any entry of TLCList, otherwise "MLC".
        /// </summary>
        private static string getHealthType(string[] TLCList, string model)
        {
            foreach (var TLC in TLCList)
            {
                if (model.Contains(TLC))
                {
                    // Empty entries are skipped because every string contains "", which would
                    // otherwise mark every model as TLC.
                    if (TLC != "" && TLC != null)
                    {
                        return "TLC";
                    }
                }
            }
            return "MLC";
        }

        /// <summary>
        /// Walks each CTL element after Each-CTL, comparing its first attribute with CTL. It
        /// returns true on a match and false when no further CTL element exists.
        /// </summary>
        public static bool isControllerSupport(string CTL, string xmlData)
        {
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlData)))
            {
                xmlReader.ReadOuterXml();   //skip unused node
                xmlReader.ReadToFollowing("Each-CTL");

                string xmlCTL = string.Empty;

                // An empty CTL never enters the loop, so it is logged and returns false.
                while (xmlCTL != CTL)
                {
                    xmlReader.ReadToFollowing("CTL");
                    xmlReader.MoveToFirstAttribute();
                    xmlCTL = xmlReader.Value;

                    if (xmlCTL == CTL)
                        return true;

                    // After the last CTL element, ReadToFollowing leaves the reader at the end,
                    // where Value is empty, and this ends the search. A CTL element whose first
                    // attribute is empty also ends it.
                    if (string.IsNullOrEmpty(xmlCTL))
                        return false;
                }
            }

            Utilities.writeLog_DeviceDetect("###Controller \"" + CTL + "\" not in list");
            return false;
        }

        /// <summary>
        /// Finds the controller's entry, then its firmware entry, and copies the trimmed text of
        /// each attribute element in the following SmartTable into smart_list. It returns true only
        /// when an Erase element and a readable node after Type follow the attributes.
        /// </summary>
        public static bool GetFunctionalData(string CTL, string FW, string xmlData, ref string[] smart_list)
        {
            using (XmlReader xmlReader = XmlReader.Create(new StringReader(xmlData)))
            {
                xmlReader.ReadOuterXml();   //skip unused node
                xmlReader.ReadToFollowing("Each-CTL");

                string xmlCTL = string.Empty;

                while (xmlCTL != CTL)
                {
                    xmlReader.ReadToFollowing("CTL");
                    xmlReader.MoveToFirstAttribute();
                    xmlCTL = xmlReader.Value;

                    if (string.IsNullOrEmpty(xmlCTL))
                        return false;
                }

                string xmlFW = string.Empty;

                while (xmlFW != FW)
                {
                    // Neither the firmware nor a Default entry is listed.
                    if (!xmlReader.ReadToFollowing("FW"))
                        return false;
                    xmlReader.MoveToFirstAttribute();
                    xmlFW = xmlReader.Value;

                    // The first FW element whose first attribute equals FW or "Default" is used.
                    // This means a Default entry listed before the exact firmware wins.
                    if (xmlFW == "Default")   // try applying the default SMART
                    {
                        break;
                    }
                }

                int i = 0;
                // There are 100 working slots. On the success path the array is trimmed at Erase.
                // On a false return from the default case it stays at 100, with nulls after the
                // entries read.
                Array.Resize(ref smart_list, 100);

                xmlReader.ReadToFollowing("SmartTable");
                xmlReader.MoveToFirstAttribute();

                try
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.IsStartElement())
                        {
                            switch (xmlReader.Name)
                            {
                                // Read moves onto the text of the attribute element. Each value is
                                // one "id,feature" or JM-style string used by SeparatSmartValue.
                                case "attribute":
                                    if (xmlReader.Read())
                                    {
                                        smart_list[i] = xmlReader.Value.Trim();
                                        i++;
                                    }
                                    break;
                                // Erase marks the end of the attribute list, so smart_list is
                                // trimmed to the exact count before the Type check.
                                case "Erase":
                                    Array.Resize(ref smart_list, i);
                                    xmlReader.ReadToFollowing("Type");

                                    if (xmlReader.Read())
                                    {
                                        return true;
                                    }

                                    return false;
                                default:
                                    // Any other element inside the table makes the whole lookup
                                    // fail.
                                    return false;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    Array.Resize(ref smart_list, i);
                }

                Array.Resize(ref smart_list, i);
            }

            return false;
        }

    }


}
