/*
 * Writes a WbsManager's WBS nodes, tariff entries and movements with their measures to an XML
 * file, and reads such a file back into a manager. Export.Save builds the whole document in memory
 * and saves it in one call. Either ImportXml overload checks its arguments, optionally empties the
 * manager, loads the XML and hands it to LoadChildNodes. LoadChildNodes handles sections in
 * document order, so a movement can link only to WBS nodes already in the manager and to tariff
 * entries read earlier in the file, which is the order Save writes them in. After parsing, the
 * manager's Calc runs and NewHandle is set from the IDs seen; any exception ends in a false return
 * with its message in LastError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace IxlaLor
{
    /// <summary>
    /// Static writer; LastError holds the message of the most recent failed Save and is left as it
    /// was by a successful one.
    /// </summary>
    public class Export
    {
        public static string LastError { get; private set; }
        /// <summary>
        /// csLocalFolderPath goes straight to XmlDocument.Save, so it must name the output file
        /// itself, not a folder. With bSelected false every WBS node, tariff entry and movement is
        /// written; with true only those whose Selected flag is set. Any exception, from a null
        /// manager to an unwritable path, is caught: the method returns false and stores the
        /// message in LastError.
        /// </summary>
        public static bool Save(WbsManager cWbsMng, string csLocalFolderPath, bool bSelected = false)
        {
            try
            {
                //Write XML file

                XmlDocument xDoc = new XmlDocument();

                // XmlDocument.Save(string) takes its output encoding from this declaration, so
                // names and descriptions are written as ISO-8859-1.
                XmlDeclaration decl = xDoc.CreateXmlDeclaration("1.0", "ISO-8859-1", null);

                XmlElement root = xDoc.CreateElement("QuantoDocument");
                // DocumentElement is still null here, so InsertBefore adds the declaration as the
                // first child; the root element is appended after it, keeping the declaration at
                // the top of the file.
                xDoc.InsertBefore(decl, xDoc.DocumentElement);
                xDoc.AppendChild(root);

                {
                    //Block QuantoData
                    XmlElement xNodeData = xDoc.CreateElement("QuantoData");
                    root.AppendChild(xNodeData);

                    {
                        //Block WBS Wbs
                        XmlElement xNodeWbs = xDoc.CreateElement("Wbs");
                        xNodeData.AppendChild(xNodeWbs);

                        //WBS
                        foreach (WbsItem cWbs in cWbsMng.WbsItems)
                        {
                            // Same as !bSelected || cWbs.Selected: a node is skipped only in
                            // selected mode when its flag is off.
                            if (bSelected == false || (bSelected && cWbs.Selected))
                            {
                                //WBS
                                XmlElement xNodeWbsPrj = xDoc.CreateElement("WbsPrj");
                                xNodeWbsPrj.SetAttribute("ID", cWbs.ID.ToString());
                                // IDP carries the parent node's ID, which LoadChildNodes reads
                                // back as the ParentID of a newly created WbsItem.
                                xNodeWbsPrj.SetAttribute("IDP", cWbs.ParentID.ToString());
                                xNodeWbsPrj.SetAttribute("Guid", cWbs.Guid.ToString());

                                XmlElement xNodeWbsPrj1 = xDoc.CreateElement("Descr");
                                xNodeWbsPrj1.InnerText = cWbs.Name;
                                xNodeWbsPrj.AppendChild(xNodeWbsPrj1);

                                XmlElement xNodeTot = xDoc.CreateElement("Value");
                                // Rounded to WDec.Imp decimals and written with the invariant
                                // culture, so the separator is always '.' and there is no grouping
                                // whatever the thread culture: with Imp 2, 1234.5678 becomes
                                // "1234.57".
                                double dTot = Math.Round(cWbs.Value, WDec.Imp);
                                xNodeTot.InnerText = dTot.ToString(CultureInfo.InvariantCulture);
                                xNodeWbsPrj.AppendChild(xNodeTot);

                                xNodeWbs.AppendChild(xNodeWbsPrj);

                            }


                        }

                        //Block EDP List <QuantoEDPList>
                        XmlElement xNodeEDP = xDoc.CreateElement("QuantoEDPList");
                        xNodeData.AppendChild(xNodeEDP);

                        //EDP
                        foreach (TarVoice cEdp in cWbsMng.EDP)
                        {
                            if (bSelected == false || (bSelected && cEdp.Selected))
                            {
                                XmlElement xNodeQuantoEDP = xDoc.CreateElement("QuantoEDP");
                                // This ID is what each movement's QuantoMOVEDPItem refers to;
                                // LoadChildNodes maps it back to a tariff entry through
                                // cEdpByFileID.
                                xNodeQuantoEDP.SetAttribute("ID", cEdp.ID.ToString());

                                XmlElement xNodeQuantoEDP1 = xDoc.CreateElement("TarEDP");
                                xNodeQuantoEDP1.InnerText = cEdp.Code;
                                xNodeQuantoEDP.AppendChild(xNodeQuantoEDP1);

                                xNodeQuantoEDP1 = xDoc.CreateElement("TarUM");
                                xNodeQuantoEDP1.InnerText = cEdp.UM;
                                xNodeQuantoEDP.AppendChild(xNodeQuantoEDP1);

                                xNodeQuantoEDP1 = xDoc.CreateElement("Descr");
                                xNodeQuantoEDP1.InnerText = cEdp.Descr;
                                xNodeQuantoEDP.AppendChild(xNodeQuantoEDP1);

                                xNodeQuantoEDP1 = xDoc.CreateElement("Price");
                                // Price gets the same WDec.Imp rounding and invariant formatting
                                // as the WBS values.
                                double dTot = Math.Round(cEdp.Price, WDec.Imp);
                                xNodeQuantoEDP1.InnerText = dTot.ToString(CultureInfo.InvariantCulture);
                                xNodeQuantoEDP.AppendChild(xNodeQuantoEDP1);

                                xNodeQuantoEDP1 = xDoc.CreateElement("Steel");
                                // Steel is written as the constant "0" for every tariff entry.
                                xNodeQuantoEDP1.InnerText = "0";
                                xNodeQuantoEDP.AppendChild(xNodeQuantoEDP1);

                                xNodeEDP.AppendChild(xNodeQuantoEDP);
                            }
                        }

                    }

                    //Block MOV
                    XmlElement xNodeMov = xDoc.CreateElement("QuantoMOVItems");
                    xNodeData.AppendChild(xNodeMov);

                    //Write WBS
                    foreach (WbsItem cWbs in cWbsMng.WbsItems)
                    {
                        //Write MOV
                        foreach (MovItem cMov in cWbs.MovItems)
                        {
                            // Movements are filtered only by their own Selected flag; the flag of
                            // the WBS node that holds them is not consulted.
                            if (bSelected == false || (bSelected && cMov.Selected))
                            {
                                XmlElement xNodeMovItem = xDoc.CreateElement("QuantoMOVItem");
                                xNodeMovItem.SetAttribute("ID", cMov.ID.ToString());

                                XmlElement xNodeElementTmp = xDoc.CreateElement("QuantoMOVWbsPrj");
                                // cMov.Wbs and cMov.EdpVoice must be non-null here, otherwise the
                                // NullReferenceException ends the save with false; the IDs written
                                // let LoadChildNodes relink the movement to its WBS node and
                                // tariff entry.
                                xNodeElementTmp.SetAttribute("ID", cMov.Wbs.ID.ToString());
                                xNodeMovItem.AppendChild(xNodeElementTmp);

                                xNodeElementTmp = xDoc.CreateElement("QuantoMOVEDPItem");
                                xNodeElementTmp.SetAttribute("ID", cMov.EdpVoice.ID.ToString());
                                xNodeMovItem.AppendChild(xNodeElementTmp);

                                xNodeElementTmp = xDoc.CreateElement("Value");
                                // Importo rounds to WDec.Imp decimals and Qta to WDec.Qta, so the
                                // two can keep different precision when those settings differ.
                                double dTot = Math.Round(cMov.Importo, WDec.Imp);
                                xNodeElementTmp.InnerText = dTot.ToString(CultureInfo.InvariantCulture);
                                xNodeMovItem.AppendChild(xNodeElementTmp);

                                xNodeElementTmp = xDoc.CreateElement("Qta");
                                dTot = Math.Round(cMov.Qta, WDec.Qta);
                                xNodeElementTmp.InnerText = dTot.ToString(CultureInfo.InvariantCulture);
                                xNodeMovItem.AppendChild(xNodeElementTmp);

                                //Block Items
                                XmlElement xNodeMovGItem = xDoc.CreateElement("QuantoMOVGItem");
                                // The group element repeats the movement's ID; LoadChildNodes
                                // converts this attribute and throws if it is missing.
                                xNodeMovGItem.SetAttribute("ID", cMov.ID.ToString());
                                xNodeMovItem.AppendChild(xNodeMovGItem);


                                //Mis Items
                                foreach (MisItem cMeasure in cMov.Measures)
                                {
                                    // Every measure of a written movement is written, with no
                                    // Selected filter at this level, inside the group element.
                                    XmlElement xNodeMeasureTmp = xDoc.CreateElement("QuantoMOVMis");
                                    xNodeMeasureTmp.SetAttribute("ID", cMeasure.ID.ToString());
                                    xNodeMovGItem.AppendChild(xNodeMeasureTmp);

                                    xNodeElementTmp = xDoc.CreateElement("Descr");
                                    xNodeElementTmp.InnerText = cMeasure.Descr;
                                    xNodeMeasureTmp.AppendChild(xNodeElementTmp);

                                    // Measures are written only in the text forms with the S
                                    // suffix (FPUS, FLUS, FLAS, FALS, FPDS); LoadChildNodes
                                    // accepts these as well as the forms without S.
                                    xNodeElementTmp = xDoc.CreateElement("FPUS");
                                    xNodeElementTmp.InnerText = cMeasure.PU;
                                    xNodeMeasureTmp.AppendChild(xNodeElementTmp);

                                    xNodeElementTmp = xDoc.CreateElement("FLUS");
                                    xNodeElementTmp.InnerText = cMeasure.LU;
                                    xNodeMeasureTmp.AppendChild(xNodeElementTmp);

                                    xNodeElementTmp = xDoc.CreateElement("FLAS");
                                    xNodeElementTmp.InnerText = cMeasure.LA;
                                    xNodeMeasureTmp.AppendChild(xNodeElementTmp);

                                    xNodeElementTmp = xDoc.CreateElement("FALS");
                                    xNodeElementTmp.InnerText = cMeasure.AL;
                                    xNodeMeasureTmp.AppendChild(xNodeElementTmp);

                                    xNodeElementTmp = xDoc.CreateElement("FPDS");
                                    xNodeElementTmp.InnerText = cMeasure.PD;
                                    xNodeMeasureTmp.AppendChild(xNodeElementTmp);
                                 }

                                // The movement element joins the MOV block only after all of its
                                // children are built.
                                xNodeMov.AppendChild(xNodeMovItem);

                            }
                        }
                    }

                }

                // Nothing reaches the disk until the whole tree is built, so an exception while
                // building leaves any existing file unchanged; Save then creates or overwrites the
                // file at this path.
                xDoc.Save(csLocalFolderPath);

                return true;
            }
            catch (Exception exc)
            {
                LastError = exc.Message;
                return false;
            }
        }

    }

    /// <summary>
    /// Instance reader; LastError is set by each failed ImportXml call and is not cleared by a
    /// successful one.
    /// </summary>
    public class Import
    {
        public string LastError { get; set; }

        /// <summary>
        /// Parses the bytes in cFile; csFileName must still be non-empty to pass the checks. A null
        /// cFile makes the MemoryStream constructor throw, which is caught and reported through
        /// LastError.
        /// </summary>
        public bool ImportXml(WbsManager cWbsMng, string csFileName, byte[] cFile, bool bAppend = false)
        {
            // Argument checks run before anything is changed, so these two failures leave the
            // manager as it was.
            if (cWbsMng == null)
            {
                LastError = "Invalid Wbs instance";
                return false;
            }

            if (string.IsNullOrEmpty(csFileName))
            {
                LastError = "Invalid File name";
                return false;
            }
            try
            {
                // Only WBS nodes and tariff entries are cleared, and this happens before the XML
                // is parsed, so a file that fails to load leaves these lists empty and returns
                // false. Categories and variables are not touched here.
                if (bAppend == false)
                {
                    //Clear old List
                    cWbsMng.WbsItems.Clear();
                    cWbsMng.EDP.Clear();
                }


                XmlDocument xDoc = new XmlDocument();
                // With a null resolver the loader does not fetch external DTDs or entities named
                // in the file.
                xDoc.XmlResolver = null;
              
                xDoc.Load(new MemoryStream(cFile));

                // The log is cleared only once the document has parsed, so messages added by
                // LoadChildNodes describe this import alone.
                cWbsMng.Log.Clear();

                //Import EDP
                int nNewHandle;
                // Calc runs after all nodes are loaded so totals reflect every attached movement;
                // NewHandle is then set to the largest ID held.
                LoadChildNodes(cWbsMng, xDoc, out nNewHandle);
                cWbsMng.Calc();
                cWbsMng.NewHandle = nNewHandle;
                return true;
            }
            catch (Exception exc)
            {
                LastError = exc.Message;
                return false;
            }
        }


        /// <summary>
        /// Same flow as the byte-array overload, except that XmlDocument.Load reads from the path
        /// in csFileName and the manager's log is not cleared, so earlier entries stay alongside
        /// the new ones.
        /// </summary>
        public bool ImportXml(WbsManager cWbsMng, string csFileName, bool bAppend = false)
        {
            if (cWbsMng == null)
            {
                LastError = "Invalid Wbs instance";
                return false;
            }

            if (string.IsNullOrEmpty(csFileName))
            {
                LastError = "Invalid File name";
                return false;
            }
            try
            {
                if (bAppend == false)
                {
                    //Clear old List
                    cWbsMng.WbsItems.Clear();
                    cWbsMng.EDP.Clear();
                }


                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                // A missing file or malformed XML throws here; the message goes to LastError,
                // after the lists may already have been cleared.
                xDoc.Load(csFileName);

                //Import EDP
                int nNewHandle;
                LoadChildNodes(cWbsMng, xDoc, out nNewHandle);
                cWbsMng.Calc();
                cWbsMng.NewHandle = nNewHandle;

                return true;
            }
            catch (Exception exc)
            {
                LastError = exc.Message;
                return false;
            }
        }

        /// <summary>
        /// Walks two levels below the root: each child of the document element (such as
        /// QuantoData), then each of that child's children, dispatching on element name; names that
        /// match no branch are skipped. Sections are handled in the order met, so a QuantoMOVItems
        /// block resolves only WBS IDs already in the manager and tariff IDs from a QuantoEDPList
        /// block read before it. Conversion and parse errors are not caught here; they propagate to
        /// ImportXml, leaving the manager partly filled.
        /// </summary>
        private void LoadChildNodes(WbsManager cWbsMng, XmlDocument xDoc, out int nNewHandle)
        {

            // nNewHandle is overwritten by each ID attribute read; at the end it is raised to the
            // largest WBS or cost line ID.
            nNewHandle = 0;
            bool bPrintWBS = false;
            // These values live across all sections and elements, so an element that omits a child
            // keeps the value read for the previous one: a WbsPrj without Descr takes the last
            // Descr seen, which may have come from a tariff entry.
            string g_csWbsPrj = string.Empty;
            string g_csEDP = string.Empty;
            string g_csDescr = string.Empty;
            string g_csEDP_UM = string.Empty;
            int g_nIMPID_WBS = 0;
            double g_dEDP_Prj = 0;
            // The file's tariff IDs, each pointing at the entry kept for its code.
            Dictionary<int, TarVoice> cEdpByFileID = new Dictionary<int, TarVoice>();


            // Text or comment nodes under the root are enumerated as well but match none of the
            // names tested below.
            foreach (XmlNode xnData in xDoc.DocumentElement.ChildNodes)
            {
                foreach (XmlNode xNode in xnData)
                {
                    if (xNode.Name == "Command")
                    {
                        // Command ends up holding the text of the last Command element met in any
                        // section.
                        cWbsMng.Command = xNode.InnerText;
                    }

                    // The four category values are declared outside the PrjCat loop, so a PrjCat
                    // that omits ID, IDP, Descr or Name reuses the previous category's value;
                    // AddCat runs once per PrjCat element.
                    if (xNode.Name == "PrjCats")
                    {
                        //List import
                        int nIdCat = 0;
                        int nParentID = 0;
                        string csDesc = string.Empty;
                        string csName = string.Empty;

                        foreach (XmlNode xNode1 in xNode.ChildNodes)
                        {

                            if (xNode1.Name == "PrjCat")
                            {
                                XmlAttribute cNodeAttribute = xNode1.Attributes["ID"];

                                if (cNodeAttribute != null)
                                {
                                    // Convert.ToInt32 throws on non-numeric text, and the
                                    // exception ends the whole import with false.
                                    nIdCat = Convert.ToInt32(cNodeAttribute.Value);
                                }

                                cNodeAttribute = xNode1.Attributes["IDP"];
                                if (cNodeAttribute != null)
                                {
                                    nParentID = Convert.ToInt32(cNodeAttribute.Value);
                                }

                                //Child Node 
                                foreach (XmlNode xNode2 in xNode1.ChildNodes)
                                {
                                    if (xNode2.Name == "Descr")
                                    {
                                        //Desc
                                        csDesc = xNode2.InnerText;
                                    }
                                    else if (xNode2.Name == "Name")
                                    {
                                        //Name
                                        csName = xNode2.InnerText;
                                    }
                                }
                                {
                                    // The parent ID is passed before the category's own ID, and
                                    // the description before the name.
                                    cWbsMng.AddCat(nParentID, nIdCat, csDesc, csName);
                                }
                            }
                        }
                    }

                    if (xNode.Name == "PrjVars")
                    {
                        foreach (XmlNode xNode1 in xNode.ChildNodes)
                        {
                            // Unlike the category values, these are reset for each child, so a
                            // variable never inherits another variable's fields.
                            int nIDVar = 0;
                            int nIDTypeVar = 0;
                            int nIDClass = 0;
                            string csDesc = string.Empty;
                            string csName = string.Empty;
                            string csValueStr = string.Empty;
                            int nValueInt = 0;
                            double dValueDbl = 0;

                            //<PrjVar ID
                            if (xNode1.Name == "PrjVar")
                            {
                                XmlAttribute cNodeAttribute = xNode1.Attributes["ID"];

                                if (cNodeAttribute != null)
                                {
                                    // A variable's ID also goes into nNewHandle, so a PrjVar read
                                    // last sets the value that the final maximum loop starts from.
                                    nNewHandle = Convert.ToInt32(cNodeAttribute.Value);
                                }


                                cNodeAttribute = xNode1.Attributes["IDP"];
                                if (cNodeAttribute != null)
                                {
                                    // Variables share g_nIMPID_WBS with WBS parents, so a PrjVar
                                    // without IDP takes the parent read for the previous variable
                                    // or WBS node.
                                    g_nIMPID_WBS = Convert.ToInt32(cNodeAttribute.Value);
                                }

                                cNodeAttribute = xNode1.Attributes["Class"];
                                if (cNodeAttribute != null)
                                {
                                    nIDClass = Convert.ToInt32(cNodeAttribute.Value);
                                }

                                //Child Node 
                                foreach (XmlNode xNode2 in xNode1.ChildNodes)
                                {
                                    if (xNode2.Name == "Descr")
                                    {
                                        //Desc
                                        csDesc = xNode2.InnerText;
                                    }
                                    else if (xNode2.Name == "Name")
                                    {
                                        //Name
                                        csName = xNode2.InnerText;
                                    }
                                    else if (xNode2.Name == "Value")
                                    {
                                        // Type and Val sit on the same Value element and Type is
                                        // read first, so their order in the file does not matter.
                                        cNodeAttribute = xNode2.Attributes["Type"];
                                        if (cNodeAttribute != null)
                                        {
                                            nIDTypeVar = Convert.ToInt32(cNodeAttribute.Value);
                                        }
                                        cNodeAttribute = xNode2.Attributes["Val"];
                                        if (cNodeAttribute != null)
                                        {

                                            // Type 1 keeps the text, 3 parses an integer and 5 a
                                            // double with '.' as separator; any other type logs an
                                            // error and stores no value. If Val is absent the type
                                            // is still kept and the value stays at its default.
                                            // The log line uses csDesc as read so far, which is
                                            // empty if Descr follows Value in the file.
                                            switch (nIDTypeVar)
                                            {
                                                case 1:
                                                    csValueStr = cNodeAttribute.Value;
                                                    break;
                                                case 3:
                                                    nValueInt = Convert.ToInt32(cNodeAttribute.Value);
                                                    break;
                                                case 5:
                                                    dValueDbl = double.Parse(cNodeAttribute.Value, CultureInfo.InvariantCulture);
                                                    break;
                                                default:
                                                    cWbsMng.Log.Add(csDesc + " Error on Var Attribute Value");
                                                    break;
                                            }
                                        }
                                    }
                                }

                                {
                                    //Add to format
                                    var cCreate = cWbsMng.AddVar(g_nIMPID_WBS, nNewHandle, csDesc, csName, nIDClass);
                                    // AddVar can return null, in which case the parsed value is
                                    // dropped without a log entry.
                                    if (cCreate != null)
                                    {
                                        switch (nIDTypeVar)
                                        {

                                            case 1:
                                                // For type 1, class 1 gives a variable of type None
                                                // and discards the text; any other class stores the
                                                // text as a string.
                                                if (nIDClass == 1)
                                                    cCreate.TypeVar = VarItem.eType.None;
                                                else
                                                {
                                                    cCreate.ValueStr = csValueStr;
                                                    cCreate.TypeVar = VarItem.eType.String;
                                                }
                                                break;
                                            case 3:
                                                cCreate.ValueInt = nValueInt;
                                                cCreate.TypeVar = VarItem.eType.Int;
                                                break;

                                            case 5:
                                                cCreate.ValueDbl = dValueDbl;
                                                cCreate.TypeVar = VarItem.eType.Double;
                                                break;
                                            // An unknown type can be logged twice: once while
                                            // reading Val, when that attribute is present, and
                                            // again here.
                                            default:
                                                cWbsMng.Log.Add(csDesc + " Error on Var Type");
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    #region WBS

                    //Block WBS
                    if (xNode.Name == "Wbs")
                    {
                        foreach (XmlNode xNode1 in xNode.ChildNodes)
                        {
                            //<WBSPrj ID
                            if (xNode1.Name == "WbsPrj")
                            {
                                XmlAttribute cNodeAttribute = xNode1.Attributes["ID"];

                                if (cNodeAttribute != null)
                                {
                                    // The ID attribute becomes the WBS key; a WbsPrj without ID
                                    // reuses whatever ID was read last, from any kind of element.
                                    nNewHandle = Convert.ToInt32(cNodeAttribute.Value);
                                }


                                cNodeAttribute = xNode1.Attributes["IDP"];
                                if (cNodeAttribute != null)
                                {
                                    g_nIMPID_WBS = Convert.ToInt32(cNodeAttribute.Value);
                                }
                                // Print is reset for each node, so it is true only when that node
                                // has a Print child whose text is exactly "1".
                                bPrintWBS = false;

                                //Child Node 
                                foreach (XmlNode xNode2 in xNode1.ChildNodes)
                                {
                                    if (xNode2.Name == "Descr")
                                    {
                                        //Desc
                                        g_csDescr = xNode2.InnerText;
                                    }
                                    else if (xNode2.Name == "Print")
                                    {
                                        // Valore
                                        bPrintWBS = xNode2.InnerText == "1" ? true : false;
                                    }
                                    else if (xNode2.Name == "Value")
                                    {
                                        // Valore
                                        g_dEDP_Prj = double.Parse(xNode2.InnerText, CultureInfo.InvariantCulture);
                                    }
                                }
                                {
                                    //Add to format
                                    WbsItem cWbs = cWbsMng.GetWbs(nNewHandle);

                                    // A node whose ID is already present, for example when
                                    // appending, is kept unchanged, and the name, parent and print
                                    // flag read from the file are not applied to it.
                                    if (cWbs == null)
                                    {
                                        cWbs = new WbsItem() { Name = g_csDescr, ID = nNewHandle, ParentID = g_nIMPID_WBS, Print = bPrintWBS };
                                        cWbsMng.WbsItems.Add(cWbs);
                                    }

                                    // CurWbs ends up as the last WBS element processed, whether it
                                    // was new or already present.
                                    cWbsMng.CurWbs = cWbs;
                                }
                            }
                        }
                    }

                    #endregion


                    #region EDP

                    //Block QuantoData - QuantoEDPList
                    if (xNode.Name == "QuantoEDPList")
                    {
                        foreach (XmlNode xNode1 in xNode.ChildNodes)
                        {
                            //<EDPPrj ID
                            if (xNode1.Name == "QuantoEDP")
                            {
                                XmlAttribute cNodeAttribute = xNode1.Attributes["ID"];

                                if (cNodeAttribute != null)
                                {
                                    // A QuantoEDP without ID reuses the previous value of
                                    // nNewHandle, so two such entries can share a file ID and the
                                    // later one replaces the first mapping.
                                    nNewHandle = Convert.ToInt32(cNodeAttribute.Value);
                                }

                                //Child Node 
                                foreach (XmlNode xNode2 in xNode1.ChildNodes)
                                {
                                    if (xNode2.Name == "TarEDP")
                                    {
                                        //EDP
                                        g_csEDP = xNode2.InnerText;
                                    }
                                    else if (xNode2.Name == "TarUM")
                                    {
                                        //UM
                                        g_csEDP_UM = xNode2.InnerText;
                                    }
                                    else if (xNode2.Name == "Descr")
                                    {
                                        //Desc
                                        g_csDescr = xNode2.InnerText;
                                    }
                                    else if (xNode2.Name == "Price")
                                    {
                                        // Valore
                                        g_dEDP_Prj = double.Parse(xNode2.InnerText, CultureInfo.InvariantCulture);

                                    }
                                }
                                {

                                    // Tariff entries are deduplicated by code, not ID; a duplicate
                                    // code keeps the first entry, and its file ID leads there too.
                                    TarVoice cVoice = cWbsMng.GetEDP(g_csEDP);

                                    // A new entry takes the file ID as its own ID, along with the
                                    // code, unit, description and price just read.
                                    if (cVoice == null)
                                    {
                                        cVoice = new TarVoice() { Code = g_csEDP, Descr = g_csDescr, ID = nNewHandle, Price = g_dEDP_Prj, UM = g_csEDP_UM, Voice = 1 };
                                        cWbsMng.EDP.Add(cVoice);
                                    }
                                    // Indexer assignment rather than Add, so a repeated file ID
                                    // replaces its earlier mapping instead of throwing.
                                    cEdpByFileID[nNewHandle] = cVoice;

                                }
                            }
                        }
                    }

                    #endregion


                    #region Quan


                    //Block QuantoData - QuantoMOVItems
                    if (xNode.Name == "QuantoMOVItems")
                    {
                        foreach (XmlNode xNode1 in xNode.ChildNodes)
                        {
                            MovItem cItem = null;
                            WbsItem cItemWbs = null;
                            TarVoice cItemEdp = null;
                            CatItem cItemCat = null;


                            //<QuantoMOVItem ID
                            if (xNode1.Name == "QuantoMOVItem")
                            {
                                int nIDWbs = 0;
                                int nIDTmp = 0;

                                // Every QuantoMOVItem needs an ID attribute: without one cItem
                                // stays null, and the first child handled or the final Vars
                                // assignment throws, ending the import with false.
                                XmlAttribute cNodeAttribute = xNode1.Attributes["ID"];
                                if (cNodeAttribute != null)
                                {
                                    nNewHandle = Convert.ToInt32(cNodeAttribute.Value);
                                    cItem = new MovItem(nNewHandle);
                                }

                                //Child Node 
                                foreach (XmlNode xNode2 in xNode1.ChildNodes)
                                {
                                    if (xNode2.Name == "QuantoMOVWbsPrj")
                                    {
                                        cNodeAttribute = xNode2.Attributes["ID"];
                                        // QuantoMOVWbsPrj, QuantoMOVEDPItem and both category
                                        // elements must carry an ID attribute; reading .Value of a
                                        // missing one throws.
                                        nIDWbs = Convert.ToInt32(cNodeAttribute.Value);
                                        // The WBS node is looked up in the manager's list, so it
                                        // can come from this file's Wbs block or, when appending,
                                        // be one already present. If none matches, the failure is
                                        // logged and the movement is still built but kept in no
                                        // WbsItem's MovItems.
                                        cItemWbs = cWbsMng.WbsItems.Find((o) => o.ID == nIDWbs);
                                        if (cItemWbs == null)
                                        {
                                            //Wbs Error
                                            cWbsMng.Log.Add("Wbs retrieve Failed " + nIDWbs.ToString());
                                        }
                                        else
                                        {
                                            //Add to Wbs MovList
                                            cItem.Wbs = cItemWbs;
                                            // The movement is attached as soon as this child is
                                            // met, before its measures are read; later children
                                            // fill the same object in place.
                                            cItemWbs.MovItems.Add(cItem);
                                        }
                                    }
                                    else if (xNode2.Name == "QuantoMOVEDPItem")
                                    {
                                        cNodeAttribute = xNode2.Attributes["ID"];
                                        nIDTmp = Convert.ToInt32(cNodeAttribute.Value);
                                        // File tariff IDs resolve through cEdpByFileID, not
                                        // through the manager's own IDs. An unknown ID makes
                                        // TryGetValue set cItemEdp to null, so EdpVoice becomes
                                        // null without a log entry.
                                        cEdpByFileID.TryGetValue(nIDTmp, out cItemEdp);
                                        cItem.EdpVoice = cItemEdp;
                                    }
                                    else if (xNode2.Name == "QuantoMOVCATItem")
                                    {
                                        cNodeAttribute = xNode2.Attributes["ID"];
                                        nIDTmp = Convert.ToInt32(cNodeAttribute.Value);
                                        if (cWbsMng.CatItems != null)
                                        {
                                            // Only top-level categories are searched; a null
                                            // CatItems list leaves Cat unset.
                                            cItemCat = cWbsMng.CatItems.Find((o) => o.ID == nIDTmp);
                                            cItem.Cat = cItemCat;
                                        }
                                    }
                                    else if (xNode2.Name == "QuantoMOVSCATItem")
                                    {
                                        cNodeAttribute = xNode2.Attributes["ID"];
                                        nIDTmp = Convert.ToInt32(cNodeAttribute.Value);
                                        if (cItem.Cat != null && cItem.Cat.CatItems != null)
                                        {
                                            // The subcategory is searched among the children of
                                            // the category already set, so QuantoMOVSCATItem has
                                            // effect only after a QuantoMOVCATItem that resolved.
                                            cItemCat = cItem.Cat.CatItems.Find((o) => o.ID == nIDTmp);
                                            cItem.SubCat = cItemCat;
                                        }

                                    }


                                    //Block Items
                                    else if (xNode2.Name == "QuantoMOVGItem")
                                    {
                                        cNodeAttribute = xNode2.Attributes["ID"];
                                        // The group's ID attribute must be present and numeric
                                        // because it is converted here.
                                        int nIDMov = Convert.ToInt32(cNodeAttribute.Value);

                                        foreach (XmlNode xNode3 in xNode2.ChildNodes)
                                        {

                                            // Each QuantoMOVMis adds one measure to cItem; its own
                                            // ID attribute is not read.
                                            if (xNode3.Name == "QuantoMOVMis")
                                            {

                                                //Add Measure
                                                MisItem cMis = cItem.AddMeasure();

                                                foreach (XmlNode xNode4 in xNode3.ChildNodes)
                                                {
                                                    //Descr
                                                    if (xNode4.Name == "Descr")
                                                    {
                                                        cMis.Descr = xNode4.InnerText;
                                                    }
                                                    else if (xNode4.Name == "FPU")
                                                    {
                                                        // Each factor has two encodings. The plain tag (FPU)
                                                        // clears the factor, then stores the text unless it
                                                        // is exactly "0.00". The S tag (FPUS) stores the
                                                        // text unless it is exactly "0" and otherwise leaves
                                                        // the factor as it was. For example, FPU "0.00"
                                                        // gives PU "", and FPUS "2.5" gives PU "2.5".
                                                        cMis.PU = "";
                                                        if (xNode4.InnerText != "0.00")
                                                            cMis.PU = xNode4.InnerText;
                                                    }
                                                    else if (xNode4.Name == "FPUS")
                                                    {
                                                        if (xNode4.InnerText != "0")
                                                            cMis.PU = xNode4.InnerText;
                                                    }
                                                    else if (xNode4.Name == "FLU")
                                                    {
                                                        cMis.LU = "";
                                                        if (xNode4.InnerText != "0.00")
                                                            cMis.LU = xNode4.InnerText;
                                                    }
                                                    else if (xNode4.Name == "FLUS")
                                                    {
                                                        if (xNode4.InnerText != "0")
                                                            cMis.LU = xNode4.InnerText;
                                                    }
                                                    else if (xNode4.Name == "FLA")
                                                    {
                                                        cMis.LA = "";
                                                        if (xNode4.InnerText != "0.00")
                                                            cMis.LA = xNode4.InnerText;
                                                    }
                                                    else if (xNode4.Name == "FLAS")
                                                    {
                                                        if (xNode4.InnerText != "0")
                                                            cMis.LA = xNode4.InnerText;
                                                    }
                                                    else if (xNode4.Name == "FAL")
                                                    {
                                                        cMis.AL = "";
                                                        if (xNode4.InnerText != "0.00")
                                                            cMis.AL = xNode4.InnerText;
                                                    }
                                                    else if (xNode4.Name == "FALS")
                                                    {
                                                        // FALS and FPDS copy the text with no "0" test, so
                                                        // "0" is stored as it is.
                                                        cMis.AL = xNode4.InnerText;
                                                    }
                                                    else if (xNode4.Name == "FPD")
                                                    {
                                                        cMis.PD = "";
                                                        if (xNode4.InnerText != "0.00")
                                                            cMis.PD = xNode4.InnerText;
                                                    }
                                                    else if (xNode4.Name == "FPDS")
                                                    {
                                                        cMis.PD = xNode4.InnerText;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    else if (xNode2.Name == "Descr")
                                    {
                                        //Desc
                                        cItem.Name = xNode2.InnerText;
                                    }

                                }


                                //Virgin item
                                cItem.Vars = cWbsMng.VarItems;
                                // Vars is assigned just before, so ReCalc and Calc both run with
                                // the manager's variable list; they run even for a movement whose
                                // WBS node was not found.
                                cItem.ReCalc();
                                cItem.Calc();


                            }
                        }
                    }

                    #endregion


                }
            }
            // The next handle follows the largest WBS or cost line ID held, not only the last read.
            foreach (WbsItem cWbs in cWbsMng.WbsItems)
            {
                // Example: WBS IDs 3 and 7 holding movements 12 and 9 give 12 when the last ID
                // read was 9. If the last ID read was a variable's 40, the result stays 40,
                // because the loop starts from that value.
                nNewHandle = Math.Max(nNewHandle, cWbs.ID);
                foreach (MovItem cMov in cWbs.MovItems)
                    nNewHandle = Math.Max(nNewHandle, cMov.ID);
            }
        }



    }
}
