/*
 * Pairs one section with the list of its subsections, which starts empty.
 */
using System.Collections.Generic;

namespace InstantCore
{
    public class InstantMilestone
    {
        public InstantSection Section;
        public List<InstantSection> SubSections = new List<InstantSection>();
    }

}
