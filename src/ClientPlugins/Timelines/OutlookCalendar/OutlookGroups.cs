/*
 * Holds the groups built during one import together with a default group, maps Outlook color
 * indexes to ARGB values, and picks the group for an appointment from its category text.
 * SetDefaultGroup swaps the default in and out of the list, so GetGroup searches it like any other
 * group. GetGroup throws until a default has been set.
 */
using Finkit.ManicTime.Plugins.Groups;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookGroups : List<Group>
    {
        /// <summary>
        /// Null until the first SetDefaultGroup call; from then on SetDefaultGroup also keeps it in
        /// the list.
        /// </summary>
        private Group currentDefaultGroup;

        public Group DefaultGroup
        {
            get
            {
                return currentDefaultGroup;
            }
        }

        /// <summary>
        /// Removes the previous default, if the list holds it, and appends the new one at the end;
        /// groups added with Add stay. Categories A and B followed by folder defaults F1 then F2
        /// leave the list as A, B, F2. On the first call the field is null, so nothing is removed.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (this.Contains(currentDefaultGroup))
            {
                this.Remove(currentDefaultGroup);
            }
            currentDefaultGroup = defaultGroup;
            this.Add(currentDefaultGroup);
        }

        /// <summary>
        /// Indexes 0 to 25 each map to an RGB triple read from EmbeddedData, returned as an ARGB
        /// int with full alpha. Cases 13 to 15 use one entry for all three channels, so each yields
        /// a gray, and several cases share entries. Any other index throws a plain Exception, which
        /// the COM-only catch around the category loop in GetEvents does not stop, so the import
        /// ends.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            switch(outlookColor)
            {
                case 0:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(4), EmbeddedData.GetInt32(5), EmbeddedData.GetInt32(6)).ToArgb();
                case 1:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(7), EmbeddedData.GetInt32(8), EmbeddedData.GetInt32(9)).ToArgb();
                case 2:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(10), EmbeddedData.GetInt32(11), EmbeddedData.GetInt32(12)).ToArgb();
                case 3:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(13), EmbeddedData.GetInt32(14), EmbeddedData.GetInt32(15)).ToArgb();
                case 4:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(16), EmbeddedData.GetInt32(17), EmbeddedData.GetInt32(18)).ToArgb();
                case 5:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(19), EmbeddedData.GetInt32(20), EmbeddedData.GetInt32(21)).ToArgb();
                case 6:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(22), EmbeddedData.GetInt32(23), EmbeddedData.GetInt32(24)).ToArgb();
                case 7:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(25), EmbeddedData.GetInt32(26), EmbeddedData.GetInt32(27)).ToArgb();
                case 8:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(28), EmbeddedData.GetInt32(29), EmbeddedData.GetInt32(30)).ToArgb();
                case 9:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(31), EmbeddedData.GetInt32(8), EmbeddedData.GetInt32(32)).ToArgb();
                case 10:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(33), EmbeddedData.GetInt32(34), EmbeddedData.GetInt32(35)).ToArgb();
                case 11:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(33), EmbeddedData.GetInt32(36), EmbeddedData.GetInt32(23)).ToArgb();
                case 12:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(37), EmbeddedData.GetInt32(38), EmbeddedData.GetInt32(39)).ToArgb();
                case 13:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(40), EmbeddedData.GetInt32(40), EmbeddedData.GetInt32(40)).ToArgb();
                case 14:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(41), EmbeddedData.GetInt32(41), EmbeddedData.GetInt32(41)).ToArgb();
                case 15:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(42), EmbeddedData.GetInt32(42), EmbeddedData.GetInt32(42)).ToArgb();
                case 16:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(43), EmbeddedData.GetInt32(44), EmbeddedData.GetInt32(45)).ToArgb();
                case 17:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(32), EmbeddedData.GetInt32(46), EmbeddedData.GetInt32(47)).ToArgb();
                case 18:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(48), EmbeddedData.GetInt32(49), EmbeddedData.GetInt32(50)).ToArgb();
                case 19:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(51), EmbeddedData.GetInt32(52), EmbeddedData.GetInt32(1)).ToArgb();
                case 20:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(53), EmbeddedData.GetInt32(15), EmbeddedData.GetInt32(54)).ToArgb();
                case 21:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(55), EmbeddedData.GetInt32(56), EmbeddedData.GetInt32(57)).ToArgb();
                case 22:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(58), EmbeddedData.GetInt32(59), EmbeddedData.GetInt32(60)).ToArgb();
                case 23:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(61), EmbeddedData.GetInt32(62), EmbeddedData.GetInt32(63)).ToArgb();
                case 24:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(64), EmbeddedData.GetInt32(65), EmbeddedData.GetInt32(66)).ToArgb();
                case 25:
                    return System.Drawing.Color.FromArgb(EmbeddedData.GetInt32(67), EmbeddedData.GetInt32(68), EmbeddedData.GetInt32(37)).ToArgb();
                default:
                    throw new System.Exception("Unknown outlook color!");
            }
        }

        /// <summary>
        /// Blank or whitespace text returns the default group. Otherwise only the first
        /// semicolon-separated entry counts, trimmed and compared by exact, case-sensitive Name:
        /// "Work; Travel" looks up "Work", "work" does not match a group named "Work", and "; Work"
        /// yields an empty name; any unmatched name falls back to the default.
        /// </summary>
        public Group GetGroup(string categories)
        {
            if(currentDefaultGroup is null)
            {
                throw new System.Exception("Default group must be specified!");
            }
            if(string.IsNullOrWhiteSpace(categories))
            {
                return currentDefaultGroup;
            }

            var name = categories.Split(';').First().Trim();
            
            // Category groups are added before any default is appended, so a category sharing the
            // current folder's name is found before the default group.
            var gr = this.FirstOrDefault(a => a.Name == name);

            if(gr is null)
            {
                gr = currentDefaultGroup;
            }

            return gr;
        }
    }
}
