/*
 * Builds text identifiers for a group under its provider: one for a single group, and one for a
 * pair of groups. Both forms join the provider's identifier, a backslash, the prefix and the group
 * ids.
 */
using System;
using System.Collections.Generic;

namespace InstantCore.Social
{
    public class InstantGroup
    {
        public const string PREFIX = "GRP_";

        public int Oid { get; set; }
        public InstantProvider Provider { get; set; }
        public string Name { get; set; }
        public string Channel { get; set; }
        public List<InstantUser> Users = new List<InstantUser>();

        public string GetColoredIdentifier()
        {
            // A missing provider throws here rather than producing an identifier without a
            // provider part.
            if (Provider == null)
            {
                throw new Exception("Error generating identifier for InstantGroup: " + this.Oid + ". Provider is null");
            }

            return Provider.GetColoredIdentifier() + "\\" + PREFIX + this.Oid;
        }

        public static string GetCrossGroupColoredIdentifier(InstantProvider cProvider, int nFirstGroupId, int nSecondGroupId)
        {
            // Sorting the ids makes (7, 3) and (3, 7) both give "GRP_3_7", so argument order never
            // changes the identifier.
            int nLowGroupId = nSecondGroupId < nFirstGroupId ? nSecondGroupId : nFirstGroupId;
            int nHighGroupId = nSecondGroupId < nFirstGroupId ? nFirstGroupId : nSecondGroupId;

            return cProvider.GetColoredIdentifier() + "\\" + PREFIX + nLowGroupId + "_" + nHighGroupId;
        }
    }
}
