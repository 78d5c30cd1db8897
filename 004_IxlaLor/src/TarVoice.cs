/*
 * Price entry with code, description, unit and price; DescrRid gives a shortened form of a long
 * description.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace IxlaLor
{
    public class TarVoice
    {
        public Int32 ID { get; set; }
        public Int32 ParentID { get; set; }

        [Display(Name = "Art")]
        public String Code { get; set;}
        [Display(Name = "Descrizione")]
        public String Descr { get; set;}
        /// <summary>
        /// Text of up to 330 characters is returned whole. Longer text keeps the first 200
        /// characters cut back to their last space, then " ... ", then the last 130 characters
        /// starting after their first space.
        /// </summary>
        public String DescrRid
        {
            get
            {
                if(Descr == null)
                {
                    return String.Empty;
                }
                String csVal = Descr;
                int nLen = csVal.Length;
                if( csVal.Length > 330)
                {
                    String csHead = csVal.Substring(0, 200);
                    int nEnd = csHead.LastIndexOf(' ');
                    // Example: for length 400 this takes characters 270 to 399.
                    String csTail = Descr.Substring(nLen - 130, 130);
                    int nSpace = csTail.IndexOf(' ');
                    // Without a space in the tail, IndexOf gives -1 and the whole 130-character
                    // tail is kept.
                    csTail = csTail.Substring(nSpace + 1);
                    // Without a space the first 200 characters are kept whole.
                    return csHead.Substring(0, nEnd < 0 ? csHead.Length : nEnd) + " ... " + csTail;
                }
                return Descr;
            }
        }
        public Int32 Voice { get; set; }
        public String UM { get; set; }
        [Display(Name = "Prezzo[€]")]
        public double Price { get; set; }
        public bool Selected { get; set; }
    }
}
