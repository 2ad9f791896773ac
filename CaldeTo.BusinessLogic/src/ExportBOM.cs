/*
 * Builds a bill of materials from the manifold assemblies the user selects in the drawing and
 * copies it to the clipboard as tab-separated text. GetBomData asks for a selection, then reads
 * the JSON stored in each object's XData. If the object has none, it reads the XData of the
 * object's package main part. It deserializes that JSON to CAD_Data and merges the rows. Each
 * assembly is counted once, however many of its parts are selected. ExportBOMtoClipboard then adds
 * a header row and writes the text only when there is at least one row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

using Welvidor.ACADUtils;
using Welvidor.Utils;

using ApplicationException = Welvidor.Utils.ApplicationException;

namespace CaldeTo.BusinessLogic
{
    public class ExportBOM
    {

        /// <summary>
        /// This is one output row. Unlike BOM_Item_CAD, it carries the Description of the assembly
        /// it came from.
        /// </summary>
        private class BOM_Item
        {
            public string Description;
            public string ArticleNumber;
            public string NRFNumber;
            public string Title;
            public int Amount;

            public BOM_Item(string _Description, string _ArticleNumber, string _NRFNumber, string _Title, int _Amount)
            {
                Description = _Description;
                ArticleNumber = _ArticleNumber;
                NRFNumber = _NRFNumber;
                Title = _Title;
                Amount = _Amount;
            }
        }

        public static bool ExportBOMtoClipboard()
        {
            bool ret = false;
            try
            {
                List<BOM_Item> _bom = GetBomData();
                StringBuilder sb = new StringBuilder();
                // Columns are separated by tabs and rows end with CRLF, so the text pastes into a
                // spreadsheet as a table.
                sb.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", 
                    "Description", "RSK", "NRF", "Product", "Quantity");
                foreach (BOM_Item item in _bom)
                {
                    sb.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n",
                        item.Description, item.ArticleNumber, item.NRFNumber, item.Title, item.Amount);
                }
                // When the selection is cancelled or finds no stored data, the clipboard is left
                // unchanged and false is returned.
                if (_bom.Count > 0)
                {
                    System.Windows.Clipboard.SetText(sb.ToString());
                    ret = (_bom.Count > 0);
                }
            }
            catch (Exception ex)
            {
                // Selection, COM and clipboard errors are all re-thrown as ApplicationException
                // with only the message kept.
                throw new ApplicationException(ex.Message);
            }
            return ret;
        }

        private static List<BOM_Item> GetBomData()
        {
            List<BOM_Item> ret = new List<BOM_Item>();

            // These are the uppercased handles of assemblies already added. They stop an assembly
            // from being counted twice when several of its parts, or the main part and a sub-part,
            // are selected.
            List<string> HandlesProcessed = new List<string>();

            MagiComUtils magiComUtils = MagiComUtils.GetMagiComUtilsInstance();
            SelectObjectsRetVal selectionResult = SelectObjectsRetVal.OK;
            // Only an OK selection result leads to any reading. Any other result gives an empty
            // list.
            AcadHandlesList filteredHandlesList = ACADUtils.SelectObjects(
                AppConstants.ApplicationName + " Select LK Systems manifolds for the list of materials",
                ref selectionResult, false);
            if (selectionResult == SelectObjectsRetVal.OK)
            {
                // The MagiCAD logging flags are turned off during the loop and then restored, in a
                // finally block so that an exception does not leave them off.
                bool TrackCalls = magiComUtils.TrackCalls;
                bool LogErrors = magiComUtils.LogErrors;
                bool LogEverything = magiComUtils.LogEverything;

                magiComUtils.LogErrors = magiComUtils.LogEverything = magiComUtils.TrackCalls = false;

                try
                {
                    foreach (string HandleEx in filteredHandlesList.GetHandlesList())
                    {
                        // Handles are uppercased so that comparisons with HandlesProcessed do not
                        // depend on case.
                        string HandleEx_parentHandle = HandleEx.ToUpper();
                        if (!AcadHandlesList.IsRealAcadHandle(HandleEx_parentHandle)) continue;

                        string sXData = XDataUtils.GetXData(HandleEx_parentHandle, 
                            AppConstants.XDataApplicationName, AppConstants.XDataVariableName);
                        if (String.IsNullOrEmpty(sXData))
                        {
                            // A selected sub-part has no data of its own, so the data is looked up
                            // on the main part of its package.
                            HandleEx_parentHandle = magiComUtils.GetPackageMainPart(HandleEx_parentHandle).ToUpper();
                            // When the main part is already processed, sXData stays empty and this
                            // selection adds nothing.
                            if (AcadHandlesList.IsRealAcadHandle(HandleEx_parentHandle))
                                if (!HandlesProcessed.Contains(HandleEx_parentHandle))
                                    sXData = XDataUtils.GetXData(HandleEx_parentHandle, 
                                        AppConstants.XDataApplicationName, AppConstants.XDataVariableName);
                        }
                        if (!String.IsNullOrEmpty(sXData))
                        {
                            // This check also covers the case where the main part was itself
                            // selected earlier in the loop.
                            if (!HandlesProcessed.Contains(HandleEx_parentHandle))
                            {
                                CAD_Data cadData = JSonSerializer.Deserialize<CAD_Data>(sXData);
                                // Data that fails to deserialize is not marked as processed, so
                                // another selected part of the same package may still try it.
                                if (cadData != null)
                                {
                                    HandlesProcessed.Add(HandleEx_parentHandle);
                                    foreach (var bom_item in cadData.BOM)
                                    {
                                        // Rows merge only when article, assembly description and
                                        // title all match. For example, two assemblies both
                                        // described "Floor 1" with article A, quantity 2 each,
                                        // give one row of 4. A differing description gives two
                                        // rows. The NRF number is not part of the key, and the
                                        // first value seen is kept.
                                        BOM_Item existingItem = ret.Find(bi => 
                                            bi.ArticleNumber == bom_item.ArticleNumber && 
                                            bi.Description == cadData.Description && 
                                            bi.Title == bom_item.Title);
                                        if (existingItem != null)
                                            existingItem.Amount += bom_item.Amount;
                                        else
                                            ret.Add(new BOM_Item(cadData.Description, bom_item.ArticleNumber, bom_item.NRFNumber, bom_item.Title, bom_item.Amount));
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    magiComUtils.TrackCalls = TrackCalls;
                    magiComUtils.LogErrors = LogErrors;
                    magiComUtils.LogEverything = LogEverything;
                }
            }
            return ret;
        }
    }
}
