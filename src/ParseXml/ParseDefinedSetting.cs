/*
 * Parses a configuration XML held in a string, usually the text that ReadXmlData decrypts from a
 * file, and returns string lists through ref arrays and single settings through ref strings. Each
 * parser builds its own XmlReader over the text and jumps forward to a named section with
 * ReadToFollowing; most then walk the following nodes one at a time. The list readers resize the
 * caller's array to a fixed capacity, fill it from index 0, and on most exits shrink it to the
 * count read. Writing past capacity throws, and the catch truncates the list. No state is kept
 * between calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace ParseXml
{
    class ParseDefinedSetting
    {

        /// <summary>
        /// Finds the CTL entry whose first attribute equals CTL, then the first later FW entry
        /// matching FW or named Default. It collects the trimmed text of each attribute element
        /// after the following SmartTable until an Erase element, whose Type text goes into
        /// eraseType. It returns true only when that Erase/Type pair is reached.
        /// </summary>
        public bool GetFunctionalData(string CTL, string FW, ref string[] smart_list, ref string eraseType, string xmlData)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlData)))
            {
                reader.ReadOuterXml();
                reader.ReadToFollowing("Each-CTL");
                string tmpCTL = "";
                // Each CTL match is an exact, case-sensitive comparison of the element's first
                // attribute value.
                while (tmpCTL != CTL)
                {
                    reader.ReadToFollowing("CTL");
                    reader.MoveToFirstAttribute();
                    tmpCTL = reader.Value;
                    // This also ends the search when no further CTL element exists, because the
                    // reader's Value is then empty.
                    if (tmpCTL == "")
                    {
                        return false;
                    }
                }

                string tmpFW = "";
                // FW elements are searched in document order from the matched CTL onward. A
                // Default entry stops the search as soon as it is met, so a Default listed before
                // the exact firmware wins.
                while (tmpFW != FW)
                {
                    // Neither the firmware nor a Default entry is listed.
                    if (!reader.ReadToFollowing("FW"))
                    {
                        return false;
                    }
                    reader.MoveToFirstAttribute();
                    tmpFW = reader.Value;
                    if (tmpFW == "Default")
                    {
                        break;
                    }

                }

                int i = 0;
                // Capacity is 100 entries. A 101st attribute throws IndexOutOfRangeException,
                // which the catch below turns into a 100-entry list and a false result.
                Array.Resize(ref smart_list, 100);
                reader.ReadToFollowing("SmartTable");
                // This keeps the reader on SmartTable or its attribute, so the next Read enters
                // SmartTable's content rather than visiting the SmartTable start tag itself.
                reader.MoveToFirstAttribute();
                try
                {
                    while (reader.Read())
                    {

                        // IsStartElement skips end tags and text, so only element starts reach the
                        // switch.
                        if (reader.IsStartElement())
                        {
                            switch (reader.Name)
                            {
                                case "attribute":
                                    // The Read moves from the attribute start tag onto its text
                                    // node, whose Value is the entry.
                                    if (reader.Read())
                                    {
                                        smart_list[i] = reader.Value.Trim();
                                        i++;
                                    }
                                    break;
                                case "Erase":
                                    // Trims the unused slots before returning, e.g. 12 attributes
                                    // read leaves a 12-element array.
                                    Array.Resize(ref smart_list, i);
                                    reader.ReadToFollowing("Type");
                                    if (reader.Read())
                                    {
                                        eraseType = reader.Value.Trim();
                                        return true;
                                    }
                                    return false;
                                default:
                                    // Any other element ends parsing with false and leaves
                                    // smart_list at its 100-slot size.
                                    return false;
                            }
                        }
                    }
                }
                catch
                {
                    // The resize below runs after this catch as well, so the list is shrunk either
                    // way.
                    Array.Resize(ref smart_list, i);
                }
                Array.Resize(ref smart_list, i);
            }
            // Reached when the document ends without an Erase element or an exception was caught.
            return false;
        }

        /// <summary>
        /// Lists the values that follow the Standard element under Support-PN, up to 1000 entries.
        /// Reading continues past Standard's end until an exception occurs.
        /// ReadElementContentAsString throws on an element that has child elements, so the next
        /// container element usually ends the list. If the document instead ends normally, std_list
        /// keeps all 1000 slots, with the unused ones null.
        /// </summary>
        public void GetStdProductList (ref string[] std_list, string xmlData)
        {
            Array.Resize(ref std_list, 1000);
            using ( XmlReader reader = XmlReader.Create( new StringReader(xmlData) ) )
            {
                int i = 0;
                reader.ReadOuterXml();
                reader.ReadToFollowing("Support-PN");
                reader.ReadToFollowing("Standard");
                reader.MoveToFirstAttribute();
                try
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // ReadElementContentAsString consumes the end tag and leaves the
                                // reader on the following node. The loop's Read then steps past
                                // that node.
                                std_list[i] = reader.ReadElementContentAsString();
                                i++;
                                break;
                            // This picks up back-to-back siblings. For "<PN>A</PN><PN>B</PN>", the
                            // first PN gives "A" through the Element case and leaves the reader on
                            // the second PN. Read then lands on its text, and this case stores
                            // "B".
                            case XmlNodeType.Text:
                                std_list[i] = reader.Value;
                                i++;
                                break;
                            case XmlNodeType.Attribute:
                                break;
                            case XmlNodeType.EndElement:
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch
                {
                    // Shrinking happens only here, so a list of exactly i entries results only
                    // when an exception stops the loop.
                    Array.Resize(ref std_list, i);
                }
                reader.Close();
            }
         }

        /// <summary>
        /// Same walk as GetStdProductList, starting at the Customized element under Support-PN. It
        /// also shrinks the array when the document ends without an exception.
        /// </summary>
        public void GetCusProductList(ref string[] cus_list, string xmlData)
        {
            Array.Resize(ref cus_list, 1000);
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlData)))
            {
                int i = 0;
                reader.ReadOuterXml();
                reader.ReadToFollowing("Support-PN");
                reader.ReadToFollowing("Customized");
                reader.MoveToFirstAttribute();
                try
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                cus_list[i] = reader.ReadElementContentAsString();
                                i++;
                                break;
                            case XmlNodeType.Text:
                                cus_list[i] = reader.Value;
                                i++;
                                break;
                            case XmlNodeType.Attribute:
                                break;
                            case XmlNodeType.EndElement:
                                break;
                            default:
                                break;
                        }
                    }
                }
                catch
                {
                    Array.Resize(ref cus_list, i);
                    reader.Close();
                }
                // A length still equal to 1000 means the catch did not run, so the unused slots
                // are trimmed to the i entries read.
                if (cus_list.Length == 1000)
                {
                    Array.Resize(ref cus_list, i);
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Collects the trimmed text of the string elements after SLC, following FlashType, up to
        /// 1000 entries. It returns true when the first non-string element ends the run. It returns
        /// false when the document ends or an exception occurs.
        /// </summary>
        public bool GetSLCProductList(ref string[] SLC_list, string xmlData)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlData)))
            {
                reader.ReadOuterXml();
                reader.ReadToFollowing("FlashType");
                int i = 0;
                Array.Resize(ref SLC_list, 1000);
                reader.ReadToFollowing("SLC");
                reader.MoveToFirstAttribute();
                try
                {
                    while (reader.Read())
                    {

                        if (reader.IsStartElement())
                        {
                            switch (reader.Name)
                            {
                                case "string":
                                    if (reader.Read())
                                    {
                                        SLC_list[i] = reader.Value.Trim();
                                        i++;
                                    }
                                    break;
                                default:
                                    // Reaching a different element is the normal end of the SLC
                                    // list, so the array is cut to the count read.
                                    Array.Resize(ref SLC_list, i);
                                    return true;
                            }
                        }
                    }
                }
                catch
                {
                    Array.Resize(ref SLC_list, i);
                }
                Array.Resize(ref SLC_list, i);
                // After the resize, the length equals i. It is 1000 only when the array filled up:
                // a 1001st entry throws, the catch leaves 1000, and this branch empties the list.
                if (SLC_list.Length == 1000)
                {
                    Array.Resize(ref SLC_list, 0);
                }
                reader.Close();
            }
            return false;
        }

        /// <summary>
        /// Same procedure as GetSLCProductList, applied to the string elements after TLC.
        /// </summary>
        public bool GetTLCProductList(ref string[] TLC_list, string xmlData)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlData)))
            {
                reader.ReadOuterXml();
                reader.ReadToFollowing("FlashType");
                int i = 0;
                Array.Resize(ref TLC_list, 1000);
                reader.ReadToFollowing("TLC");
                reader.MoveToFirstAttribute();
                try
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement())
                        {
                            switch (reader.Name)
                            {
                                case "string":
                                    if (reader.Read())
                                    {
                                        TLC_list[i] = reader.Value.Trim();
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
                catch
                {
                    Array.Resize(ref TLC_list, i);
                }
                Array.Resize(ref TLC_list, i);
                if (TLC_list.Length == 1000)
                {
                    Array.Resize(ref TLC_list, 0);
                }
                reader.Close();
            }
            return false;
        }

        /// <summary>
        /// Same procedure as GetSLCProductList for the UID elements after FWSetting, with a
        /// capacity of 100. Here the first element other than UID ends the list with true.
        /// </summary>
        public bool GetFWUIDList(ref string[] UID_list, string xmlData)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlData)))
            {
                reader.ReadOuterXml();
                reader.ReadToFollowing("FWSetting");
                int i = 0;
                Array.Resize(ref UID_list, 100);
                reader.MoveToFirstAttribute();
                try
                {
                    while (reader.Read())
                    {
                        if (reader.IsStartElement())
                        {
                            switch (reader.Name)
                            {
                                case "UID":
                                    if (reader.Read())
                                    {
                                        UID_list[i] = reader.Value.Trim();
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
                catch
                {
                    Array.Resize(ref UID_list, i);
                }
                Array.Resize(ref UID_list, i);
                // Only an array filled to all 100 slots still has length 100 here, and such a list
                // is emptied.
                if (UID_list.Length == 100)
                {
                    Array.Resize(ref UID_list, 0);
                }
                reader.Close();
            }
            return false;
        }

        /// <summary>
        /// Reads xmlVer inside Version, then the next two elements in order as the tool version and
        /// the clone version. Each ReadElementContentAsString leaves the reader on the next node.
        /// This relies on those elements being directly adjacent, as they are once ReadXmlData has
        /// removed line breaks and tabs.
        /// </summary>
        public void GetToolXmlVer(ref string toolVer, ref string xmlVer, ref string cloneVer, string xmlData)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xmlData)))
                {
                    reader.ReadToFollowing("Version");
                    reader.ReadToFollowing("xmlVer");
                    xmlVer = reader.ReadElementContentAsString();
                    reader.MoveToAttribute("ToolVer");
                    toolVer = reader.ReadElementContentAsString();
                    reader.MoveToAttribute("CloneVer");
                    cloneVer = reader.ReadElementContentAsString();
                    // Removes every lowercase v, not only a leading one; for example, "v1.2"
                    // becomes "1.2".
                    cloneVer = cloneVer.Replace("v", "");
                    reader.Close();
                }
            }
            catch (Exception)
            {
                // On failure, any outputs already assigned keep their new values, and the others
                // keep the caller's values.
                Console.WriteLine("GetToolXmlVer(): = Read tool xml error.");
            }
        }

        /// <summary>
        /// Decrypts the DES-encrypted file at xmlPath into XmlData, using the ASCII bytes of sKey
        /// as both key and IV. It then strips line breaks and tabs so the parsers above see
        /// adjacent elements.
        /// </summary>
        public void ReadXmlData(ref string XmlData, string xmlPath, string sKey)
        {
            if (!File.Exists(xmlPath))
            {
                // A missing file returns an empty string immediately, skipping the tab removal
                // below.
                XmlData = "";
                return;
            }
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // DES takes an 8-byte key and IV, so a key of any other ASCII length throws here.
                // The catch reports it, and XmlData keeps the caller's value.
                des.Key = Encoding.ASCII.GetBytes(sKey);
                des.IV = Encoding.ASCII.GetBytes(sKey);
                FileStream fs = new FileStream(xmlPath, FileMode.Open, FileAccess.Read);
                ICryptoTransform icDe = des.CreateDecryptor();
                CryptoStream cs = new CryptoStream(fs, icDe, CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cs);
                XmlData = sr.ReadToEnd();
                XmlData = XmlData.Replace("\r", "").Replace("\n", "");
                fs.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("The file could not be read:\n");
                Console.WriteLine(e.Message);
            }
            // This runs after a failed read too, so it acts on whatever XmlData held when the
            // error occurred.
            XmlData = XmlData.Replace("\t", "");
        }
    }//end class
}//end namespace
