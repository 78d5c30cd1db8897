/*
 * Holds one extra-field value with its TableName and RelatedId, filled from a dynamic record or
 * from a field's first value, and wrapped as a one-item list by BuildModel.
 */
using InstantCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstantCore.Support
{
    public class InstantFieldValue
    {
        public int Oid { get; set; }
        public string TableName { get; set; }
        public int RelatedId { get; set; }
        public string Value { get; set; }
        public InstantField Field { get; set; }
        public eOperator SearchOperator;

        public InstantFieldValue()
        {

        }

        /// <summary>
        /// Members are bound at run time, so a missing or mistyped member throws only here.
        /// </summary>
        public InstantFieldValue(dynamic fieldValue)
        {
            Oid = fieldValue.Oid;
            Field = new InstantField(fieldValue.ExtraField);
            TableName = (String)fieldValue.TableName;
            RelatedId = fieldValue.RelatedId;
            Value = (String)fieldValue.Value;
        }

        public InstantFieldValue(InstantField field)
        {
            Oid = 0;
            Field = field;
            TableName = "";
            RelatedId = 0;

            // With no values, Value stays null.
            if (field.Values.Any())
            {
                Value = field.Values.First();
            }
        }

        /// <summary>
        /// Field must be set first; the parameterless constructor leaves it null.
        /// </summary>
        public List<object> BuildModel()
        {
            return new List<object> { new { Field = Field.Oid, Value = Value } };
        }
    }
}
