/*
 * Reads appointments from Outlook through late-bound COM calls and turns them into activities
 * clipped to a time window, and lists the calendar folders a user can pick from. GetEvents creates
 * the Outlook application object, builds one group per Outlook category, then walks each requested
 * folder's restricted items and assigns every kept appointment to a category group, a per-subject
 * group or the folder's default group. GetAllCalendarFolders hands the root folder collection to
 * AddFolders, which recurses through the tree and collects slash-joined folder paths with their
 * store IDs. Every member access goes through InvokeMember, and intermediate COM objects such as
 * folders and items are released with Marshal.ReleaseComObject as the code finishes with them, the
 * application object in a finally block.
 */
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Activities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using System.Reflection;
using Finkit.ManicTime.Client.ActivityTimelines;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Returns activities from all folders, in outlookCalendars order and, within a folder, in
        /// the order the restricted collection yields them. from and to bound both the Outlook
        /// filter and the clipped activity times, while dayStartShift only affects which all-day
        /// items are kept. Groups and activities are instances supplied by getNewGroup and
        /// getNewActivity and filled in here.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            // Declared outside the try so the finally can release whatever was created, even when
            // a later call throws.
            object? outlook = null;

            try
            {
                try
                {
                    try
                    {
                        // A FileNotFoundException whose message names the Interop.Outlook.XP.tlb
                        // file is logged and the creation retried once; any other
                        // FileNotFoundException is rethrown.
                        outlook = Microsoft.VisualBasic.Interaction.CreateObject("Outlook.Application");
                    }
                    catch(FileNotFoundException fnfex)
                    {
                        if (!fnfex.Message.Contains(@"Interop.Outlook.XP.tlb"))
                        {
                            throw;
                        }
                        Logger.Instance.Error(fnfex);
                        outlook = Microsoft.VisualBasic.Interaction.CreateObject("Outlook.Application");
                    }
                }
                catch (COMException comex)
                {
                    // This catch encloses the inner try and its handler, so a COMException from
                    // the first CreateObject or from the retry both fall back to creating the
                    // object from the ProgID through Activator.
                    Logger.Instance.Error(comex);
                    outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }

                // The session object is used later only to look up stores with GetStoreFromID.
                object session = InvokeMember(outlook, StringTable.GetString(28493), BindingFlags.GetProperty);
                List<Activity> events = new List<Activity>();
                OutlookGroups groups = new OutlookGroups();
                // The MAPI namespace supplies both the category list and the default calendar
                // folder.
                object mapi = InvokeMember(outlook, "GetNamespace", BindingFlags.InvokeMethod, "MAPI");

                // Category read failures are swallowed, whether raised directly or wrapped by
                // InvokeMember, so the import proceeds with the categories read so far and every
                // other appointment lands in the folder's default group.
                try
                {
                    IEnumerable outlookCategories = (IEnumerable)InvokeMember(mapi, "Categories", BindingFlags.GetProperty);
                    foreach (var category in outlookCategories)
                    {
                        // Each category group uses its display name as name, parent key and
                        // external key, so GetGroup can later find it by the name written in an
                        // appointment's Categories text.
                        var gr = getNewGroup();
                        gr.Name = InvokeMember(category, "DisplayName", BindingFlags.GetProperty).ToString();
                        gr.ParentExternalKeyOrName = gr.Name;
                        gr.ColorArgb = OutlookGroups.MapOutlookColorToColor((int)InvokeMember(category, StringTable.GetString(28353), BindingFlags.GetProperty));
                        gr.ExternalKeyOrName = gr.Name;
                        groups.Add(gr);
                    }
                    Marshal.ReleaseComObject(outlookCategories);
                }
                catch(Exception ex) when (ex is COMException || ex.InnerException is COMException)
                {
                }

                // Outlook keeps only items overlapping the window, inclusive at both ends; the
                // per-item check below applies the same overlap again and also drops items with no
                // length.
                string filterStr = @"[Start] <= """ + to.ToString("d/M/yyyy HH:mm") + @""" AND [End] >= """ + from.ToString("d/M/yyyy HH:mm") + @"""";

                foreach (var folder in outlookCalendars)
                {
                    object olFolder;

                    // A folder with no store reads the current user's default calendar, one with a
                    // store that store's default calendar; 9 is the folder kind for GetDefaultFolder.
                    if(folder.OutlookCalendarId is null)
                    {
                        olFolder = InvokeMember(mapi, "GetDefaultFolder", BindingFlags.InvokeMethod, 9);
                    }
                    else
                    {
                        object store = InvokeMember(session, "GetStoreFromID", BindingFlags.InvokeMethod, folder.OutlookCalendarId);
                        olFolder = InvokeMember(store, "GetDefaultFolder", BindingFlags.InvokeMethod, 9);
                        Marshal.ReleaseComObject(store);
                    }

                    object items = InvokeMember(olFolder, "Items", BindingFlags.InvokeMethod, null);

                    // Each folder gets a fresh gray default group keyed by its OutlookCalendarId,
                    // which is null for the user's default calendar. SetDefaultGroup replaces the
                    // previous folder's default in groups, so category lookups for this folder
                    // fall back to this group.
                    var gr = getNewGroup();
                    gr.Name = folder.Name;
                    gr.ParentExternalKeyOrName = gr.Name;
                    gr.ColorArgb = Color.FromArgb(0xC8, 0xC8, 0xCC).ToArgb();
                    gr.ExternalKeyOrName = folder.OutlookCalendarId;
                    groups.SetDefaultGroup(gr);

                    // Sort and IncludeRecurrences are set on items before Restrict builds the
                    // collection that GetFirst and GetNext walk; keep this order when changing the
                    // calls.
                    InvokeMember(items, "Sort", BindingFlags.InvokeMethod, @"[Start]", false);
                    InvokeMember(items, "IncludeRecurrences", BindingFlags.SetProperty, true);
                    object restrictedItems = InvokeMember(items, "Restrict", BindingFlags.InvokeMethod, filterStr);

                    object? item = InvokeMember(restrictedItems, "GetFirst", BindingFlags.InvokeMethod, null);

                    // Subject groups are keyed by lowercased subject and rebuilt per folder, so
                    // "Standup" and "standup" in one folder share the group named by whichever
                    // came first, while the same subject in two folders yields two separate
                    // groups.
                    var subGroups = new Dictionary<string, Group>();

                    while (item is not null)
                    {
                        DateTime startDate = (DateTime)InvokeMember(item, "Start", BindingFlags.GetProperty, null);
                        DateTime endDate = (DateTime)InvokeMember(item, "End", BindingFlags.GetProperty, null);
                        bool allDay = (bool)InvokeMember(item, "AllDayEvent", BindingFlags.GetProperty, null);
                        // All-day items are kept when they start at or before from plus
                        // dayStartShift; with from at 00:00 and a 4-hour shift, all-day items
                        // starting up to 04:00 pass. Timed items must overlap from to to and start
                        // strictly before they end, so a 10:00 to 10:00 item is dropped.
                        if((allDay && startDate <= from.Add(dayStartShift))
                            || ((!allDay) && (startDate <= to && endDate >= from && startDate < endDate)))
                        {
                            string subject = InvokeMember(item, "Subject", BindingFlags.GetProperty, null).ToString();
                            string senderName = InvokeMember(item, "SenderName", BindingFlags.GetProperty, null).ToString();
                            string location = InvokeMember(item, "Location", BindingFlags.GetProperty, null).ToString();
                            string entryID = InvokeMember(item, "EntryID", BindingFlags.GetProperty, null).ToString();
                            string details = InvokeMember(item, StringTable.GetString(28041), BindingFlags.GetProperty, null).ToString();

                            var cur = getNewActivity();
                            // EntryID becomes the external key; the name gets the location in
                            // parentheses only when it is not blank, so subject "Review" in "Room
                            // 2" gives "Review (Room 2)".
                            cur.ExternalKeyOrName = entryID;
                            cur.Name = subject + ((String.IsNullOrWhiteSpace(location)) ? "" : " (" + location + ")");

                            string categs = InvokeMember(item, "Categories", BindingFlags.GetProperty, null).ToString();

                            if (useCategories)
                            {
                                // The group is the one for the first listed category, or the
                                // folder default when none is listed or the name is not known.
                                cur.SetGroup(groups.GetGroup(categs));
                            }
                            else
                            {
                                var outlookGroupName = subject;
                                if (!subGroups.ContainsKey(outlookGroupName.ToLower()))
                                {
                                    var sgr = getNewGroup();
                                    sgr.Name = outlookGroupName;
                                    sgr.ParentExternalKeyOrName = sgr.Name;
                                    sgr.ColorArgb = Color.White.ToArgb();
                                    sgr.ExternalKeyOrName = outlookGroupName;
                                    subGroups.Add(outlookGroupName.ToLower(), sgr);
                                }
                                cur.SetGroup(subGroups[outlookGroupName.ToLower()]);
                            }

                            // Both blank gives an empty note, only details gives the details
                            // alone, only a sender gives "Inviter: " plus the sender, and both
                            // give that inviter line, a newline, then the details.
                            cur.Note = (String.IsNullOrWhiteSpace(senderName) && String.IsNullOrWhiteSpace(details)) ? "" : (String.IsNullOrWhiteSpace(senderName)) ? details : (String.IsNullOrWhiteSpace(details)) ? "Inviter: " + senderName : "Inviter: " + senderName + System.Environment.NewLine + details;

                            // All-day activities span the whole requested window, not the item's
                            // own start and end.
                            if (allDay)
                            {
                                cur.StartTime = from;
                                cur.EndTime = to;
                                cur.IsAllDay = true;
                            }
                            else
                            {
                                // Timed activities are clipped to the window: with from 09:00 and
                                // to 17:00, an item from 16:30 to 18:00 becomes 16:30 to 17:00.
                                cur.StartTime = (from > startDate) ? from : startDate;
                                cur.EndTime = (to < endDate) ? to : endDate;
                            }
                            events.Add(cur);
                        }
                        // The current item is released before GetNext fetches the next one, so the
                        // loop holds a single item reference at a time.
                        Marshal.ReleaseComObject(item);
                        item = InvokeMember(restrictedItems, "GetNext", BindingFlags.InvokeMethod, null);
                    }
                    Marshal.ReleaseComObject(restrictedItems);
                    Marshal.ReleaseComObject(items);
                    Marshal.ReleaseComObject(olFolder);
                }
                Marshal.ReleaseComObject(mapi);
                Marshal.ReleaseComObject(session);
                // Only activities are returned; the caller reaches their groups through what each
                // activity's SetGroup received.
                return events.ToArray();
            }
            finally
            {
                if (outlook is not null)
                {
                    Marshal.ReleaseComObject(outlook);
                }
            }
        }

        /// <summary>
        /// Creates Outlook through Activator only, without the CreateObject attempts used by
        /// GetEvents, and returns folders as path names paired with store IDs.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            object? outlook = null;

            try
            {
                outlook = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));

                object session = InvokeMember(outlook, StringTable.GetString(27414), BindingFlags.GetProperty);
                object rootFolders = InvokeMember(session, StringTable.GetString(27422), BindingFlags.GetProperty);

                List<OutlookCalendarFolder> calendarFolders = new List<OutlookCalendarFolder>();

                // An empty store name and depth 0 make top-level folders appear by their bare
                // name.
                AddFolders(calendarFolders, "", rootFolders, 0);

                Marshal.ReleaseComObject(session);
                Marshal.ReleaseComObject(rootFolders);

                return calendarFolders;
            }
            finally
            {
                if (outlook is not null)
                {
                    Marshal.ReleaseComObject(outlook);
                }
            }
        }

        /// <summary>
        /// Walks parentFolders with a first-then-GetNext enumeration, adding each folder whose
        /// DefaultItemType is 1 under a slash-joined path. Calls at depth 0 and 1 always descend,
        /// so the first three levels are scanned; deeper down, recursion only enters folders whose
        /// type is 1. A top-level "Mailbox" with a child "Calendar" yields "Mailbox/Calendar".
        /// </summary>
        static void AddFolders(List<OutlookCalendarFolder> folders, string storeName, object parentFolders, int depth)
        {
            object? subf = InvokeMember(parentFolders, StringTable.GetString(27438), BindingFlags.InvokeMethod, null);

            while (subf is not null)
            {
                try
                {
                    object defaultItemType = InvokeMember(subf, "DefaultItemType", BindingFlags.GetProperty);
                    object name = InvokeMember(subf, "Name", BindingFlags.GetProperty);

                    if ((int)defaultItemType == 1)
                    {
                        object storeEntryId = InvokeMember(subf, "StoreID", BindingFlags.GetProperty);

                        // Id holds the folder's store ID, so folders from the same store carry the
                        // same Id.
                        folders.Add(new OutlookCalendarFolder() { Name = (String.IsNullOrWhiteSpace(storeName)) ? name.ToString() : storeName + "/" + name, Id = storeEntryId.ToString() });
                    }

                    object subFolders = InvokeMember(subf, "Folders", BindingFlags.GetProperty);

                    if ((int)defaultItemType == 1 || depth <= 1)
                    {
                        AddFolders(folders, (String.IsNullOrWhiteSpace(storeName)) ? name.ToString() : storeName + "/" + name, subFolders, depth + 1);
                    }

                    Marshal.ReleaseComObject(subFolders);
                }
                catch (Exception ex)
                {
                    // A failure on one folder is logged and skipped; the finally still releases it
                    // and advances to the next sibling, so the walk continues.
                    Logger.Instance.Error(ex);
                }
                finally
                {
                    Marshal.ReleaseComObject(subf);
                    subf = InvokeMember(parentFolders, "GetNext", BindingFlags.InvokeMethod, null);
                }
            }
        }

        /// <summary>
        /// Calls a member by name through reflection on the object's runtime type. Errors raised
        /// inside the call arrive wrapped in a TargetInvocationException, which is why the category
        /// catch in GetEvents also checks InnerException.
        /// </summary>
        private static object InvokeMember(object target, string name, BindingFlags flags, params object[] args)
        {
            return target.GetType().InvokeMember(name, flags, null, target, args);
        }
    }
}
