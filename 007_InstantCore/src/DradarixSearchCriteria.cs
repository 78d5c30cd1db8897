/*
 * Carries optional search filters: ids, owner, company, price and entry-date ranges, state, paging
 * through From and Take, and a free-text term that also fills Name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace InstantCore
{
    public class DradarixSearchCriteria
    {
        [JsonIgnore]
        private string _fullText;

        public List<int> Oids { get; set; }
        public int? OwnerId { get; set; }
        public double? PriceTo { get; set; }
        public double? PriceFrom { get; set; }
        public DateTime? EntryDateTo { get; set; }
        public DateTime? EntryDateFrom { get; set; }
        public string Name { get; set; }
        public int Take { get; set; }
        public int From { get; set; }
        public int State { get; set; }
        public int? IdCompany { get; set; }
        public string FullText 
        {
            get { return _fullText; }
            set
            {
                // Setting FullText overwrites Name, so a Name that must differ from the text has
                // to be assigned after FullText.
                setFullText(value);
                _fullText = value;
            }
        }
        private void setFullText(string value) 
        {
            Name = value;
        }
    }
}
