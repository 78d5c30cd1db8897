using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using SolnoNex.Helpers;

namespace RealBimInterface.Object
{
    /// <summary>
    /// Classe di mediazione dati per la gestione dei progetti su RealBIM.
    /// </summary>
    public class RBProject
    {
        #region Proprieta

        public string Title { get; private set; }

        public int Oid { get; private set; }

        public List<DateTime> CustomDates { get; private set; }

        public List<string> CustomDatesLabel { get; private set; }

        public bool IsFixed { get; set; }

        #endregion

        #region Metodi statici

        /// <summary>
        /// Restituisce il valore relativo alla chiave cercata all'intrno del vettore dei campi aggiuntivi di un progetto
        /// </summary>
        /// <param name="cFields">Vettore dei campi estesi del progetto</param>
        /// <param name="csKey">Key da cercare</param>
        private static string GetJSonValue(JArray cFields, string csKey)
        {
            // Returns an empty string when the key is absent or the array is empty. When several
            // entries share a key, the first one wins.
            string sVal = string.Empty;

            foreach (JObject cObj in cFields)
            {
                if (cObj["Key"].Value<string>() != csKey)
                    continue;

                sVal = cObj["Value"].Value<string>();
                break;
            }

            return sVal;
        }

        /// <summary>
        /// Restituisce un'istanza dell'oggetto di business per i progetti di RealBIM.
        /// </summary>
        /// <param name="cProject">
        /// Record da exoorter.
        /// </param>
        /// <returns>
        /// Oggetto di mediazione progetti.
        /// </returns>
        public static RBProject CastFrom(SolnoNex.RalroNoService.item cProject)
        {
            // First throws if Title or Oid is missing. Convert.ToInt32 throws if the decoded Oid
            // is not numeric. Either failure propagates to the caller.
            var cRet = new RBProject
            {
                Title = RealBimHelper.Base64Decode(cProject.itemfields.First(field => field.name == "Title").value),
                Oid = Convert.ToInt32(RealBimHelper.Base64Decode(cProject.itemfields.First(field => field.name == "Oid").value)),
                CustomDates = new List<DateTime>(),
                CustomDatesLabel = new List<string>()
            };

            // An empty ExtendedFields yields null rather than a project. The list overload drops
            // such records.
            string sExtData = RealBimHelper.Base64Decode(cProject.itemfields.First(field => field.name == "ExtendedFields").value);
            if (string.IsNullOrEmpty(sExtData))
                return null;

            dynamic cData = Newtonsoft.Json.Linq.JObject.Parse(sExtData);
            JArray cCustVal = cData.ExtensionField;

            // determino se le date sono definite a priori
            cRet.IsFixed = false;
            // The comparison is exact and case-sensitive, so only "fixed" sets IsFixed. Any other
            // value leaves the dates empty.
            if (GetJSonValue(cCustVal, "DateSelect") == "fixed")
                cRet.IsFixed = true;

            if (cRet.IsFixed)
            {
                // individuo le date di riferimento
                string csData = GetJSonValue(cCustVal, "DateCustomJson");
                if (!string.IsNullOrEmpty(csData))
                {
                    foreach (JToken cToken in JArray.Parse(csData))
                    {
                        DateTime cDate = DateTime.MinValue;
                        // Entries that fail to parse under the current culture, such as "n/a", are
                        // skipped silently. Because of this, CustomDates can end up shorter than
                        // CustomDatesLabel, and positions in the two lists may not line up.
                        if (DateTime.TryParse(cToken.Value<string>(), out cDate))
                        { 
                            cRet.CustomDates.Add(cDate);
                        }
                    }
                }

                // individuo le label corrispondenti alle date di riferimento
                string csLabel = GetJSonValue(cCustVal, "DateCustomLabelJson");
                if (!string.IsNullOrEmpty(csLabel))
                {
                    foreach (JToken cToken in JArray.Parse(csLabel))
                    {
                        // Labels are kept in array order without any check against the parsed
                        // dates.
                        cRet.CustomDatesLabel.Add(cToken.Value<string>());
                    }
                }
            }

            return cRet;            
        }

        /// <summary>
        /// Records that yield null are left out. Exceptions thrown by the single-record CastFrom
        /// stop the whole conversion.
        /// </summary>
        public static List<RBProject> CastFrom(IEnumerable<SolnoNex.RalroNoService.item> cProjects)
        {
            List<RBProject> cRet = new List<RBProject>();

            foreach (var cItem in cProjects)
            {
                if (CastFrom(cItem) is RBProject cProject)
                {
                    cRet.Add(cProject);
                }
            }            

            return cRet;
        }

        #endregion

    }
}
