/*
 * Extension methods that select IFC entities from a loaded store, either by CLR type or by EXPRESS
 * type name, and filter them with dynamic LINQ string predicates. The raw-entity Query wraps each
 * entity in a ProductEntity, reports progress and allows cancellation. It then drops entries that
 * are not useful as products and hands the remainder to the ProductEntity Query overload. Every
 * method returns -1 on failure, with the cause logged through ErrorMngr, and otherwise returns the
 * number of matching items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.Ifc;
using Xbim.Ifc2x3.Kernel;
using Xbim.Ifc4.Kernel;
using Xbim.IO;
using BrateBex.NewPresentation.UserControls;
using BrateBexModel = BrateBex.NewPresentation.Models.ProductEntity;
using System.Linq.Dynamic.Core;

namespace BrateBex.NewPresentation
{
    public static class IFCQueryAPI
    {
        public const string PROPERTIES = "CachedQueryList";

        public static int FilterBy<T>(this IfcStore ifc, List<IPersistEntity> list)
        {
            int idx = 0;
            if (ErrorMngr.Check(Valid.Validate(ref idx, ifc, list), idx)) return -1;

            try
            {
                // The caller's list is emptied first, so on success it holds only the matches, and
                // if the query throws it stays empty.
                list.Clear();

                // Matches on the entity instance being a T (a class or IFC interface).
                list.AddRange(ifc.Instances.Where(inst => inst is T).ToList());
                return list.Count;
            }
            catch (Exception ex)
            {
                ErrorMngr.RaiseEx(ex);
                return -1;
            }
        }

        public static int FilterBy(this IfcStore ifc, string typeName, List<IPersistEntity> list)
        {
            int idx = 0;
            if (ErrorMngr.Check(Valid.Validate(ref idx, ifc, typeName, list), idx)) return -1;

            try
            {
                list.Clear();

                // The comparison uses the exact EXPRESS name, so it is case-sensitive and does not
                // pick up subtypes.
                list.AddRange(ifc.Instances.Where(inst => inst.ExpressType.ExpressName == typeName).ToList());
                return list.Count;
            }
            catch (Exception ex)
            {
                ErrorMngr.RaiseEx(ex);
                return -1;
            }
        }

        // Return number of filtered items, if -1 an error occurred.
        public static int Query(this List<BrateBexModel> list, string queryStr, out List<BrateBexModel> outList, params object[] data)
        {
            outList = null;

            int idx = 0;
            if (ErrorMngr.Check(Valid.Validate(ref idx, list, queryStr), idx)) return -1;

            try
            {
                // Because data is a params array, it is an empty array rather than null when no
                // extra arguments are passed, so the parameterless Where runs only if a caller
                // passes null explicitly.
                if (data != null)
                    outList = list?.AsQueryable().Where(queryStr, data)?.ToList();
                else 
                    outList = list?.AsQueryable().Where(queryStr)?.ToList();
            }
            catch (Exception ex)
            {
                ErrorMngr.RaiseEx(ex);
                return -1;
            }

            // outList is non-null here, since any failure has already returned -1.
            return outList.Count;
        }

        // Return number of filtered items, if -1 an error occurred.
        public static int Query(this List<IPersistEntity> rawList, string queryStr, out List<BrateBexModel> outList, Func<int, int, bool> progressDelegate, params object[] data)
        {
            outList = null;

            int idx = 0;
            if (ErrorMngr.Check(Valid.Validate(ref idx, rawList, queryStr), idx)) return -1;

            try
            {
                List<BrateBexModel> list = new List<BrateBexModel>();

                int n = 0;
                int total = rawList.Count;
                bool? retVal = null;
                foreach (IPersistEntity item in rawList)
                {
                    list.Add(new BrateBexModel(item));
                    
                    // A delegate returning false cancels the conversion; with no delegate, retVal
                    // stays null and the loop runs to the end, with n reported as 1 through total.
                    retVal = progressDelegate?.Invoke(++n, total);
                    if(retVal==false)
                        break;
                }

                // Cancellation discards the partial list and is reported as -1, like an error,
                // leaving outList null.
                if (retVal == false)
                    return -1;

                // Entities with no cached query data, those whose class is in the viewer's ignored
                // type names, and any whose class name contains "Type" are excluded before the
                // string query sees them.
                list.RemoveAll(item => item.CachedQueryList.Count == 0 || IFCViewer.IgnoredTypesNames.Contains(item.ClassType) || item.ClassType.Contains("Type"));

                return Query(list, queryStr, out outList, data);
            }
            catch (Exception ex)
            {
                ErrorMngr.RaiseEx(ex);
                return -1;
            }
        }
    }
}
