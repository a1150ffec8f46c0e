using System;
using System.Text;
using Microsoft.Win32;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.ServiceProcess;
using System.ServiceProcess.Design;


namespace Agilent.TMFramework.Connectivity
{
    /// <summary>
    /// Holds only static methods, and every field is a constant, so the methods share no mutable
    /// state. Order matters only through the objects they fill: ProcessChassisDesc needs the arrays
    /// ProcessChassisTag builds, and the matching in UpdateChassisInfo needs the vendor, model and
    /// system-module data that ParseFile stores.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Vendor folder names. UpdateChassisInfo appends one of them, chosen by the chassis vendor
        /// flag, to pxiChassisRootKeyPath, followed by a backslash and the chassis Model, to form
        /// the key that holds the chassis driver's Library value.
        /// </summary>
        private const string pxiVendor_Agt = "Agilent Technologies";
        private const string pxiVendor_NI = "National Instruments";

        /// <summary>
        /// Ends with a backslash, so a vendor folder name can be appended directly without adding a
        /// separator.
        /// </summary>
        private const string pxiChassisRootKeyPath = @"SOFTWARE\PXISA\Services\Chassis\";
        /// <summary>
        /// ProcessOtherChassisModules opens this key, or the alternate below when this one is
        /// missing, under HKEY_LOCAL_MACHINE only to test that it exists. Either key being present
        /// counts as the PXI resource software being installed, which enables the service check and
        /// the ini parsing.
        /// </summary>
        private const string pxiNIChassisRootKeyPath = @"SOFTWARE\PXISA\Services\Chassis\National Instruments";
        private const string pxiNIChassisRootKeyPath_alternate = @"SOFTWARE\PXISA\CurrentVersion\Services\Chassis\National Instruments";


        private const string agIOLibRootKeyPath = @"SOFTWARE\Agilent\IO Libraries\CurrentVersion";

        /// <summary>
        /// Classifies a section header from pxisys.ini or pxiesys.ini by case-insensitive substring
        /// search, where the order of the checks settles overlaps. A line containing system] maps
        /// to System. Otherwise the line must contain chassis, and the first match in the order
        /// pcibussegment, pxi1bussegment, triggerbus, startrigger, slot, starsystemtimingset picks
        /// the tag, with plain Chassis as the fallback. For example [Chassis1Slot3] gives Slot and
        /// [Chassis1] gives Chassis. A line with neither system] nor chassis gives InvalidTag,
        /// which ParseFile skips through its default case. Both bus-segment spellings map to
        /// PCIBusSegment.
        /// </summary>
        private static DescriptionTags GetSystemDescTag(string tag_str)
        {
            DescriptionTags retTag = DescriptionTags.InvalidTag;

            if (tag_str.ToLower().IndexOf("system]") >= 0)
            {
                retTag = DescriptionTags.System;
            }
            else if ((tag_str.ToLower().IndexOf("chassis") >= 0) && (tag_str.ToLower().IndexOf("pcibussegment") >= 0))
            {
                retTag = DescriptionTags.PCIBusSegment;
            }
            else if (tag_str.ToLower().IndexOf("chassis") >= 0 && tag_str.ToLower().IndexOf("pxi1bussegment") >= 0)
            {
                retTag = DescriptionTags.PCIBusSegment;
            }
            else if (tag_str.ToLower().IndexOf("chassis") >= 0 && tag_str.ToLower().IndexOf("triggerbus") >= 0)
            {
                retTag = DescriptionTags.TriggerBus;
            }
            else if (tag_str.ToLower().IndexOf("chassis") >= 0 && tag_str.ToLower().IndexOf("startrigger") >= 0)
            {
                retTag = DescriptionTags.StarTrigger;
            }
            else if (tag_str.ToLower().IndexOf("chassis") >= 0 && tag_str.ToLower().IndexOf("slot") >= 0)
            {
                retTag = DescriptionTags.Slot;
            }
            else if (tag_str.ToLower().IndexOf("chassis") >= 0 && tag_str.ToLower().IndexOf("starsystemtimingset") >= 0)
            {
                retTag = DescriptionTags.StarSystemTimingSet;
            }
            else if ((tag_str.ToLower().IndexOf("chassis") >= 0))
            {
                retTag = DescriptionTags.Chassis;
            }

            return retTag;
        }
        /// <summary>
        /// Same classification as GetSystemDescTag, but for a single-chassis description whose
        /// headers carry no chassis prefix. pcibussegment or pxi1bussegment gives PCIBusSegment;
        /// triggerbus, startrigger, slot and starsystemtimingset are then tried in that order, and
        /// chassis alone gives Chassis. [PXI1BusSegment2] gives PCIBusSegment and [TriggerBus1]
        /// gives TriggerBus. ProcessChassisDesc has no case for Chassis, Slot, StarSystemTimingSet
        /// or InvalidTag, so it skips those sections through its default branch.
        /// </summary>
        private static DescriptionTags GetChassisDescTag(string tag_str)
        {
            DescriptionTags retTag = DescriptionTags.InvalidTag;

            if (tag_str.ToLower().IndexOf("pcibussegment") >= 0)
            {
                retTag = DescriptionTags.PCIBusSegment;
            }
            else if (tag_str.ToLower().IndexOf("pxi1bussegment") >= 0)
            {
                retTag = DescriptionTags.PCIBusSegment;
            }
            else if (tag_str.ToLower().IndexOf("triggerbus") >= 0)
            {
                retTag = DescriptionTags.TriggerBus;
            }
            else if (tag_str.ToLower().IndexOf("startrigger") >= 0)
            {
                retTag = DescriptionTags.StarTrigger;
            }
            else if (tag_str.ToLower().IndexOf("slot") >= 0)
            {
                retTag = DescriptionTags.Slot;
            }
            else if (tag_str.ToLower().IndexOf("starsystemtimingset") >= 0)
            {
                retTag = DescriptionTags.StarSystemTimingSet;
            }
            else if ((tag_str.ToLower().IndexOf("chassis") >= 0))
            {
                retTag = DescriptionTags.Chassis;
            }

            return retTag;
        }

        /// <summary>
        /// Reads the [Chassis] section of one chassis description into chassisInstance and keeps
        /// the whole line array in ChassisDesc. It first skips to the first line containing
        /// [chassis]. From then on, a header that is [Chassis] has its key lines read up to the
        /// next line containing '[', and any other header has its section skipped. Keys are matched
        /// by lower-case substring in a fixed order, so a line is stored by the first test it
        /// passes. Nothing happens when either argument is null, and an exception inside the loop
        /// is logged as a warning, with the fields set so far left in place.
        /// </summary>
        public static void ProcessChassisTag(PXIChassis chassisInstance, string[] chassisDesc,
                                            EventLog event_log)
        {
            if (chassisInstance != null && chassisDesc != null)
            {
                //Find the first index of [Chassis]
                int index = 0;
                // Assigned before the try block, so the line array is attached to the chassis even
                // if the parsing below throws.
                chassisInstance.ChassisDesc = chassisDesc;

                try
                {
                    //skip all lines until we find [Chassis]
                    while ((index < (chassisDesc.Length - 1))
                                              && (chassisDesc[index].ToLower().IndexOf(@"[chassis]") < 0))
                    {
                        // Stops on the first [chassis] line. If there is none, index reaches the
                        // loop bound, the main loop below does not run, and only ChassisDesc has
                        // been set.
                        index++;
                    }

                    while (index < chassisDesc.Length - 1)
                    {
                        if ((chassisDesc[index].ToLower().IndexOf(@"[chassis]") >= 0))
                        {
                            // Step past the header. The inner loop then reads key lines and stops
                            // on the next line containing '[', so the outer loop examines that
                            // header next.
                            index++;
                            while (index < chassisDesc.Length - 1)
                            {
                                // Any line containing '[' ends the section, including a key line
                                // whose value holds that character, because the test looks
                                // anywhere in the line and not just at its start.
                                if (chassisDesc[index].ToLower().IndexOf('[') >= 0)
                                {
                                    break;
                                }
                                else if (chassisDesc[index].ToLower().IndexOf("model") >= 0)
                                {
                                    chassisInstance.Model = GetStringValue(chassisDesc[index]);
                                    index++;
                                }
                                else if (chassisDesc[index].ToLower().IndexOf("vendor") >= 0)
                                {
                                    chassisInstance.Vendor = GetStringValue(chassisDesc[index]);
                                    index++;
                                }
                                else if (chassisDesc[index].ToLower().IndexOf("slots") >= 0 || chassisDesc[index].ToLower().IndexOf("slotlist") >= 0)
                                {
                                    // Matches both a Slots key and a SlotList key, since neither
                                    // word contains the other. SlotList keeps the raw text after
                                    // '=', while ParseList turns it into numbers: SlotList = 1, 2,
                                    // 3 builds three ChassisSlotInfo entries numbered 1, 2 and 3
                                    // in the listed order, and FindSlotIndex later searches them.
                                    // When ParseList returns null, Slots keeps its previous value.
                                    chassisInstance.SlotList = GetStringValue(chassisDesc[index]);
                                    int[] slots = ParseList(chassisDesc[index]);
                                    if (slots != null)
                                    {
                                        chassisInstance.Slots = new ChassisSlotInfo[slots.Length];
                                        for (int sl_i = 0; sl_i < slots.Length; sl_i++)
                                        {
                                            chassisInstance.Slots[sl_i] = new ChassisSlotInfo();
                                            chassisInstance.Slots[sl_i].Slot_num = slots[sl_i];
                                        }
                                    }
                                    index++;
                                }
                                else if (chassisDesc[index].ToLower().IndexOf("pxi1bussegmentlist") >= 0)
                                {
                                    // Copies the segment numbers into PXI1BusSegmentListArray,
                                    // whose positions ProcessChassisDesc uses to index
                                    // PXI1BusSegArray, and sizes PXI1BusNumbers to the same
                                    // length, filled with zeros. For PXI1BusSegmentList = 1, 2 the
                                    // list array is {1, 2} and PXI1BusNumbers is {0, 0}.
                                    chassisInstance.PXI1BusSegmentList = GetStringValue(chassisDesc[index]);
                                    int[] pxi1BSegs = ParseList(chassisDesc[index]);
                                    if (pxi1BSegs != null)
                                    {
                                        chassisInstance.PXI1BusSegmentListArray = new int[pxi1BSegs.Length];
                                        Array.Copy(pxi1BSegs, chassisInstance.PXI1BusSegmentListArray, pxi1BSegs.Length);
                                        chassisInstance.PXI1BusNumbers = new int[pxi1BSegs.Length];
                                    }
                                    index++;
                                }
                                else if (chassisDesc[index].ToLower().IndexOf("triggerbuslist") >= 0)
                                {
                                    // The trigger-bus, timing-set and star-trigger lists are
                                    // stored here only as raw text; ProcessChassisDesc assigns the
                                    // per-slot trigger data from the matching sections.
                                    chassisInstance.TriggerBusList = GetStringValue(chassisDesc[index]);
                                    index++;
                                }
                                else if (chassisDesc[index].ToLower().IndexOf("starsystemtimingsetlist") >= 0)
                                {
                                    chassisInstance.StarSystemTimingSetList = GetStringValue(chassisDesc[index]);
                                    index++;
                                }
                                else if (chassisDesc[index].ToLower().IndexOf("startriggerlist") >= 0)
                                {
                                    chassisInstance.StarTriggerList = GetStringValue(chassisDesc[index]);
                                    index++;
                                }
                                else
                                {
                                    // Unrecognised keys are stepped over, so an unknown line does
                                    // not end the section early.
                                    index++;
                                }
                            }
                        }
                        else
                        {
                            // Any header other than [Chassis]: move past it and skip its lines up
                            // to the next '[' line, so the outer loop can test that header.
                            index++;
                            while (index < chassisDesc.Length - 1)
                            {
                                if (chassisDesc[index].IndexOf('[') >= 0)
                                {
                                    break;
                                }
                                index++;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Utility.EventViewerWriteEntry("Processing [Chassis] tag raised exception. Message: " +
                        e.Message, EventLogEntryType.Warning, event_log);
                }
            }
        }

        /// <summary>
        /// Second pass over a single-chassis description. It reads the per-section data that
        /// ProcessChassisTag leaves as raw lists: each bus segment's slot list, star-trigger line
        /// assignments and trigger-bus membership. It must run after ProcessChassisTag, for two
        /// reasons. PXI1BusSegmentListArray is read before the try block, so a null value throws to
        /// the caller. Slots must already hold the slot numbers that FindSlotIndex looks up. Each
        /// header is classified by GetChassisDescTag and dispatched, and every branch advances
        /// index at least once and stops at the next '[' line, so the loop keeps moving forward.
        /// After the scan, the segment slot lists are flattened into Pxi1Slots.
        /// </summary>
        public static void ProcessChassisDesc(PXIChassis chassisInstance, string[] chassisDesc, EventLog event_log)
        {
            if (chassisDesc != null && chassisInstance != null)
            {
                // One slot list per bus segment, at the same position as that segment number in
                // PXI1BusSegmentListArray. Each list starts empty, so the flattening step below
                // can add up lengths even for segments that have no section in the description.
                chassisInstance.PXI1BusSegArray = new int[chassisInstance.PXI1BusSegmentListArray.Length][];

                int index = 0;
                int pxi1SlotCount = 0;
                int slot_i = 0;
                int segment_num = 0;

                for (int i = 0; i < chassisInstance.PXI1BusSegmentListArray.Length; i++)
                {
                    chassisInstance.PXI1BusSegArray[i] = new int[0];
                }
                try
                {
                    //find first tag
                    while ((index < (chassisDesc.Length - 1) &&
                        chassisDesc[index].IndexOf('[') < 0))
                    {
                        // Skips any lines before the first header. An array with no '[' line
                        // leaves index at the loop bound, and the scan below does nothing, which
                        // leaves Pxi1Slots unchanged.
                        index++;
                    }

                    while (index < (chassisDesc.Length - 1))
                    {
                        // Each pass of this loop starts on a header line, because each branch
                        // below stops on the next line containing '['.
                        DescriptionTags desc_tag = GetChassisDescTag(chassisDesc[index]);

                        switch (desc_tag)
                        {
                            case DescriptionTags.PCIBusSegment:
                                segment_num = 0;
                                // GetTagNumber reads the digits after pxi1bussegment up to ']', so
                                // [PXI1BusSegment2] gives 2. When no number can be parsed,
                                // segment_num stays 0 and the else branch skips the section.
                                GetTagNumber(chassisDesc[index], out segment_num, DescriptionTags.PCIBusSegment);
                                if (segment_num > 0)
                                {
                                    //Locate the index of pxi1bussegment
                                    int index2;
                                    // Maps the segment number to its position in the segment list:
                                    // for the list {1, 3} and the header [PXI1BusSegment3], index2
                                    // is 1. A segment that is not in the list gives -1, and its
                                    // section is skipped in the else branch.
                                    index2 = FindIndexInArray(chassisInstance.PXI1BusSegmentListArray, segment_num);
                                    if (index2 != -1)
                                    {
                                        // Reads this segment's keys. A line such as SlotList = 2,
                                        // 3, 4 replaces the segment's entry with {2, 3, 4}. An
                                        // unparseable list falls back to an empty array, so the
                                        // later length sum still works. A second SlotList line in
                                        // the same section overwrites the first.
                                        index++;
                                        while (index < (chassisDesc.Length - 1))
                                        {
                                            if (chassisDesc[index].IndexOf('[') >= 0)
                                            {
                                                // Have found the next tag - so jump out
                                                break;
                                            }
                                            else if (chassisDesc[index].ToLower().IndexOf("slotlist") >= 0)
                                            {
                                                //PCIBusSegment1.SlotList     = 2, 3, 4
                                                chassisInstance.PXI1BusSegArray[index2] = ParseList(chassisDesc[index]) ?? new int[0];
                                                index++;
                                            }
                                            else
                                            {
                                                index++;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        index++;
                                        while (index < (chassisDesc.Length - 1))
                                        {
                                            if (chassisDesc[index].IndexOf('[') >= 0)
                                            {
                                                break;
                                            }
                                            index++;
                                        }

                                    }
                                }
                                else
                                {
                                    index++;
                                    while (index < (chassisDesc.Length - 1))
                                    {
                                        if (chassisDesc[index].IndexOf('[') >= 0)
                                        {
                                            break;
                                        }
                                        index++;
                                    }

                                }

                                break;

                            case DescriptionTags.StarTrigger:
                                //StarTrigger[1]
                                //.PXI_STAR8=4
                                //.PXI_STAR0=3
                                //.PXI_STAR2=2
                                //.PXI_STAR1=1
                                //.PXI_STAR4=0
                                //.PXI_STAR6=6
                                //.PXI_STAR9=5
                                //.PXI_STAR7=7
                                //.PXI_STAR3=8

                                int star_bus;
                                int star_slot;
                                int StarTrigLine;
                                int chsst_i;

                                star_slot = 0;
                                StarTrigLine = 0;
                                star_bus = 0;

                                // Star-trigger sections carry the star bus number in the header
                                // and one .PXI_STARn=slot line per trigger line. GetTagNumber
                                // gives 1 for [StarTrigger1], and 0 when no number parses, in
                                // which case the section is skipped.
                                GetTagNumber(chassisDesc[index], out star_bus, DescriptionTags.StarTrigger);
                                if (star_bus > 0)
                                {
                                    index++;
                                    while (index < (chassisDesc.Length - 1))
                                    {
                                        if (chassisDesc[index].IndexOf('[') >= 0)
                                        {
                                            break;
                                        }
                                        else if (chassisDesc[index].ToLower().IndexOf("pxi_star") >= 0)
                                        {
                                            star_slot = 0;
                                            StarTrigLine = 0;
                                            // ParseForStarTriggerInfo leaves both outputs at -1
                                            // when the line cannot be split or parsed. A slot of
                                            // -1, or any slot number missing from Slots, makes
                                            // FindSlotIndex return -1. The array access on the
                                            // next lines then throws, and the catch at the end
                                            // stops the whole scan before Pxi1Slots is built.
                                            ParseForStarTriggerInfo(chassisDesc[index], out StarTrigLine, out star_slot);

                                            //Locate the index of slot within the chassis.
                                            chsst_i = FindSlotIndex(chassisInstance, star_slot, true);
                                            // For .PXI_STAR8=4 under [StarTrigger1], the slot
                                            // numbered 4 gets StarTriggerLine 8 and StarTrigBus 1.
                                            // A later line for the same slot overwrites both
                                            // values.
                                            chassisInstance.Slots[chsst_i].StarTriggerLine = StarTrigLine;
                                            chassisInstance.Slots[chsst_i].StarTrigBus = star_bus;
                                            index++;
                                        }
                                        else
                                        {
                                            index++;
                                        }
                                    }

                                }
                                else
                                {
                                    index++;
                                    while (index < (chassisDesc.Length - 1))
                                    {
                                        if (chassisDesc[index].IndexOf('[') >= 0)
                                        {
                                            break;
                                        }
                                        index++;
                                    }

                                }
                                break;

                            case DescriptionTags.TriggerBus:
                                //TriggerBus[1]
                                //.SlotList=7,8,9
                                //TriggerBus[2]
                                //.SlotList=2,3,4,5,10,11,12,13,14
                                //TriggerBus[3]
                                //.SlotList=6
                                int trigbus_num;
                                int[] slot_list;
                                int chtb_i;

                                trigbus_num = 0;
                                // For [TriggerBus2], trigbus_num is 2. With SlotList = 2, 3, 4
                                // below, the slots numbered 2, 3 and 4 each get TrigBus 2. A slot
                                // named in two trigger-bus sections keeps the bus of the later
                                // section, and a slot number absent from Slots throws into the
                                // catch below.
                                GetTagNumber(chassisDesc[index], out trigbus_num, DescriptionTags.TriggerBus);

                                if (trigbus_num > 0)
                                {
                                    index++;
                                    while (index < chassisDesc.Length - 1)
                                    {
                                        if (chassisDesc[index].IndexOf('[') >= 0)
                                        {
                                            break;
                                        }
                                        else if (chassisDesc[index].ToLower().IndexOf("slotlist") >= 0)
                                        {
                                            slot_list = ParseList(chassisDesc[index]);
                                            if (slot_list != null)
                                            {
                                                foreach (int item in slot_list)
                                                {
                                                    chtb_i = FindSlotIndex(chassisInstance, item, true);
                                                    chassisInstance.Slots[chtb_i].TrigBus = trigbus_num;
                                                }
                                            }
                                            index++;
                                        }
                                        else
                                        {
                                            index++;
                                        }
                                    }

                                }
                                else
                                {
                                    index++;
                                    while (index < (chassisDesc.Length - 1))
                                    {
                                        if (chassisDesc[index].IndexOf('[') >= 0)
                                        {
                                            break;
                                        }
                                        index++;
                                    }

                                }
                                break;

                            // Chassis, Slot, StarSystemTimingSet and unrecognised headers hold
                            // nothing this pass uses: step past the header and skip to the next
                            // one.
                            default:
                                index++;
                                while (index < (chassisDesc.Length - 1))
                                {
                                    if (chassisDesc[index].IndexOf('[') >= 0)
                                    {
                                        break;
                                    }
                                    index++;
                                }
                                break;
                        }
                    }

                    // Flattens the per-segment slot lists in segment order. Segments 1 and 2 with
                    // {2,3,4} and {5,6} give pxi1SlotCount = 5 and Pxi1Slots numbered 2,3,4,5,6.
                    pxi1SlotCount = 0;
                    ArrayList alist_pxi1_slotnum = new ArrayList();
                    for (int i = 0; i < chassisInstance.PXI1BusSegmentListArray.Length; i++)
                    {
                        pxi1SlotCount += chassisInstance.PXI1BusSegArray[i].Length;
                        alist_pxi1_slotnum.AddRange(chassisInstance.PXI1BusSegArray[i]);
                    }
                    // If no segment has any slots, Pxi1Slots keeps its previous value rather than
                    // being set to an empty array.
                    if (pxi1SlotCount > 0)
                    {
                        chassisInstance.Pxi1Slots = new ChassisSlotInfo[pxi1SlotCount];
                        for (slot_i = 0; slot_i < pxi1SlotCount; slot_i++)
                        {
                            chassisInstance.Pxi1Slots[slot_i] = new ChassisSlotInfo();
                            if (slot_i < alist_pxi1_slotnum.Count)
                            {
                                chassisInstance.Pxi1Slots[slot_i].Slot_num = (int)alist_pxi1_slotnum[slot_i];
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Utility.EventViewerWriteEntry("Processing chassis description file raised exception. Message: " +
                        e.Message, EventLogEntryType.Warning, event_log);
                }
            }
        }
        /// <summary>
        /// Gathers chassis and module entries into chassisList and moduleList. It first decides
        /// whether the PXI resource software is installed by opening either of two registry keys.
        /// If neither key exists, only OtherPXIServiceTree.PeripheralModules runs. If one exists,
        /// the resource service's state and the presence of pxisys.ini decide between two paths:
        /// the OtherPXIServiceTree fallback, or parsing pxisys.ini and pxiesys.ini through
        /// ProcessSystemDescFile. Failures inside the main try block are logged to event_log
        /// instead of being passed to the caller.
        /// </summary>
        public static void ProcessOtherChassisModules(ArrayList chassisList, ArrayList moduleList, EventLog event_log)
        {
            string win_dir_path = string.Empty;
            try
            {
                // GetEnvironmentVariable returns null rather than throwing when windir is unset,
                // so this catch only covers exceptional failures of the call itself.
                win_dir_path = Environment.GetEnvironmentVariable("windir");
            }
            catch (Exception e)
            {
                Utility.EventViewerWriteEntry("Failed to get environment variable (Windows directory). Message: " +
                    e.Message, EventLogEntryType.Error, event_log);
                // Without the Windows directory the ini paths cannot be built, so the method
                // returns before touching either list.
                return;
            }

            // All three files are expected directly in the Windows directory. pxisys.ini and
            // pxiesys.ini are read for their content, while agpxicfg.ini is used only for its
            // last-write time.
            string pxiSysPath = win_dir_path + @"\" + @"pxisys.ini";
            string pxieSysPath = win_dir_path + @"\" + @"pxiesys.ini";
            string agPxiCfgPath = win_dir_path + @"\" + @"agpxicfg.ini";

            string[] pxiSysFileInfo = null;
            string[] pxie_SysFileInfo = null;

            bool nipxi_installed = false;

            // The registry probe, service query, waits and file reads share this try block. A
            // missing service, which makes Status throw InvalidOperationException, takes the
            // fallback path in the first catch. Any other failure before ProcessSystemDescFile
            // runs is logged as an error, with no chassis parsed.
            try
            {
                // Need to check for ni pxi software...
                using (RegistryKey key_local_machine = Registry.LocalMachine.OpenSubKey(Utility.pxiNIChassisRootKeyPath))
                {
                    if (key_local_machine != null)
                    {
                        nipxi_installed = true;
                    }
                    else
                    {
                        // The alternate key is opened only when the first one is missing, and each
                        // opened key is released by its using block.
                        using (RegistryKey key_do_other_path = Registry.LocalMachine.OpenSubKey(Utility.pxiNIChassisRootKeyPath_alternate))
                        {
                            if (key_do_other_path != null)
                                nipxi_installed = true;
                        }
                    }
                }

                if (nipxi_installed)
                {
                    EventViewerWriteEntry("NI PXI is installed. Continue to check NI PXI configuration information...", EventLogEntryType.Information, event_log);

                    ServiceController svc = new ServiceController();
                    // ServiceController does not look the service up until Status is read. That is
                    // why a missing service appears as the InvalidOperationException caught at the
                    // end of the method, and not here.
                    svc.ServiceName = "nipxirmu";

                    //Need to ocassionally check to see if file is being modified...
                    //So we wait until the file has been updated before reading the file
                    //If NI PXI Software is installed and the service is running, we need to check to see if
                    //the timestamp of the file has been done re-writing before we can read it. A second attempt
                    //is that we also need to guard against the situation that we attempt to read an updated file
                    //but the AG io libraries software has not updated agpxicfg.ini for AG devices...
                    if (svc.Status == ServiceControllerStatus.Running)
                    {
                        if (!File.Exists(pxiSysPath))
                        {
                            // Service running but pxisys.ini absent: chassis and modules come from
                            // OtherPXIServiceTree, and the ini parsing is skipped.
                            Utility.EventViewerWriteEntry("pxisys.ini file is not found. Continue to process non-Agilent chassis and modules without using NI PXI configuration information.", EventLogEntryType.Information, event_log);
                            OtherPXIServiceTree.Chassis(chassisList, event_log);
                            OtherPXIServiceTree.PeripheralModules(moduleList, true, event_log);
                            return;
                        }
                        else
                        {
                            DateTime dt1, dt2;
                            if (File.Exists(agPxiCfgPath))
                            {
                                DateTime agTimeStamp = File.GetLastWriteTime(agPxiCfgPath);
                                DateTime tmpStamp = File.GetLastWriteTime(pxiSysPath);
                                // If pxisys.ini was written after agpxicfg.ini, a five-second
                                // pause comes between the two timestamp reads. Otherwise the reads
                                // are taken back to back and usually match. dt1 is the timestamp
                                // before any pause, so a write during the pause makes the two
                                // reads differ.
                                if (tmpStamp > agTimeStamp)
                                {
                                    //Wait a little longer for AGPXIConfig to update the files.
                                    Thread.Sleep(5000);
                                }
                                dt1 = tmpStamp;
                                dt2 = File.GetLastWriteTime(pxiSysPath);
                            }
                            else
                            {
                                // With no agpxicfg.ini to compare against, the five-second pause
                                // always happens between the two reads of the pxisys.ini
                                // timestamp.
                                dt1 = dt2 = File.GetLastWriteTime(pxiSysPath);
                                //Wait a little longer for AGPXIConfig to update the files.
                                Thread.Sleep(5000);
                                dt2 = File.GetLastWriteTime(pxiSysPath);
                            }
                            // Polls every 10 ms until two consecutive reads of the last-write time
                            // are equal, so reading starts only after pxisys.ini has stopped
                            // changing between polls. For example, if the stamps differ across the
                            // pause, dt1 takes the newer value, and the next poll ends the loop if
                            // no further write occurred. The loop has no timeout and keeps running
                            // as long as the stamp keeps changing.
                            while (!dt1.Equals(dt2))
                            {
                                Thread.Sleep(10);
                                dt1 = dt2;
                                dt2 = File.GetLastWriteTime(pxiSysPath);
                            }
                        }
                    }
                    else
                    {
                        // When the service is not running, an existing pxisys.ini is read at once
                        // without the stability wait; only a missing file leads to the fallback.
                        if (!File.Exists(pxiSysPath))
                        {
                            Utility.EventViewerWriteEntry("NI PXI Resource Manager is installed but NOT running." +
                                "Continue to do PXI enumeration without using NI PXI configuration information.",
                                    EventLogEntryType.Warning, event_log);

                            OtherPXIServiceTree.Chassis(chassisList, event_log);
                            OtherPXIServiceTree.PeripheralModules(moduleList, true, event_log);
                            return;
                        }
                    }
                    // ReadAllLines throws FileNotFoundException when pxiesys.ini is absent. That
                    // lands in the general catch below, so neither file is parsed and
                    // PeripheralModules is not called on this path.
                    pxiSysFileInfo = File.ReadAllLines(pxiSysPath);
                    pxie_SysFileInfo = File.ReadAllLines(pxieSysPath);

                    // Modules are collected before chassis parsing. ProcessSystemDescFile is not
                    // given moduleList, so the chassis step does not change that list.
                    OtherPXIServiceTree.PeripheralModules(moduleList, true, event_log);
                    //Process the PXI(e) chassis segment description files
                    Utility.ProcessSystemDescFile(chassisList, pxiSysFileInfo, pxie_SysFileInfo, event_log);

                    // Both counts cover the whole lists, so entries that were already present
                    // before this call are included.
                    EventViewerWriteEntry("Total number of non-Agilent chassis found is: " + chassisList.Count.ToString(),
                        EventLogEntryType.Information, event_log);
                    EventViewerWriteEntry("Total number of non-Agilent PXIe modules found is: " + moduleList.Count.ToString(),
                        EventLogEntryType.Information, event_log);


                }
                else
                {
                    // nipxi is not installed...
                    OtherPXIServiceTree.PeripheralModules(moduleList, true, event_log);
                    return;
                }
            }
            catch (InvalidOperationException)
            {
                // Reached when Status finds no service with the configured name. Chassis and
                // modules are then enumerated through OtherPXIServiceTree without the ini files.
                Utility.EventViewerWriteEntry("NI PXI Software is installed but NI PXI Resource Manager does not exist as an installed service." +
                "Continue to do PXI enumeration without using NI PXI configuration information.",
                    EventLogEntryType.Warning, event_log);
                OtherPXIServiceTree.Chassis(chassisList, event_log);
                OtherPXIServiceTree.PeripheralModules(moduleList, true, event_log);
            }
            catch (Exception e)
            {
                // The caller's lists keep whatever was added before the failure; only the error
                // message is logged.
                pxiSysFileInfo = null;
                pxie_SysFileInfo = null;
                Utility.EventViewerWriteEntry("Processing pxisys.ini and pxiesys.ini files raised exception." + e.Message,
                    EventLogEntryType.Error, event_log);
            }
        }
        /// <summary>
        /// Prefixes message with a local timestamp (year, month, day, time with milliseconds and
        /// UTC offset) and a newline, then writes it to event_log with the given entry type.
        /// Exceptions are swallowed, including those from a null event_log or a log that cannot be
        /// written, so logging does not interrupt the methods that call it.
        /// </summary>
        public static void EventViewerWriteEntry(string message, EventLogEntryType eventType, EventLog event_log)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string stime = dt.ToString("yyyyMMdd.HH:mm:ss.fffzzz");
                string strMessage = String.Format("{0}:\n{1}", stime, message);
                event_log.WriteEntry(strMessage, eventType);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Turns the lines of pxisys.ini (pxiSysInfo) and pxiesys.ini (pxie_SysInfo) into
        /// PXIChassis objects appended to chassisList. The chassis numbers come from the first line
        /// containing chassislist, searched for in pxiSysInfo first and in pxie_SysInfo when
        /// pxiSysInfo is null or has no such line. For ChassisList = 1, 2, chassis numbered 1 and 2
        /// are created in that order. ParseFile then fills them, first from pxiSysInfo as PXI-1
        /// data and then from pxie_SysInfo as PXIe data, so where both files set the same field,
        /// the PXIe value wins.
        /// </summary>
        public static void ProcessSystemDescFile(ArrayList chassisList, string[] pxiSysInfo, string[] pxie_SysInfo, EventLog event_log)
        {
            if (chassisList != null)
            {
                EventViewerWriteEntry("Start processing non-Agilent system description files.", EventLogEntryType.Information, event_log);
                string chassList = string.Empty;
                try
                {
                    // Process pxisys.ini first
                    if (pxiSysInfo != null)
                    {
                        //Grab the Master List of chassis #'s 
                        foreach (string s in pxiSysInfo)
                        {
                            // Only the first line containing chassislist is used, and the whole
                            // line is kept in chassList because ParseList splits it at '=' itself.
                            if (s.ToLower().IndexOf("chassislist") >= 0)
                            {
                                chassList = s;
                                break;
                            }
                        }

                        //Chassis list could be defined in pxisys.ini or pxiesys.ini
                        if (chassList == String.Empty)
                        {
                            // With no list line in pxisys.ini and pxiesys.ini absent, nothing is
                            // added and the method returns.
                            if (pxie_SysInfo != null)
                            {
                                //Grab the Master List of chassis #'s 
                                foreach (string s in pxie_SysInfo)
                                {
                                    if (s.ToLower().IndexOf("chassislist") >= 0)
                                    {
                                        chassList = s;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                return;
                            }
                        }

                        if (chassList != String.Empty)
                        {
                            // Extract out the chassis numbers here...
                            int[] chassisDescriptions = ParseList(chassList);
                            // ParseList returns null for a list line with no '=' or an empty
                            // value, and then no chassis are created. An entry that does not parse
                            // becomes -1 through StringToInt and produces a chassis numbered -1.
                            if (chassisDescriptions != null)
                            {
                                // Create the chassis array here...
                                PXIChassis[] chassisFound = new PXIChassis[chassisDescriptions.Length];

                                for (int j = 0; j < chassisDescriptions.Length; j++)
                                {
                                    chassisFound[j] = new PXIChassis();
                                    chassisFound[j].Chassis_num = chassisDescriptions[j];
                                }
                                // The same chassisFound array goes through both files, so a
                                // chassis listed once is filled from both. ParseFile skips
                                // sections whose chassis number is not in the list. It catches its
                                // own exceptions, so the chassis are still appended after a failed
                                // pass.
                                ParseFile(chassisFound, pxiSysInfo, false, event_log);

                                //Move onto pxie_sys.ini. First determine if there are any chassis listed there...
                                ParseFile(chassisFound, pxie_SysInfo, true, event_log);

                                //This should complete out the chassisFound to contain everything that was parsed out in the file.
                                for (int xi = 0; xi < chassisFound.Length; xi++)
                                {
                                    // Chassis are appended in list order only after both passes,
                                    // so chassisList receives them already filled.
                                    chassisList.Add(chassisFound[xi]);
                                }
                            }
                        }

                    }
                    else if (pxie_SysInfo != null)
                    {
                        // With only pxiesys.ini available, the chassis list and all chassis data
                        // come from that file in a single PXIe pass.
                        foreach (string s in pxie_SysInfo)
                        {
                            if (s.ToLower().IndexOf("chassislist") >= 0)
                            {
                                chassList = s;
                                break;
                            }
                        }

                        //Now that chassis #'s are known - parse the description
                        //section of PXI(e) chassis...
                        if (chassList != String.Empty)
                        {
                            // Extract out the chassis numbers here...
                            int[] chassisDescriptions = ParseList(chassList);
                            if (chassisDescriptions != null)
                            {
                                // Create the chassis array here...
                                PXIChassis[] chassisFound = new PXIChassis[chassisDescriptions.Length];

                                for (int j = 0; j < chassisDescriptions.Length; j++)
                                {
                                    chassisFound[j] = new PXIChassis();
                                    chassisFound[j].Chassis_num = chassisDescriptions[j];
                                }

                                ParseFile(chassisFound, pxie_SysInfo, true, event_log);

                                //This should complete out the chassisFound to contain everything that was parsed out in the file.
                                for (int xi = 0; xi < chassisFound.Length; xi++)
                                {
                                    chassisList.Add(chassisFound[xi]);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Utility.EventViewerWriteEntry("Exception raised during processing non-Agilent PXI system description files." +
                        e.Message, EventLogEntryType.Error, event_log);
                }
            }
        }
        /// <summary>
        /// Completes each PXIChassis in chassisList after parsing, in three steps. It first pairs
        /// the chassis with a system module through UpdateChassisSystemModule. Then, for a PXIe
        /// chassis without a driver path, it reads the path from the registry. Finally it handles
        /// the single-chassis, single-module case by vendor and model alone. Elements are cast to
        /// PXIChassis and PXISystemModule, so an element of another type raises
        /// InvalidCastException, which the outer catch logs and which skips the remaining chassis.
        /// Null lists do nothing, and null chassis elements are skipped.
        /// </summary>
        public static void UpdateChassisInfo(ArrayList chassisList, ArrayList systemModules, EventLog event_log)
        {
            if (chassisList != null && systemModules != null)
            {
                try
                {
                    if (chassisList.Count > 0)
                    {
                        PXIChassis chassisInstance;
                        PXISystemModule tmp;

                        string localDriverPath = string.Empty;
                        string pxiRootPath;
                        RegistryKey keyLocalMachine;
                        Object value;

                        foreach (object o in chassisList)
                        {
                            if (o != null)
                            {
                                chassisInstance = (PXIChassis)o;

                                //First try to update the system module information from the chassis
                                UpdateChassisSystemModule(chassisInstance, systemModules, event_log);

                                // Only PXIe chassis whose ChassisDriverPath equals the empty
                                // string are looked up; a chassis that already has a path keeps
                                // it.
                                if (chassisInstance.IsPXIeChassis == 1 && chassisInstance.ChassisDriverPath == String.Empty)
                                {
                                    if (chassisInstance.IsAgilentChassis == 1)
                                    {
                                        // The key path is the chassis root, then the vendor folder
                                        // chosen by the vendor flag, a backslash and the Model.
                                        // For Model M1 this is the root followed by the vendor
                                        // name, a backslash and M1.
                                        pxiRootPath = Utility.pxiChassisRootKeyPath + Utility.pxiVendor_Agt + @"\" + chassisInstance.Model;
                                    }
                                    else
                                    {
                                        pxiRootPath = Utility.pxiChassisRootKeyPath + Utility.pxiVendor_NI + @"\" + chassisInstance.Model;
                                    }

                                    keyLocalMachine = Registry.LocalMachine.OpenSubKey(pxiRootPath);
                                    try
                                    {
                                        if (keyLocalMachine != null)
                                        {
                                            // The Library value is cast to string, so a value
                                            // stored with another registry type throws and is
                                            // caught by the outer handler. A missing key or value
                                            // is logged as a warning, and the chassis keeps its
                                            // empty driver path.
                                            value = keyLocalMachine.GetValue("Library");
                                            if (value != null)
                                            {
                                                localDriverPath = (string)value;
                                                chassisInstance.ChassisDriverPath = localDriverPath;
                                            }
                                            else
                                            {
                                                Utility.EventViewerWriteEntry("Chassis: " + chassisInstance.Model + ", component driver not found.", EventLogEntryType.Warning, event_log);
                                            }
                                        }
                                        else
                                        {
                                            Utility.EventViewerWriteEntry("Chassis: " + chassisInstance.Model + ", not installed in PXI services tree.", EventLogEntryType.Warning, event_log);
                                        }
                                    }
                                    finally
                                    {
                                        // Disposed in finally, so the key handle is released even
                                        // when the cast above throws.
                                        if (keyLocalMachine != null)
                                        {
                                            keyLocalMachine.Dispose();
                                        }
                                    }
                                }

                                // Fallback pairing for when UpdateChassisSystemModule found no
                                // module, there is exactly one chassis and exactly one system
                                // module. Vendor and model must match after trimming spaces and
                                // NUL characters, compared case-insensitively with the current
                                // culture. On a match the sole module is attached, the chassis
                                // takes its serial number and PCI address, and a module whose
                                // vendor flag is 0 is also placed in slot 1.
                                if (chassisList.Count == 1 && systemModules.Count == 1 && chassisInstance.SModule == null)
                                {
                                    tmp = (PXISystemModule)systemModules[0];
                                    if (String.Compare(chassisInstance.Vendor.Trim(' ', '\0'), tmp.ChassisVendor.Trim(' ', '\0'), System.StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        if (String.Compare(chassisInstance.Model.Trim(' ', '\0'), tmp.ChassisModel.Trim(' ', '\0'), System.StringComparison.CurrentCultureIgnoreCase) == 0)
                                        {
                                            tmp.AddedToChassis = 1;
                                            tmp.Chassis_num = chassisInstance.Chassis_num;
                                            if (tmp.IsAgilentDev == 0)
                                            {
                                                tmp.Slot_num = 1;
                                            }
                                            chassisInstance.SModule = tmp;
                                            chassisInstance.Serial_num = tmp.ChassisSerialNumber;
                                            chassisInstance.SMBus_num = tmp.Bus_num;
                                            chassisInstance.SMDev_num = tmp.Dev_num;
                                            chassisInstance.SMFun_num = tmp.Fun_num;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    EventViewerWriteEntry("Exception raised in updating chassis information.  Message = " + e.Message, EventLogEntryType.Warning, event_log);
                }
            }
        }
        /// <summary>
        /// Fills slot types and PCI Express link fields in Slots from the 256-byte EEPROM image of
        /// each chassis's system module. It acts only on chassis that have the vendor flag set, a
        /// system module and a non-empty EEPROM array. Slots must already be filled, because its
        /// slot numbers decide which EEPROM fields are read. Any exception ends processing of the
        /// whole list silently, leaving earlier chassis already updated.
        /// </summary>
        public static void ProcessChassisEEPROM(ArrayList chassisList)
        {
            if (chassisList != null)
            {
                try
                {
                    PXIChassis chassisInstance;
                    foreach (object o in chassisList)
                    {
                        if (o != null)
                        {
                            chassisInstance = (PXIChassis)o;
                            if (chassisInstance.SModule != null && chassisInstance.SModule.ChassisEEPROM.Length != 0
                                && chassisInstance.IsAgilentChassis == 1)
                            {
                                // Code page 28591 is ISO-8859-1, which maps each byte to the char
                                // with the same value from 0 to 255, so lchars[n] can be read as
                                // the raw byte at offset n.
                                System.Text.Decoder decode = Encoding.GetEncoding(28591).GetDecoder();
                                Char[] lchars = new char[256];

                                // Decodes exactly 256 bytes from offset 0, one char a byte. A
                                // shorter EEPROM array throws, and the empty catch below then
                                // skips the remaining chassis in the list without logging.
                                decode.GetChars(chassisInstance.SModule.ChassisEEPROM, 0, 256, lchars, 0);
                                //Index 120 means the total number of occupied peripheral PXIe slots...
                                int Peripheral_slots_num = lchars[120];
                                int slot_num;
                                int linkOrigins;
                                int slotTypeBits;
                                int linkWidths;
                                int slotTypeCode;

                                // A chassis is processed only when the occupied-slot count does
                                // not exceed the number of Slots entries: with 8 entries, a count
                                // of 8 or less is accepted and 9 or more skips the chassis.
                                if (Peripheral_slots_num <= chassisInstance.Slots.Length)
                                {
                                    for (int i = 0; i < chassisInstance.Slots.Length; i++)
                                    {
                                        slot_num = chassisInstance.Slots[i].Slot_num;
                                        if (slot_num == 1)
                                        {
                                            // The system slot, slot 1, reads its type code from
                                            // byte 124: 0 gives the two-link system slot type and
                                            // 1 the four-link type. Any other value leaves
                                            // Slot_type as the description files set it.
                                            slotTypeCode = lchars[124];
                                            if (slotTypeCode == 0) //02
                                            {
                                                chassisInstance.Slots[i].Slot_type = new StringBuilder("PXIeSystemSlot2Link");
                                            }
                                            else if (slotTypeCode == 1) //04
                                            {
                                                chassisInstance.Slots[i].Slot_type = new StringBuilder("PXIeSystemSlot4Link");
                                            }
                                        }
                                        else
                                        {
                                            // Each peripheral slot has a 4-byte record, starting
                                            // at byte 130 for slot 2: link origins at +0, type
                                            // bits at +1 and link widths at +2. For slot 5 the
                                            // reads are bytes 142, 143 and 144. Slot numbers up to
                                            // 32 keep all three reads inside the 256-char buffer.
                                            // Slot 33 or higher reads past index 255 and throws,
                                            // and the silent catch stops processing.
                                            linkOrigins = lchars[130 + 4 * (slot_num - 2)];
                                            slotTypeBits = lchars[131 + 4 * (slot_num - 2)];
                                            linkWidths = lchars[132 + 4 * (slot_num - 2)];

                                            // The low nibble is link origin 1 and the high nibble
                                            // link origin 2, so an origins byte of 0x21 gives 1
                                            // and 2.
                                            chassisInstance.Slots[i].SystemSlotLinkOrigin1 = linkOrigins & 0x0f;
                                            chassisInstance.Slots[i].SystemSlotLinkOrigin2 = (linkOrigins & 0xf0) >> 4;
                                            // Only the low three bits select the slot type, and
                                            // codes 4 to 7 leave Slot_type unchanged. A type byte
                                            // of 0x0A gives code 2, the PXI-1 slot type.
                                            slotTypeCode = slotTypeBits & 0x7;
                                            if (slotTypeCode == 0) //000
                                            {
                                                chassisInstance.Slots[i].Slot_type = new StringBuilder("PXIePeripheralSlot");
                                            }
                                            else if (slotTypeCode == 1) //001
                                            {
                                                chassisInstance.Slots[i].Slot_type = new StringBuilder("PXIeSystemTimingSlot");
                                            }
                                            else if (slotTypeCode == 2) //010
                                            {
                                                chassisInstance.Slots[i].Slot_type = new StringBuilder("PXI-1Slot");
                                            }
                                            else if (slotTypeCode == 3) //011
                                            {
                                                chassisInstance.Slots[i].Slot_type = new StringBuilder("PXIeHybridSlot");
                                            }
                                            // Widths are split the same way as origins: a widths
                                            // byte of 0x48 gives width 8 for link 1 and 4 for link
                                            // 2.
                                            chassisInstance.Slots[i].PeripheralSlotLinkWidth1 = linkWidths & 0xf;
                                            chassisInstance.Slots[i].PeripheralSlotLinkWidth2 = (linkWidths & 0xf0) >> 4;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// Returns the text after the single '=' in s, with leading and trailing spaces, single
        /// quotes, semicolons and double quotes removed, so Model = 'M1'; gives M1. With no '=' or
        /// more than one, the result is String.Empty, so a value that itself contains '=' cannot be
        /// read this way. A null s throws NullReferenceException to the caller.
        /// </summary>
        public static string GetStringValue(string s)
        {
            char[] charArray = new char[] { '=' };
            string[] tmp = s.Split(charArray);
            if (tmp.Length == 2)
            {
                string remove_list = " ';\"";
                string ret = tmp[1].Trim(remove_list.ToCharArray());
                return ret;
            }
            return String.Empty;
        }
        /// <summary>
        /// Parses a key line such as AddressInfo = PCI12::3::0 into bus 12, device 3 and function
        /// 0. The value after '=' is split on ::, the first token loses its first three characters,
        /// and the three numbers are parsed in order. Outputs start at -1 and parsing stops at the
        /// first failure, so a bad device number leaves the bus set and device and function at -1.
        /// AddressInfo=pci::0::0 leaves an empty bus text, so all three stay -1.
        /// </summary>
        public static void ParseAddressInfo(string addressInfo, out int busNum, out int devNum, out int funNum)
        {
            busNum = -1;
            devNum = -1;
            funNum = -1;
            char[] charArray = new char[] { '=' };
            string[] tmp = addressInfo.Split(charArray);
            if (tmp.Length == 2)
            {
                string[] lCharArray = new string[] { "::" };
                string[] tokens;
                string remove_list = " ';\"";
                string s = tmp[1].Trim(remove_list.ToCharArray());
                try
                {
                    tokens = s.Split(lCharArray, StringSplitOptions.RemoveEmptyEntries);
                    string aCompare = tokens[0].Substring(3); // Clip off the 'pci' portion

                    busNum = Int32.Parse(aCompare);
                    devNum = Int32.Parse(tokens[1]);
                    funNum = Int32.Parse(tokens[2]);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Same parse as ParseAddressInfo, but for a bare value with no key and no '=': PCI4::0::1
        /// gives bus 4, device 0 and function 1, with the same -1 results on failure.
        /// </summary>
        public static void ParseAddressInfo1(string addressInfo, out int busNum, out int devNum, out int funNum)
        {
            busNum = -1;
            devNum = -1;
            funNum = -1;
            string[] lCharArray = new string[] { "::" };
            string[] tokens;
            string remove_list = " ';\"";
            string s = addressInfo.Trim(remove_list.ToCharArray());
            try
            {
                tokens = s.Split(lCharArray, StringSplitOptions.RemoveEmptyEntries);
                string aCompare = tokens[0].Substring(3); // Clip off the 'pci' portion

                busNum = Int32.Parse(aCompare);
                devNum = Int32.Parse(tokens[1]);
                funNum = Int32.Parse(tokens[2]);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Splits the text at commas into exactly three parts and takes the last space-separated
        /// word of each part as a number, so Bus 5, Device 0, Function 1 gives 5, 0 and 1. Any
        /// other number of parts leaves all outputs at -1, and a failed parse leaves that output
        /// and the later ones at -1.
        /// </summary>
        public static void ParseAgtAddressInfo(string addressInfo, out int busNum, out int devNum, out int funNum)
        {
            busNum = -1;
            devNum = -1;
            funNum = -1;
            char[] comma_delim = new char[] { ',' };
            char[] space_delim = new char[] { ' ' };
            string[] tokens = addressInfo.Split(comma_delim);
            if (tokens.Length == 3)
            {
                string remove_list = " ';\"";
                string bus_token = tokens[0].Trim(remove_list.ToCharArray());
                string dev_token = tokens[1].Trim(remove_list.ToCharArray());
                string fun_token = tokens[2].Trim(remove_list.ToCharArray());

                try
                {
                    string[] bus_words = bus_token.Split(space_delim, StringSplitOptions.RemoveEmptyEntries);
                    string[] dev_words = dev_token.Split(space_delim, StringSplitOptions.RemoveEmptyEntries);
                    string[] fun_words = fun_token.Split(space_delim, StringSplitOptions.RemoveEmptyEntries);

                    busNum = Int32.Parse(bus_words[bus_words.Length - 1]);
                    devNum = Int32.Parse(dev_words[dev_words.Length - 1]);
                    funNum = Int32.Parse(fun_words[fun_words.Length - 1]);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Four-part form used for the system slot. The value after '=' is split on ::, token 0 is
        /// ignored, and tokens 1 to 3 are bus, device and function, so AddressInfo = PXI0::12::0::1
        /// gives 12, 0 and 1. Numbers are parsed as Int16, so a value above 32767 fails and leaves
        /// that output and the later ones at -1.
        /// </summary>
        public static void ParseAddressInfoEx(string addressInfo, out int busNum, out int devNum, out int funNum)
        {
            busNum = -1;
            devNum = -1;
            funNum = -1;
            char[] charArray = new char[] { '=' };
            string[] tmp = addressInfo.Split(charArray);
            if (tmp.Length == 2)
            {
                string[] lCharArray = new string[] { "::" };
                string[] tokens;
                string remove_list = " ';\"";
                string s = tmp[1].Trim(remove_list.ToCharArray());
                try
                {
                    tokens = s.Split(lCharArray, StringSplitOptions.RemoveEmptyEntries);
                    busNum = Int16.Parse(tokens[1]);
                    devNum = Int16.Parse(tokens[2]);
                    funNum = Int16.Parse(tokens[3]);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Same four-part parse as ParseAddressInfoEx, but for a bare value with no key and no '='.
        /// </summary>
        public static void ParseAddressInfoEx1(string addressInfo, out int busNum, out int devNum, out int funNum)
        {
            busNum = -1;
            devNum = -1;
            funNum = -1;
            string[] lCharArray = new string[] { "::" };
            string[] tokens;
            string remove_list = " ';\"";
            string s = addressInfo.Trim(remove_list.ToCharArray());
            try
            {
                tokens = s.Split(lCharArray, StringSplitOptions.RemoveEmptyEntries);
                busNum = Int16.Parse(tokens[1]);
                devNum = Int16.Parse(tokens[2]);
                funNum = Int16.Parse(tokens[3]);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns a path from Directory.GetFiles(folderName) that contains modelName. The test is
        /// a case-sensitive substring search over the whole returned path, folder part included,
        /// and subfolders are not searched. When several files match, the last one in the order
        /// GetFiles returns wins. No match, or an I/O error such as a missing folder, gives
        /// String.Empty.
        /// </summary>
        public static string FindFile(string folderName, string modelName)
        {
            string path = String.Empty;
            try
            {
                string[] files = Directory.GetFiles(folderName);
                foreach (string file in files)
                {
                    if (file.IndexOf(modelName) >= 0)
                    {
                        path = file;
                    }
                }
            }
            catch (Exception)
            {

            }
            return path;

        }
        /// <summary>
        /// Links one chassis with entries of sModuleList in one of two ways. If the chassis already
        /// has an SModule, every list entry matching its vendor, model and serial number gets the
        /// chassis number. The entry whose InstanceName also matches lends its driver state, vendor
        /// flag and four link bus ranges to the chassis's own SModule and is marked as added in
        /// slot 1. Otherwise, for a PXIe chassis, a list entry becomes a candidate when a number in
        /// PXI1BusNumbers falls inside one of its four link ranges and its vendor and model match.
        /// Comparisons trim spaces and NUL characters and ignore case.
        /// </summary>
        private static void UpdateChassisSystemModule(PXIChassis chassisInstance, ArrayList sModuleList,
                                                    EventLog event_log)
        {
            if (chassisInstance != null && sModuleList != null)
            {
                PXISystemModule smTmp;
                if (chassisInstance.SModule != null)
                {
                    // We already have system modules found... Update the nfo on this one...
                    foreach (object o in sModuleList)
                    {
                        if (o != null)
                        {
                            smTmp = (PXISystemModule)o;

                            if (String.Compare(chassisInstance.Vendor.Trim(' ', '\0'), smTmp.ChassisVendor.Trim(' ', '\0'), System.StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                if (String.Compare(chassisInstance.Model.Trim(' ', '\0'), smTmp.ChassisModel.Trim(' ', '\0'), System.StringComparison.CurrentCultureIgnoreCase) == 0)
                                {
                                    if (String.Compare(chassisInstance.Serial_num.Trim(' ', '\0'), smTmp.ChassisSerialNumber.Trim(' ', '\0'), System.StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        // The InstanceName test decides whether this entry is the
                                        // same module as the chassis's SModule. Fields are copied
                                        // into the existing SModule rather than replacing it, so
                                        // the object ParseFile attached stays in place.
                                        if (String.Compare(smTmp.InstanceName.Trim(' ', '\0'), chassisInstance.SModule.InstanceName.Trim(' ', '\0'), System.StringComparison.CurrentCultureIgnoreCase) == 0)
                                        {
                                            // The driver path is already determined when generating chassisinfo...
                                            chassisInstance.SModule.DriverInstalled = smTmp.DriverInstalled;
                                            chassisInstance.SModule.IsAgilentDev = smTmp.IsAgilentDev;
                                            smTmp.Chassis_num = chassisInstance.Chassis_num;
                                            smTmp.Slot_num = 1;
                                            smTmp.AddedToChassis = 1;
                                            //These fields need to be updated since they only get populated later...
                                            chassisInstance.SModule.NumberOfValidLinks = smTmp.NumberOfValidLinks;
                                            chassisInstance.SModule.PCIBusNumberOfLink1 = smTmp.PCIBusNumberOfLink1;
                                            chassisInstance.SModule.PCIBusNumberOfLink2 = smTmp.PCIBusNumberOfLink2;
                                            chassisInstance.SModule.PCIBusNumberOfLink3 = smTmp.PCIBusNumberOfLink3;
                                            chassisInstance.SModule.PCIBusNumberOfLink4 = smTmp.PCIBusNumberOfLink4;
                                            chassisInstance.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink1 =
                                                smTmp.SubPCIBusNumberForParentBridgeOfTheBusOfLink1;
                                            chassisInstance.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink2 =
                                                smTmp.SubPCIBusNumberForParentBridgeOfTheBusOfLink2;
                                            chassisInstance.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink3 =
                                                smTmp.SubPCIBusNumberForParentBridgeOfTheBusOfLink3;
                                            chassisInstance.SModule.SubPCIBusNumberForParentBridgeOfTheBusOfLink4 =
                                                smTmp.SubPCIBusNumberForParentBridgeOfTheBusOfLink4;
                                        }
                                        else
                                        {
                                            // Chassis_num is already known - Find module (s)
                                            smTmp.Chassis_num = chassisInstance.Chassis_num;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (chassisInstance.IsPXIeChassis == 1)
                {
                    foreach (object o in sModuleList)
                    {
                        if (o != null)
                        {
                            smTmp = (PXISystemModule)o;
                            // If PXI1BusNumbers is null, this foreach throws, and the catch in
                            // UpdateChassisInfo skips the remaining chassis.
                            foreach (int busN in chassisInstance.PXI1BusNumbers)
                            {
                                // A bus number matches when it lies in any link's inclusive range,
                                // from PCIBusNumberOfLinkN up to
                                // SubPCIBusNumberForParentBridgeOfTheBusOfLinkN. With link 1
                                // covering 4 to 9, bus 6 matches and bus 10 does not.
                                if ((smTmp.PCIBusNumberOfLink1 <= busN &&
                                    smTmp.SubPCIBusNumberForParentBridgeOfTheBusOfLink1 >= busN) ||
                                    (smTmp.PCIBusNumberOfLink2 <= busN &&
                                    smTmp.SubPCIBusNumberForParentBridgeOfTheBusOfLink2 >= busN) ||
                                    (smTmp.PCIBusNumberOfLink3 <= busN &&
                                    smTmp.SubPCIBusNumberForParentBridgeOfTheBusOfLink3 >= busN) ||
                                    (smTmp.PCIBusNumberOfLink4 <= busN &&
                                    smTmp.SubPCIBusNumberForParentBridgeOfTheBusOfLink4 >= busN))
                                {
                                    //Need to match model...
                                    if (String.Compare(chassisInstance.Vendor.Trim(' ', '\0'), smTmp.ChassisVendor.Trim(' ', '\0'), System.StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        if (String.Compare(chassisInstance.Model.Trim(' ', '\0'), smTmp.ChassisModel.Trim(' ', '\0'), System.StringComparison.CurrentCultureIgnoreCase) == 0)
                                        {
                                            smTmp.Chassis_num = chassisInstance.Chassis_num;
                                            // The first matching module becomes the chassis's
                                            // SModule. Each break leaves only the bus-number loop,
                                            // so the next list entry is still tested against this
                                            // chassis.
                                            if (chassisInstance.SModule == null)
                                            {
                                                smTmp.AddedToChassis = 1;
                                                if (smTmp.IsAgilentDev == 0)
                                                {
                                                    smTmp.Slot_num = 1;
                                                }
                                                chassisInstance.SModule = smTmp;
                                                chassisInstance.Serial_num = smTmp.ChassisSerialNumber;
                                                chassisInstance.SMBus_num = smTmp.Bus_num;
                                                chassisInstance.SMDev_num = smTmp.Dev_num;
                                                chassisInstance.SMFun_num = smTmp.Fun_num;
                                                break;
                                            }
                                            else
                                            {
                                                // Check if this is an AG chassis...
                                                if (smTmp.IsAgilentDev == 0 && chassisInstance.SModule.IsAgilentDev == 1)
                                                {
                                                    // A later candidate with vendor flag 0 replaces a
                                                    // current SModule whose flag is 1, and the replaced
                                                    // module is marked as not added. Any other later
                                                    // candidate is marked as not added and the current
                                                    // SModule stays, although the candidate has already
                                                    // received the chassis number.
                                                    chassisInstance.SModule.AddedToChassis = 0;
                                                    smTmp.AddedToChassis = 1;
                                                    smTmp.Slot_num = 1;
                                                    chassisInstance.SModule = smTmp;
                                                    chassisInstance.Serial_num = smTmp.ChassisSerialNumber;
                                                    chassisInstance.SMBus_num = smTmp.Bus_num;
                                                    chassisInstance.SMDev_num = smTmp.Dev_num;
                                                    chassisInstance.SMFun_num = smTmp.Fun_num;
                                                    break;
                                                }
                                                else
                                                {
                                                    smTmp.AddedToChassis = 0;
                                                    break; //cut out
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills the chassis in chassisFound from the lines of one system description file. isPxie
        /// decides whether a slot list builds Slots or Pxi1Slots, whether the chassis is flagged as
        /// PXIe, and which array the star-trigger and trigger-bus data go to. Headers are
        /// classified by GetSystemDescTag, and each carries a chassis number that must match a
        /// Chassis_num in chassisFound, or the section is skipped. A chassis section must come
        /// before that chassis's slot and trigger sections, because those look up slots in the
        /// arrays built from its slot list. An exception ends the scan with a logged warning, and
        /// the final loop still runs.
        /// </summary>
        private static void ParseFile(PXIChassis[] chassisFound, string[] pxiSysInfo, bool isPxie,
                                        EventLog event_log)
        {
            if (chassisFound != null && pxiSysInfo != null && chassisFound.Length > 0)
            {
                int index = 0;
                int chassisIndex;
                int chassisNum;
                int slotIndex;

                try
                {
                    //find first tag
                    while ((index < (pxiSysInfo.Length - 1) &&
                        pxiSysInfo[index].IndexOf('[') < 0))
                    {
                        index++;
                    }

                    // Main scan. Each iteration starts at a header, and every case advances index
                    // past it and stops at the next '[' line.
                    while (index < (pxiSysInfo.Length - 1))
                    {
                        DescriptionTags desc_tag = GetSystemDescTag(pxiSysInfo[index]);

                        switch (desc_tag)
                        {
                            case DescriptionTags.Chassis:
                                //chassis =[Chassis - values defined in pxisys.ini
                                chassisNum = GetChassisNumber(pxiSysInfo[index]);
                                // GetChassisNumber reads the digits between [Chassis and ], so
                                // [Chassis2] gives 2. A number not in chassisFound gives -1, and
                                // the else branch skips the section.
                                chassisIndex = FindChassisIndex(chassisFound, chassisNum);
                                if (chassisIndex != -1)
                                {
                                    if (isPxie)
                                    {
                                        // Only the pass with isPxie true sets this flag, so a
                                        // chassis described only in the file parsed with isPxie
                                        // false stays a PXI-1 chassis.
                                        chassisFound[chassisIndex].IsPXIeChassis = 1;
                                    }
                                    index++;
                                    while (index < (pxiSysInfo.Length - 1))
                                    {
                                        if (pxiSysInfo[index].IndexOf('[') >= 0)
                                        {
                                            break;
                                        }
                                        if (pxiSysInfo[index].ToLower().IndexOf("model") >= 0)
                                        {
                                            chassisFound[chassisIndex].Model = GetStringValue(pxiSysInfo[index]);
                                            index++;
                                        }
                                        else if (pxiSysInfo[index].ToLower().IndexOf("vendor") >= 0)
                                        {
                                            chassisFound[chassisIndex].Vendor = GetStringValue(pxiSysInfo[index]);

                                            // The vendor flag is 1 when the vendor text contains
                                            // the lower-case vendor word tested here, and 0
                                            // otherwise. UpdateChassisInfo and
                                            // ProcessChassisEEPROM branch on this flag.
                                            chassisFound[chassisIndex].IsAgilentChassis = chassisFound[chassisIndex].Vendor.ToLower().IndexOf("agilent") >= 0 ? 1 : 0;

                                            index++;
                                        }
                                        else if (pxiSysInfo[index].ToLower().IndexOf("serialnumber") >= 0)
                                        {
                                            chassisFound[chassisIndex].Serial_num = GetStringValue(pxiSysInfo[index]);
                                            index++;
                                        }
                                        else if (pxiSysInfo[index].ToLower().IndexOf("slots") >= 0 || pxiSysInfo[index].ToLower().IndexOf("slotlist") >= 0)
                                        {
                                            // Slots or SlotList: the PXIe pass builds Slots and
                                            // the PXI-1 pass builds Pxi1Slots, with entries
                                            // numbered from the list in order; Pxi1Slots entries
                                            // are also marked as non-PXIe. A later slot list for
                                            // the same chassis replaces the array along with any
                                            // data already stored in it.
                                            chassisFound[chassisIndex].SlotList = GetStringValue(pxiSysInfo[index]);
                                            int[] slots = ParseList(pxiSysInfo[index]);
                                            if (slots != null)
                                            {
                                                if (isPxie)
                                                {
                                                    chassisFound[chassisIndex].Slots = new ChassisSlotInfo[slots.Length];
                                                    for (int sl_i = 0; sl_i < slots.Length; sl_i++)
                                                    {
                                                        chassisFound[chassisIndex].Slots[sl_i] = new ChassisSlotInfo();
                                                        chassisFound[chassisIndex].Slots[sl_i].Slot_num = slots[sl_i];
                                                    }
                                                }
                                                else
                                                {
                                                    chassisFound[chassisIndex].Pxi1Slots = new ChassisSlotInfo[slots.Length];
                                                    for (int sl_i = 0; sl_i < slots.Length; sl_i++)
                                                    {
                                                        chassisFound[chassisIndex].Pxi1Slots[sl_i] = new ChassisSlotInfo();
                                                        chassisFound[chassisIndex].Pxi1Slots[sl_i].Slot_num = slots[sl_i];
                                                        chassisFound[chassisIndex].Pxi1Slots[sl_i].IsPxieSlot = 0;
                                                    }
                                                }
                                            }
                                            index++;
                                        }
                                        else if (pxiSysInfo[index].ToLower().IndexOf("pcibussegmentlist") >= 0)
                                        {
                                            // A PCIBusSegmentList line sets the segment list, a
                                            // zero-filled PXI1BusNumbers and one empty slot list
                                            // per segment, the same shapes that ProcessChassisTag
                                            // and ProcessChassisDesc produce.
                                            chassisFound[chassisIndex].PXI1BusSegmentList = GetStringValue(pxiSysInfo[index]);
                                            int[] pxi1BSegs = ParseList(pxiSysInfo[index]);
                                            if (pxi1BSegs != null)
                                            {
                                                chassisFound[chassisIndex].PXI1BusSegmentListArray = new int[pxi1BSegs.Length];
                                                Array.Copy(pxi1BSegs, chassisFound[chassisIndex].PXI1BusSegmentListArray, pxi1BSegs.Length);
                                                chassisFound[chassisIndex].PXI1BusNumbers = new int[pxi1BSegs.Length];
                                                chassisFound[chassisIndex].PXI1BusSegArray = new int[pxi1BSegs.Length][];
                                                for (int i = 0; i < pxi1BSegs.Length; i++)
                                                {
                                                    chassisFound[chassisIndex].PXI1BusSegArray[i] = new int[0];
                                                }
                                            }
                                            index++;
                                        }
                                        else if (pxiSysInfo[index].ToLower().IndexOf("triggerbuslist") >= 0)
                                        {
                                            chassisFound[chassisIndex].TriggerBusList = GetStringValue(pxiSysInfo[index]);
                                            index++;
                                        }
                                        else if (pxiSysInfo[index].ToLower().IndexOf("starsystemtimingsetlist") >= 0)
                                        {
                                            chassisFound[chassisIndex].StarSystemTimingSetList = GetStringValue(pxiSysInfo[index]);
                                            index++;
                                        }
                                        else if (pxiSysInfo[index].ToLower().IndexOf("startriggerlist") >= 0)
                                        {
                                            chassisFound[chassisIndex].StarTriggerList = GetStringValue(pxiSysInfo[index]);
                                            index++;
                                        }
                                        else
                                        {
                                            index++;
                                        }
                                    }

                                    break;
                                }
                                else
                                {
                                    index++;
                                    while (index < (pxiSysInfo.Length - 1))
                                    {
                                        if (pxiSysInfo[index].IndexOf('[') >= 0)
                                        {
                                            break;
                                        }
                                        index++;
                                    }
                                    break;
                                }

                            // Bus segment sections are skipped; this method does not read segment
                            // slot lists from the files.
                            case DescriptionTags.PCIBusSegment:
                                //PCIBusSegment[1]
                                //  .SlotList=1
                                index++;
                                while (index < (pxiSysInfo.Length - 1))
                                {
                                    if (pxiSysInfo[index].IndexOf('[') >= 0)
                                    {
                                        break;
                                    }
                                    index++;
                                }

                                break;

                            case DescriptionTags.Slot:
                                //Chassis[1].Slot[1].SlotType=System slot
                                int chs_num;
                                int sl_num, sl_index;
                                PXIPeripheralModule peripheral;
                                PXISystemModule tmp;

                                chs_num = 0;
                                sl_num = 0;
                                // Key lines in slot 1 go into a PXISystemModule (tmp), and those
                                // in other slots into a PXIPeripheralModule. Each object is
                                // created on the first key that needs it and stays null if the
                                // section has no such key.
                                peripheral = null;
                                tmp = null;

                                // [Chassis1Slot5] gives chassis 1 and slot 5. FindSlotIndex
                                // searches Slots in the PXIe pass and Pxi1Slots otherwise, and an
                                // unknown slot skips the section.
                                GetChassisAndTagNums(pxiSysInfo[index], out chs_num, out sl_num, DescriptionTags.Slot);
                                chassisIndex = FindChassisIndex(chassisFound, chs_num);
                                if (chassisIndex != -1)
                                {
                                    sl_index = FindSlotIndex(chassisFound[chassisIndex], sl_num, isPxie);
                                    if (sl_index != -1)
                                    {
                                        // Keys are tested by lower-case substring in the order
                                        // below, so a key is handled by its first match. A
                                        // ModelInstance line is caught by the model test and
                                        // separated inside it, while ControllerModuleLinkWidth and
                                        // PeripheralModuleLinkWidth keys do not contain model and
                                        // reach their own tests.
                                        index++;
                                        while (index < (pxiSysInfo.Length - 1))
                                        {
                                            if (pxiSysInfo[index].IndexOf('[') >= 0)
                                            {
                                                // The modules built from this section are committed
                                                // only here, when the next header is reached; if the
                                                // scan ends at the line bound first, they are not
                                                // attached. A peripheral gets the section's chassis
                                                // and slot numbers and is added to
                                                // PeripheralModules. A system module takes the
                                                // Slot_type of the chassis's slot 1 from Slots and
                                                // becomes SModule, and its bus, device and function
                                                // are copied to the chassis.
                                                if (peripheral != null)
                                                {
                                                    //Reset the chassis and slot numbers here...
                                                    peripheral.Chassis_num = chs_num;
                                                    peripheral.Slot_num = sl_num;
                                                    chassisFound[chassisIndex].PeripheralModules.Add(peripheral);
                                                }
                                                if (tmp != null)
                                                {
                                                    tmp.Chassis_num = chs_num;
                                                    for (int sl_i = 0; sl_i < chassisFound[chassisIndex].Slots.Length; sl_i++)
                                                    {
                                                        if (chassisFound[chassisIndex].Slots[sl_i].Slot_num == 1) //This is the system slot - 1
                                                        {
                                                            tmp.Slot_type = chassisFound[chassisIndex].Slots[sl_i].Slot_type.ToString();
                                                            break;
                                                        }
                                                    }
                                                    chassisFound[chassisIndex].SModule = tmp;
                                                    chassisFound[chassisIndex].SMBus_num = tmp.Bus_num;
                                                    chassisFound[chassisIndex].SMDev_num = tmp.Dev_num;
                                                    chassisFound[chassisIndex].SMFun_num = tmp.Fun_num;
                                                }
                                                break;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("slottype") >= 0)
                                            {
                                                //SlotType = undefined slot
                                                (isPxie ? chassisFound[chassisIndex].Slots : chassisFound[chassisIndex].Pxi1Slots)[sl_index].Slot_type = new StringBuilder(GetStringValue(pxiSysInfo[index]));
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("pcislotpath") >= 0)
                                            {
                                                //PCISlotPath = PXI0::0::0
                                                chassisFound[chassisIndex].Pxi1Slots[sl_index].Slot_path = new StringBuilder(GetStringValue(pxiSysInfo[index]));
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("pcibusnumber") >= 0)
                                            {
                                                // PCIBusNumber and PCIDeviceNumber take the number
                                                // after '=', or -1 when it does not parse.
                                                chassisFound[chassisIndex].Pxi1Slots[sl_index].Bus_num = ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("pcidevicenumber") >= 0)
                                            {
                                                chassisFound[chassisIndex].Pxi1Slots[sl_index].Dev_num = ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("systemslotlinkorigin1") >= 0)
                                            {
                                                chassisFound[chassisIndex].Slots[sl_index].SystemSlotLinkOrigin1 = ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("systemslotlinkorigin2") >= 0)
                                            {
                                                chassisFound[chassisIndex].Slots[sl_index].SystemSlotLinkOrigin2 = ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("peripheralslotlinkwidth1") >= 0)
                                            {
                                                chassisFound[chassisIndex].Slots[sl_index].PeripheralSlotLinkWidth1 = ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("peripheralslotlinkwidth2") >= 0)
                                            {
                                                chassisFound[chassisIndex].Slots[sl_index].PeripheralSlotLinkWidth2 = ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("addressinfo") >= 0)
                                            {
                                                //AddressInfo=pci::0::0
                                                int bus = 0;
                                                int dev = 0;
                                                int fun = 0;

                                                // The slot number decides which module owns the
                                                // address. Slot 1 uses the four-part
                                                // ParseAddressInfoEx for the system module, and
                                                // other slots use the three-part ParseAddressInfo
                                                // for a peripheral. In slot 1, AddressInfo =
                                                // PXI0::12::0::1 gives bus 12, device 0 and function
                                                // 1.
                                                if (sl_num != 1)
                                                {
                                                    if (peripheral == null)
                                                    {
                                                        peripheral = new PXIPeripheralModule();
                                                    }
                                                    ParseAddressInfo(pxiSysInfo[index], out bus, out dev, out fun);
                                                    peripheral.Bus_num = bus;
                                                    peripheral.Dev_num = dev;
                                                    peripheral.Fun_num = fun;
                                                    peripheral.AddressInfo = GetStringValue(pxiSysInfo[index]);
                                                }
                                                else
                                                {
                                                    if (tmp == null)
                                                    {
                                                        tmp = new PXISystemModule();
                                                    }
                                                    ParseAddressInfoEx(pxiSysInfo[index], out bus, out dev, out fun);
                                                    tmp.AddressInfo = GetStringValue(pxiSysInfo[index]);
                                                    tmp.Bus_num = bus;
                                                    tmp.Dev_num = dev;
                                                    tmp.Fun_num = fun;
                                                    tmp.Slot_num = 1;
                                                    tmp.Chassis_num = chassisFound[chassisIndex].Chassis_num;
                                                }
                                                index++;
                                            }
                                            //MODEL
                                            else if (pxiSysInfo[index].ToLower().IndexOf("model") >= 0)
                                            {
                                                // ModelInstance has to be tested inside the model
                                                // branch, because its key also contains model. Its
                                                // number goes to ModelInstance, while other model
                                                // keys set the Model text.
                                                if (pxiSysInfo[index].ToLower().IndexOf("modelinstance") >= 0)
                                                {
                                                    if (sl_num == 1)
                                                    {
                                                        if (tmp == null)
                                                        {
                                                            tmp = new PXISystemModule();
                                                        }
                                                        tmp.ModelInstance = ParseForNumber(pxiSysInfo[index]);
                                                    }
                                                    else
                                                    {
                                                        if (peripheral == null)
                                                        {
                                                            peripheral = new PXIPeripheralModule();
                                                        }
                                                        peripheral.ModelInstance = ParseForNumber(pxiSysInfo[index]);
                                                    }
                                                    index++;
                                                }
                                                else
                                                {
                                                    if (sl_num == 1)
                                                    {
                                                        if (tmp == null)
                                                        {
                                                            tmp = new PXISystemModule();
                                                        }
                                                        tmp.Model = GetStringValue(pxiSysInfo[index]);
                                                    }
                                                    else
                                                    {
                                                        if (peripheral == null)
                                                        {
                                                            peripheral = new PXIPeripheralModule();
                                                        }
                                                        peripheral.Model = GetStringValue(pxiSysInfo[index]);
                                                    }
                                                    index++;
                                                }
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("vendor") >= 0)
                                            {
                                                if (sl_num == 1)
                                                {
                                                    if (tmp == null)
                                                    {
                                                        tmp = new PXISystemModule();
                                                    }
                                                    tmp.Vendor = GetStringValue(pxiSysInfo[index]);
                                                }
                                                else
                                                {
                                                    if (peripheral == null)
                                                    {
                                                        peripheral = new PXIPeripheralModule();
                                                    }
                                                    peripheral.Vendor = GetStringValue(pxiSysInfo[index]);
                                                }
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("instancename") >= 0)
                                            {
                                                if (sl_num == 1)
                                                {
                                                    if (tmp == null)
                                                    {
                                                        tmp = new PXISystemModule();
                                                    }
                                                    tmp.InstanceName = GetStringValue(pxiSysInfo[index]);
                                                }
                                                else
                                                {
                                                    if (peripheral == null)
                                                    {
                                                        peripheral = new PXIPeripheralModule();
                                                    }
                                                    peripheral.InstanceName = GetStringValue(pxiSysInfo[index]);
                                                }
                                                index++;
                                            }
                                            //Peripheral modules
                                            else if (pxiSysInfo[index].ToLower().IndexOf("peripheralmodulelinkwidthmax") >= 0)
                                            {
                                                // The maximum and negotiated module link widths go
                                                // to the peripheral object without a slot-number
                                                // test.
                                                if (peripheral == null)
                                                {
                                                    peripheral = new PXIPeripheralModule();
                                                }
                                                peripheral.PeripheralModuleLinkWidthMax = ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("peripheralmodulelinkwidthnegotiated") >= 0)
                                            {
                                                if (peripheral == null)
                                                {
                                                    peripheral = new PXIPeripheralModule();
                                                }
                                                peripheral.PeripheralModuleLinkWidthNegotiated = ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("systemslotlinkwidth1") >= 0)
                                            {
                                                // The system slot and controller link widths go to
                                                // the system module, created if needed, without a
                                                // slot-number test.
                                                if (tmp == null)
                                                {
                                                    tmp = new PXISystemModule();
                                                }
                                                tmp.SystemSlotLinkWidth1 =
                                                    ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("systemslotlinkwidth2") >= 0)
                                            {
                                                if (tmp == null)
                                                {
                                                    tmp = new PXISystemModule();
                                                }
                                                tmp.SystemSlotLinkWidth2 =
                                                    ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("systemslotlinkwidth3") >= 0)
                                            {
                                                if (tmp == null)
                                                {
                                                    tmp = new PXISystemModule();
                                                }
                                                tmp.SystemSlotLinkWidth3 =
                                                    ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("systemslotlinkwidth4") >= 0)
                                            {
                                                if (tmp == null)
                                                {
                                                    tmp = new PXISystemModule();
                                                }
                                                tmp.SystemSlotLinkWidth4 =
                                                    ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("controllermodulelinkwidth1") >= 0)
                                            {
                                                if (tmp == null)
                                                {
                                                    tmp = new PXISystemModule();
                                                }
                                                tmp.ControllerModuleLinkWidth1 =
                                                    ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("controllermodulelinkwidth2") >= 0)
                                            {
                                                if (tmp == null)
                                                {
                                                    tmp = new PXISystemModule();
                                                }
                                                tmp.ControllerModuleLinkWidth2 =
                                                    ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("controllermodulelinkwidth3") >= 0)
                                            {
                                                if (tmp == null)
                                                {
                                                    tmp = new PXISystemModule();
                                                }
                                                tmp.ControllerModuleLinkWidth3 =
                                                    ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("controllermodulelinkwidth4") >= 0)
                                            {
                                                if (tmp == null)
                                                {
                                                    tmp = new PXISystemModule();
                                                }
                                                tmp.ControllerModuleLinkWidth4 =
                                                    ParseForNumber(pxiSysInfo[index]);
                                                index++;
                                            }
                                            else
                                            {
                                                index++;
                                            }
                                        }

                                        break;
                                    }
                                    else
                                    {
                                        index++;
                                        while (index < (pxiSysInfo.Length - 1))
                                        {
                                            if (pxiSysInfo[index].IndexOf('[') >= 0)
                                            {
                                                break;
                                            }
                                            index++;
                                        }
                                        break;
                                    }
                                }
                                else
                                {
                                    index++;
                                    while (index < (pxiSysInfo.Length - 1))
                                    {
                                        if (pxiSysInfo[index].IndexOf('[') >= 0)
                                        {
                                            break;
                                        }
                                        index++;
                                    }
                                    break;
                                }
                            // Timing set sections are skipped in both passes.
                            case DescriptionTags.StarSystemTimingSet:
                                //Not currently in use...
                                index++;
                                while (index < (pxiSysInfo.Length - 1))
                                {
                                    if (pxiSysInfo[index].IndexOf('[') >= 0)
                                    {
                                        break;
                                    }
                                    index++;
                                }
                                break;

                            case DescriptionTags.StarTrigger:
                                int StarTrigger_num;    //star bus
                                int slotNum;
                                int StarTriggerLine;

                                StarTrigger_num = 0;
                                chassisNum = 0;

                                // [Chassis1StarTrigger2] gives chassis 1 and star bus 2. A bus
                                // number of 0 or an unknown chassis skips the section.
                                GetChassisAndTagNums(pxiSysInfo[index], out chassisNum, out StarTrigger_num, DescriptionTags.StarTrigger);
                                chassisIndex = FindChassisIndex(chassisFound, chassisNum);
                                if (chassisIndex != -1)
                                {
                                    if (StarTrigger_num > 0)
                                    {
                                        index++; //StarTriggerList1.PXI_STAR0=1
                                        while (index < (pxiSysInfo.Length - 1))
                                        {
                                            if (pxiSysInfo[index].IndexOf('[') >= 0)
                                            {
                                                break;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("pxi_star") >= 0)
                                            {
                                                slotNum = 0;
                                                StarTriggerLine = 0;

                                                // A line such as .PXI_STAR3=8 sets StarTriggerLine
                                                // 3, and StarTrigBus to the section's bus, on the
                                                // slot numbered 8, in Slots for the PXIe pass and in
                                                // Pxi1Slots otherwise. An unknown slot gives index
                                                // -1, the array access throws, and the scan ends in
                                                // the catch below.
                                                ParseForStarTriggerInfo(pxiSysInfo[index], out StarTriggerLine, out slotNum);

                                                //Locate the index of slot within the chassis.
                                                slotIndex = FindSlotIndex(chassisFound[chassisIndex], slotNum, isPxie);
                                                if (isPxie)
                                                {
                                                    chassisFound[chassisIndex].Slots[slotIndex].StarTriggerLine = StarTriggerLine;
                                                    chassisFound[chassisIndex].Slots[slotIndex].StarTrigBus = StarTrigger_num;
                                                }
                                                else
                                                {
                                                    chassisFound[chassisIndex].Pxi1Slots[slotIndex].StarTriggerLine = StarTriggerLine;
                                                    chassisFound[chassisIndex].Pxi1Slots[slotIndex].StarTrigBus = StarTrigger_num;
                                                }

                                                index++;
                                            }
                                            else
                                            {
                                                index++;
                                            }
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        index++;
                                        while (index < (pxiSysInfo.Length - 1))
                                        {
                                            if (pxiSysInfo[index].IndexOf('[') >= 0)
                                            {
                                                break;
                                            }
                                            index++;
                                        }
                                        break;
                                    }
                                }
                                else
                                {
                                    index++;
                                    while (index < (pxiSysInfo.Length - 1))
                                    {
                                        if (pxiSysInfo[index].IndexOf('[') >= 0)
                                        {
                                            break;
                                        }
                                        index++;
                                    }
                                    break;
                                }
                            case DescriptionTags.TriggerBus:
                                //TriggerBus[1]
                                //.SlotList=7,8,9
                                //TriggerBus[2]
                                //.SlotList=2,3,4,5,10,11,12,13,14
                                //TriggerBus[3]
                                //.SlotList=6
                                int trigbus_num;
                                int[] slot_list;

                                trigbus_num = 0;

                                // [Chassis1TriggerBus2] gives chassis 1 and bus 2. Each slot in
                                // the section's SlotList gets TrigBus 2 in the array chosen by
                                // isPxie, and a later section naming the same slot overwrites it.
                                GetChassisAndTagNums(pxiSysInfo[index], out chassisNum, out trigbus_num, DescriptionTags.TriggerBus);
                                chassisIndex = FindChassisIndex(chassisFound, chassisNum);
                                if (chassisIndex != -1)
                                {
                                    if (trigbus_num > 0)
                                    {
                                        index++;

                                        while (index < (pxiSysInfo.Length - 1))
                                        {
                                            if (pxiSysInfo[index].IndexOf('[') >= 0)
                                            {
                                                break;
                                            }
                                            else if (pxiSysInfo[index].ToLower().IndexOf("slotlist") >= 0)
                                            {
                                                slot_list = ParseList(pxiSysInfo[index]);
                                                if (slot_list != null)
                                                {
                                                    foreach (int item in slot_list)
                                                    {
                                                        //Locate the index of slot within the chassis.
                                                        slotIndex = FindSlotIndex(chassisFound[chassisIndex], item, isPxie);
                                                        if (isPxie)
                                                        {
                                                            chassisFound[chassisIndex].Slots[slotIndex].TrigBus = trigbus_num;
                                                        }
                                                        else
                                                        {
                                                            chassisFound[chassisIndex].Pxi1Slots[slotIndex].TrigBus = trigbus_num;
                                                        }
                                                    }
                                                }
                                                index++;
                                            }
                                            else
                                            {
                                                index++;
                                            }
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        index++;
                                        while (index < (pxiSysInfo.Length - 1))
                                        {
                                            if (pxiSysInfo[index].IndexOf('[') >= 0)
                                            {
                                                break;
                                            }
                                            index++;
                                        }
                                        break;
                                    }
                                }
                                else
                                {
                                    index++;
                                    while (index < (pxiSysInfo.Length - 1))
                                    {
                                        if (pxiSysInfo[index].IndexOf('[') >= 0)
                                        {
                                            break;
                                        }
                                        index++;
                                    }
                                    break;
                                }

                            // System and unrecognised headers are skipped up to the next header.
                            default:
                                index++;
                                while (index < (pxiSysInfo.Length - 1))
                                {
                                    if (pxiSysInfo[index].IndexOf('[') >= 0)
                                    {
                                        break;
                                    }
                                    index++;
                                }
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Utility.EventViewerWriteEntry("Processing PXI system description file raised exception. " + e.Message, EventLogEntryType.Warning, event_log);
                }

                // This is to take care of the PXI case where there is no system module in the chassis...
                // Detection of the system module will happen later in the code...
                foreach (PXIChassis chassis in chassisFound)
                {
                    // Copies the chassis identity into its system module after the scan, even when
                    // the scan threw. UpdateChassisSystemModule and UpdateChassisInfo match
                    // modules to chassis through ChassisVendor, ChassisModel and
                    // ChassisSerialNumber.
                    if (chassis.SModule != null)
                    {
                        chassis.SModule.ChassisModel = chassis.Model;
                        chassis.SModule.ChassisVendor = chassis.Vendor;
                        chassis.SModule.ChassisSerialNumber = chassis.Serial_num;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search for the first chassis with the given number, returning -1 when it is
        /// absent. A null array, or a null element reached before a match, throws inside the try
        /// and also gives -1.
        /// </summary>
        private static int FindChassisIndex(PXIChassis[] chassis, int chassisNum)
        {
            int found = -1;
            try
            {
                for (int i = 0; i < chassis.Length; i++)
                {
                    if (chassis[i].Chassis_num == chassisNum)
                    {
                        found = i;
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
            return found;
        }
        /// <summary>
        /// Returns the first position of num in in_array, or -1 when it is absent or in_array is
        /// null, because the exception is caught. Duplicates resolve to the earliest position.
        /// </summary>
        private static int FindIndexInArray(int[] in_array, int num)
        {
            int found = -1;
            try
            {
                for (int i = 0; i < in_array.Length; i++)
                {
                    if (in_array[i] == num)
                    {
                        found = i;
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
            return found;

        }
        /// <summary>
        /// Returns the first position of slot_num in Slots when isPxie is true, or in Pxi1Slots
        /// when it is false, and -1 when absent. There is no try here, so a null array or null
        /// entry throws to the caller.
        /// </summary>
        private static int FindSlotIndex(PXIChassis chassis, int slot_num, bool isPxie)
        {

            int found = -1;
            if (isPxie)
            {
                for (int i = 0; i < chassis.Slots.Length; i++)
                {
                    if (chassis.Slots[i].Slot_num == slot_num)
                    {
                        found = i;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < chassis.Pxi1Slots.Length; i++)
                {
                    if (chassis.Pxi1Slots[i].Slot_num == slot_num)
                    {
                        found = i;
                        break;
                    }
                }

            }
            return found;

        }

        /// <summary>
        /// Skips '[' and the seven characters after it, then parses up to the first ']', so
        /// [Chassis12] gives 12. When no number parses, the result is 0.
        /// </summary>
        private static int GetChassisNumber(string s)
        {
            int i = 0;
            try
            {
                string tmp = s.Substring(s.IndexOf('[') + 8,
                                    (s.IndexOf(']') - (s.IndexOf('[') + 8)));
                i = Int32.Parse(tmp);
            }
            catch (Exception)
            {

            }
            return i;
        }
        /// <summary>
        /// Pulls two numbers from a header. The chassis number runs from just after chassis (7
        /// letters) to the tag keyword. The tag number runs from just after the keyword (slot is 4
        /// letters, triggerbus 10, startrigger 11, and starsystemtimingset 19, or 20 in plural) to
        /// the first ']'. For [Chassis1Slot5], chassisPos 1 and tagPos 9 give chassis text at 8 of
        /// length 1 and tag text at 13 of length 1, so 1 and 5. Failures leave 0, and the chassis
        /// number is parsed first, so a bad tag number can still leave chassis_num set.
        /// </summary>
        private static void GetChassisAndTagNums(string s, out int chassis_num, out int tag_num, DescriptionTags tag)
        {
            chassis_num = 0;
            tag_num = 0;
            string chassisStr = string.Empty;
            string tagStr = string.Empty;
            try
            {
                int chassisPos = s.ToLower().IndexOf("chassis");
                int tagPos;
                int totalLength = s.IndexOf(']');
                int chassisLength, tagLength;
                switch (tag)
                {
                    case DescriptionTags.Slot:
                        tagPos = s.ToLower().IndexOf("slot");
                        chassisLength = tagPos - chassisPos - 7;
                        tagLength = totalLength - tagPos - 4;
                        chassisStr = s.Substring(chassisPos + 7, chassisLength);
                        tagStr = s.Substring(tagPos + 4, tagLength);
                        break;
                    case DescriptionTags.TriggerBus:
                        tagPos = s.ToLower().IndexOf("triggerbus");
                        chassisLength = tagPos - chassisPos - 7;
                        tagLength = totalLength - tagPos - 10;
                        chassisStr = s.Substring(chassisPos + 7, chassisLength);
                        tagStr = s.Substring(tagPos + 10, tagLength);
                        break;
                    case DescriptionTags.StarTrigger:
                        tagPos = s.ToLower().IndexOf("startrigger");
                        chassisLength = tagPos - chassisPos - 7;
                        tagLength = totalLength - tagPos - 11;
                        chassisStr = s.Substring(chassisPos + 7, chassisLength);
                        tagStr = s.Substring(tagPos + 11, tagLength);
                        break;
                    case DescriptionTags.StarSystemTimingSet:
                        // The plural keyword is tried first, because the singular match would
                        // leave the trailing s in the number text and make the parse fail.
                        tagPos = s.ToLower().IndexOf("starsystemtimingsets");
                        if (tagPos >= 0)
                        {
                            chassisLength = tagPos - chassisPos - 7;
                            tagLength = totalLength - tagPos - 20;
                            chassisStr = s.Substring(chassisPos + 7, chassisLength);
                            tagStr = s.Substring(tagPos + 20, tagLength);
                        }
                        else
                        {
                            tagPos = s.ToLower().IndexOf("starsystemtimingset");
                            chassisLength = tagPos - chassisPos - 7;
                            tagLength = totalLength - tagPos - 19;
                            chassisStr = s.Substring(chassisPos + 7, chassisLength);
                            tagStr = s.Substring(tagPos + 19, tagLength);
                        }
                        break;
                }
                chassis_num = Int32.Parse(chassisStr);

                tag_num = Int32.Parse(tagStr);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Single-number form of GetChassisAndTagNums, for headers without a chassis prefix: the
        /// digits between the keyword and the first ']' are parsed, so [StarTrigger1] gives 1 and
        /// [PXI1BusSegment2] gives 2. The PCIBusSegment case searches only for pxi1bussegment. When
        /// no number can be parsed, tag_num stays 0, and ProcessChassisDesc then skips the section.
        /// </summary>
        private static void GetTagNumber(string s, out int tag_num, DescriptionTags tag)
        {
            tag_num = 0;
            string tagStr = string.Empty;
            string tag_keyword = string.Empty;
            try
            {
                int tagPos;
                int totalLength = s.IndexOf(']');
                int tagLength;
                switch (tag)
                {
                    case DescriptionTags.Slot:
                        tagPos = s.ToLower().IndexOf("slot");
                        tag_keyword = "slot";
                        tagLength = totalLength - tagPos - tag_keyword.Length;
                        tagStr = s.Substring(tagPos + tag_keyword.Length, tagLength);
                        break;
                    case DescriptionTags.TriggerBus:
                        tagPos = s.ToLower().IndexOf("triggerbus");
                        tag_keyword = "triggerbus";
                        tagLength = totalLength - tagPos - tag_keyword.Length;
                        tagStr = s.Substring(tagPos + tag_keyword.Length, tagLength);
                        break;
                    case DescriptionTags.StarTrigger:
                        tagPos = s.ToLower().IndexOf("startrigger");
                        tag_keyword = "startrigger";
                        tagLength = totalLength - tagPos - tag_keyword.Length;
                        tagStr = s.Substring(tagPos + tag_keyword.Length, tagLength);
                        break;
                    case DescriptionTags.StarSystemTimingSet:
                        tagPos = s.ToLower().IndexOf("starsystemtimingsets");
                        if (tagPos >= 0)
                        {
                            tag_keyword = "starsystemtimingsets";
                            tagLength = totalLength - tagPos - tag_keyword.Length;
                            tagStr = s.Substring(tagPos + tag_keyword.Length, tagLength);
                        }
                        else
                        {
                            tagPos = s.ToLower().IndexOf("starsystemtimingset");
                            tag_keyword = "starsystemtimingset";
                            tagLength = totalLength - tagPos - tag_keyword.Length;
                            tagStr = s.Substring(tagPos + tag_keyword.Length, tagLength);
                        }
                        break;
                    case DescriptionTags.PCIBusSegment:
                        tagPos = s.ToLower().IndexOf("pxi1bussegment");
                        tag_keyword = "pxi1bussegment";
                        tagLength = totalLength - tagPos - tag_keyword.Length;
                        tagStr = s.Substring(tagPos + tag_keyword.Length, tagLength);
                        break;
                }

                tag_num = Int32.Parse(tagStr);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Splits a star-trigger line at its single '='. The trigger line number is the text after
        /// PXI_STAR in the key, and the slot number is the value. Both outputs start at -1, and a
        /// line with no '=' or more than one keeps them. If the line number parses but the slot
        /// does not, the line is set and the slot stays at -1.
        /// </summary>
        private static void ParseForStarTriggerInfo(string s, out int starTriggerLine, out int slotNumber)
        {
            starTriggerLine = -1;
            slotNumber = -1;
            //.PXI_STAR8=4
            char[] charArray = new char[] { '=' };
            string[] tmp = s.Split(charArray);
            if (tmp.Length == 2)
            {
                try
                {
                    string remove_list = " ';\"";
                    string s1 = tmp[0].Trim(remove_list.ToCharArray());
                    // Takes everything after "PXI_STAR" in the trimmed key, past any leading "."
                    // or prefix. "PXI_STAR8=4" gives "8" as the trigger line and 4 as the slot.
                    string s2 = s1.Substring(s1.ToLower().IndexOf("pxi_star") + 8);
                    string s3 = tmp[1].Trim(remove_list.ToCharArray());
                    starTriggerLine = Int32.Parse(s2);
                    slotNumber = Int32.Parse(s3);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Converts the comma-separated value after the single '=' into integers. SlotList = 2, 3,
        /// 4 gives {2, 3, 4}, because Int32.Parse accepts the surrounding spaces. Returns null when
        /// there is no '=', there is more than one, or the trimmed value is empty. An entry that
        /// does not parse becomes -1 through StringToInt, so 2,,x,5 gives {2, -1, -1, 5} rather
        /// than null.
        /// </summary>
        private static int[] ParseList(string s)
        {
            char[] charArray = new char[] { '=' };
            string[] tmp = s.Split(charArray);
            if (tmp.Length == 2)
            {
                char[] charArray1 = new char[] { ',' };
                string remove_list = " ';\"";
                string modlist = tmp[1].Trim(remove_list.ToCharArray());
                if (modlist != String.Empty)
                {
                    string[] props = modlist.Split(charArray1);
                    if (props.Length > 0)
                    {
                        try
                        {
                            int[] ints = Array.ConvertAll<string, int>(props, StringToInt);
                            return ints;
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the integer after the single '=', with spaces, quotes and semicolons trimmed, so
        /// PCIBusNumber = 7; gives 7. Returns -1 when there is no '=', there is more than one, or
        /// the value is not an integer, so a stored -1 can mean either a missing value or a literal
        /// -1.
        /// </summary>
        private static int ParseForNumber(string s)
        {
            int retNum = -1;
            char[] charArray = new char[] { '=' };
            string[] tmp = s.Split(charArray);
            if (tmp.Length == 2)
            {
                string remove_list = " ';\"";
                string s2 = tmp[1].Trim(remove_list.ToCharArray());
                try
                {
                    retNum = Int32.Parse(s2);
                }
                catch (System.Exception)
                {

                }

            }
            return retNum;
        }

        /// <summary>
        /// Converter used by ParseList: Int32.Parse, with failures from empty text, letters,
        /// overflow or null mapped to -1, so Array.ConvertAll does not throw on a bad entry.
        /// </summary>
        private static int StringToInt(string str)
        {
            try
            {
                return Int32.Parse(str);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
