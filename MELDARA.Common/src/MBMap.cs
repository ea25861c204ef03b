/*
 * Holds one Modbus map: a header table of named settings and a list of register variables. Both
 * are read from and written to a text file where a [Registers] line separates key=value header
 * lines from comma-separated register lines. termLookUp links the short keys in the file to the
 * Description texts kept in dtHeader; addHeader uses it forward when loading, and the save path
 * uses it in reverse. loadMap expands REPEAT lines by copying an earlier block of variables with
 * shifted registers and renumbered names. Saving fills in the From and To register bounds from the
 * variables, drops the bounds of empty ranges, sorts the header and writes each map in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Data;

namespace MELDARA.Common
{
    public class MBMap
    {
        /// <summary>
        /// Header settings, one row per Description, which is the primary key; Data holds the value
        /// as text. Saving this map assigns a new table to this field, so a reference taken earlier
        /// no longer points at the map's header.
        /// </summary>
        public DataTable dtHeader;
        /// <summary>
        /// Maps file keys (left) to the Description texts used in dtHeader (right). Both directions
        /// are looked up, so each display text must stay unique.
        /// </summary>
        public Dictionary<string, string> termLookUp = new Dictionary<string, string>();
        /// <summary>
        /// Register variables in load order; writeMapToFile reorders them by register and replaces
        /// this list with a new one.
        /// </summary>
        public BindingList<MBVar> variables = new BindingList<MBVar>();
        /// <summary>
        /// Inclusive register bounds that calculateRange uses when saving, to find the lowest and
        /// highest coil, input and holding register in use.
        /// </summary>
        public Tuple<int, int> coilRegRange = Tuple.Create(0, 9999);
        public Tuple<int, int> intputRegRange = Tuple.Create(30000, 39999);
        public Tuple<int, int> holdingRegRange = Tuple.Create(40000, 49999);

        /**  Constructor.
         * 
         *   parm: name of map.
         */
        public MBMap(string name = "", string owner = "", int unitId = 0)
        {
            // init must run first because initSlave adds rows to the table it creates.
            this.init();
            // An empty name leaves the header without rows, which is the state loadMap needs,
            // since its loaded keys would collide with the default rows.
            if (name.Length > 0)
            {
                initSlave(name, owner, unitId);
            }
        }

        /**  Initialize map data.
         */
        public void init()
        {
            dtHeader = new DataTable("Header");
            dtHeader.Columns.Add("Description", typeof(String));
            dtHeader.Columns.Add("Data", typeof(String));
            dtHeader.Columns.Add("ReadOnly", typeof(String));
            dtHeader.Columns.Add("IsVisible", typeof(String));
            // With Description as the key, each setting can appear only once, and adding a row
            // with an existing Description throws.
            dtHeader.PrimaryKey = new System.Data.DataColumn[1] { dtHeader.Columns["Description"] };

            initLookUp();
        }

        public void initLookUp()
        {
            // A fresh dictionary lets init run again, because Add throws on a key that already
            // exists.
            termLookUp = new Dictionary<string, string>();
            // Keys are the names written before '=' in a map file's header lines; values must
            // match the Description texts used in initSlave and headerSort.
            termLookUp.Add("Ver", "Version");
            termLookUp.Add("Owner", "Owner");
            termLookUp.Add("Name", "Name");
            termLookUp.Add("Model", "Model");
            termLookUp.Add("Description", "Description");
            termLookUp.Add("UnitId", "Unit Id");
            termLookUp.Add("WordOrder", "Word Order");
            termLookUp.Add("Address", "Modbus Address");
            termLookUp.Add("IP", "IP");
            termLookUp.Add("Port", "Port");
            termLookUp.Add("CoilRegStart", "Coil Reg Start");
            termLookUp.Add("CoilRegFrom","Coil Reg From");
            termLookUp.Add("CoilRegTo","Coil Reg To");
            termLookUp.Add("InputRegStart","Input Reg Start");
            termLookUp.Add("InputRegFrom","Input Reg From");
            termLookUp.Add("InputRegTo","Input Reg To");
            termLookUp.Add("HoldingRegStart","Holding Reg Start");
            termLookUp.Add("HoldingRegFrom","Holding Reg From");
            termLookUp.Add("HoldingRegTo","Holding Reg To");
            termLookUp.Add("RefreshRate","Sample Rate");
            termLookUp.Add("Type","Type");
            termLookUp.Add("IsFull","IsFull");
            termLookUp.Add("Baud","Baud");
        }

        /**  Initialize map for slave records.
         */
        public void initSlave(string name, string owner, int unitId)
        {
            // Default header for a new map. A third value fills ReadOnly and is set only for
            // Owner. Because Description is the primary key, calling this twice on one map throws.
            dtHeader.Rows.Add(new object[] { "Version", "1.0" });
            dtHeader.Rows.Add(new object[] { "Owner", owner, true });
            dtHeader.Rows.Add(new object[] { "Name", name });
            dtHeader.Rows.Add(new object[] { "Model", name });
            dtHeader.Rows.Add(new object[] { "Description", name });
            dtHeader.Rows.Add(new object[] { "Unit Id", unitId.ToString() });
            dtHeader.Rows.Add(new object[] { "Word Order", "High/Low" });
            dtHeader.Rows.Add(new object[]{"Modbus Address","1"});
            dtHeader.Rows.Add(new object[] { "IP", "192.168.1.1" });
            dtHeader.Rows.Add(new object[] { "Port", "502" });
            dtHeader.Rows.Add(new object[] { "Coil Reg Start", "0" });
            dtHeader.Rows.Add(new object[] { "Coil Reg From", "1" });
            dtHeader.Rows.Add(new object[] { "Coil Reg To", "9999" });
            dtHeader.Rows.Add(new object[] { "Input Reg Start", "35001" });
            dtHeader.Rows.Add(new object[] { "Input Reg From", "39001" });
            dtHeader.Rows.Add(new object[] { "Input Reg To", "39999" });
            dtHeader.Rows.Add(new object[] { "Holding Reg Start", "40001" });
            dtHeader.Rows.Add(new object[] { "Holding Reg From", "40001" });
            dtHeader.Rows.Add(new object[] { "Holding Reg To", "43999" });
            dtHeader.Rows.Add(new object[] { "Sample Rate", "5000" });
            dtHeader.Rows.Add(new object[] { "IsFull", false });
            dtHeader.Rows.Add(new object[] { "Baud", "9600" });
            // headerSort puts the rows in display order; every Description added here is in its
            // list, so none is dropped.
            headerSort();

        }

        /**  Load modbus map from a file.
         * 
         *   parm: map file name.
         *   return: TRUE if the map file is valid.
         */
        public bool loadMap(string fn)
        {
            bool result = false;

            // An empty name returns false without touching the map. The reader is opened outside
            // the try, so a file that cannot be opened throws to the caller instead.
            if (fn.Length == 0)
            {
                return false;
            }

            StreamReader fi = new StreamReader(fn);
            Parser p = new Parser();
            // Parsing starts in the header section and switches once, at a [Registers] line; it
            // never returns to header parsing.
            bool isHeader = true;

            try
            {
                while (!fi.EndOfStream)
                {
                    string s = fi.ReadLine();
                    // Blank lines are skipped, and so is any line holding '#' anywhere, not only
                    // at its start.
                    if (s.Length > 0 && !s.Contains("#"))
                    {
                        if (isHeader == true)
                        {
                            // A line that splits into one piece is a section marker such as [Map],
                            // and only [Registers] changes state. Any other line is taken as
                            // key=value and passed to addHeader, which drops keys missing from
                            // termLookUp. Rows go into the existing keyed table, so a key already
                            // present makes Rows.Add throw and the load ends with false.
                            if (p.splitLine(s, "=", true, true) == 1)
                            {
                                if (p[0].Equals("[Registers]"))
                                {
                                    isHeader = false;
                                }
                            }
                            else
                            {
                                addHeader(p[0], p[1], null);
                            }
                        }
                        else
                        {                            
                            // Register line: piece 0 is the register and piece 1 the name; a line
                            // with fewer than two pieces is ignored.
                            int j = p.splitLine(s, ", ", true, false);
                            if (j > 1)
                            {
                                MBVar r = new MBVar();
                                r.reg = p.getInt(0);
                                r.name = p[1];

                                // A name containing REPEAT, in any case, copies an earlier block
                                // of variables instead of adding a variable of its own. It needs
                                // at least seven pieces: the block's first register in piece 2,
                                // its last in piece 4 and the name pattern in piece 6.
                                if (r.name.ToUpper().Contains("REPEAT"))  //do repeat here...
                                {
                                    if (j >= 7)
                                    {
                                        int startRangeReg = p.getInt(2);
                                        int endRangeReg = p.getInt(4);
                                        string repeatName = p[6];

                                        string repeatPrefix = "";
                                        
                                        // The pattern needs '[' after at least one character, or
                                        // the REPEAT line adds nothing. repeatPrefix keeps
                                        // everything up to and including '[', e.g. "Ch[" from
                                        // "Ch[2..4]".
                                        int bracketIndex = repeatName.IndexOf('[');

                                        if (bracketIndex > 0)
                                        {
                                            repeatPrefix = repeatName.Substring(0,bracketIndex + 1);

                                            int len = 0;
                                            string startText;
                                            int iStart;
                                            int iEnd;
                                            int dotIndex = repeatName.IndexOf('.', bracketIndex);
                                            int rightBracketIndex = repeatName.IndexOf(']');


                                            // Range form, e.g. "Ch[2..4]": bracketIndex is 2 and
                                            // dotIndex 4, so the start text is Substring(3, 2) =
                                            // "2.", which becomes "2" once the dot is removed. The
                                            // end text is Substring(6, 7 - 6) = "4", giving copies
                                            // 2, 3 and 4.
                                            if (dotIndex > 0) //case where there is a range inside brackets such as [1..8]
                                            {
                                                len = dotIndex - bracketIndex;
                                                startText = repeatName.Substring(bracketIndex + 1, len).Replace(".",string.Empty).Trim();
                                              
                                                len = rightBracketIndex - (dotIndex + 2);
                                                string endText = repeatName.Substring(dotIndex + 2, len);

                                                // Text that is not a number makes Convert.ToInt32
                                                // throw, which ends the whole load with false.
                                                iStart = Convert.ToInt32(startText);
                                                iEnd = Convert.ToInt32(endText);

                                            }
                                            else //case where there is only 1 number inside brakets such as [3]
                                            {
                                                // Single form, e.g. "Ch[3]": the text between the
                                                // brackets is both start and end, so one copy is
                                                // made.
                                                len = rightBracketIndex - (bracketIndex + 1);
                                                startText = repeatName.Substring(bracketIndex + 1, len);

                                                iStart = Convert.ToInt32(startText);
                                                iEnd = iStart;
                                            }

                                            // fromIndex becomes a position whose register equals
                                            // startRangeReg, and toIndex the last scanned position
                                            // with a register at or below endRangeReg; both stay 0
                                            // when nothing matches.
                                            int fromIndex = 0;
                                            int toIndex = 0;
                                            for (int m = 0; m < variables.Count; m++) //determine index of range
                                            {
                                                if (variables[m].reg == startRangeReg)
                                                {
                                                    fromIndex = m;
                                                }
                                                if (variables[m].reg <= endRangeReg)
                                                {
                                                    toIndex = m;
                                                }

                                                //float int shift register due to float is 4 bytes long
                                                int num = 2;
                                                if (variables[m].type == MELDARA.Common.MBVar.MBVarType.MB_Float || variables[m].type == MELDARA.Common.MBVar.MBVarType.MB_Long)
                                                {
                                                    num = 4;
                                                }

                                                // The scan stops at the first variable that reaches
                                                // past endRangeReg, counting one register for int
                                                // and byte and two for float and long. toIndex is
                                                // set before this check, so that variable is still
                                                // copied when it starts at or below endRangeReg.
                                                // With endRangeReg 110, an int at 110 or a float at
                                                // 109 is the last copied. Because of the early stop,
                                                // the block must be in ascending register order.
                                                if (variables[m].reg > endRangeReg || ((variables[m].reg + (num/2)) > endRangeReg))
                                                {
                                                    break;
                                                }
                                            }
                                           
                                            StringBuilder sb = new StringBuilder();

                                            // regIndex is how far the REPEAT line's register lies
                                            // past the block start, and k counts copies from 1, so
                                            // copy k lands at regIndex*k + reg + (k - 1). Example:
                                            // with the block starting at 100 and the REPEAT line
                                            // at 120, the variable at 100 goes to 120, 141 and
                                            // 162, each copy 21 registers after the last.
                                            int regIndex = r.reg - startRangeReg;
                                            int k = 1;
                                            for (int iRepeat = iStart; iRepeat <= iEnd; iRepeat++)
                                            {
                                                // toIndex is fixed before this loop, so copies
                                                // appended here are never copied again.
                                                for (int l = fromIndex; l <= toIndex; l++) //copy variables...
                                                {

                                                    MBVar r1 = new MBVar(variables[l]);

                                                    int offset = regIndex * k + r1.reg + (k - 1);
                                                    r1.reg = offset;

                                                    Parser p1 = new Parser();
                                                    // Only the first dot-separated segment starting with
                                                    // repeatPrefix is renumbered, e.g. "Ch[1].Volt"
                                                    // becomes "Ch[3].Volt" for iRepeat 3. A name without
                                                    // such a segment is copied unchanged, and the
                                                    // segments are joined back with dots.
                                                    int count = p1.splitLine(r1.name, ".", true, true);
                                                    sb.Clear();
                                                    for (int it = 0; it < count; it++)
                                                    {
                                                        if (p1[it].StartsWith(repeatPrefix))
                                                        {
                                                            sb.AppendFormat("{0}{1}]", repeatPrefix, iRepeat);
                                                            p1[it] = sb.ToString();
                                                            break;
                                                        }
                                                    }

                                                    sb.Clear();
                                                    for (int it = 0; it < count; it++)
                                                    {
                                                        if (it > 0)
                                                        {
                                                            sb.Append(".");
                                                        }
                                                        sb.AppendFormat("{0}", p1[it]);
                                                    }

                                                    r1.name = sb.ToString();
                                                    variables.Add(r1);
                                                }
                                                k = k + 1;
                                              }
                                        }
                                     }
                                }
                                else //regular variable record
                                {
                                    // Regular line: piece 2 sets the type, and pieces 3 to 5 give
                                    // decimal places, units and description. Without a type the
                                    // variable keeps MB_Int, the enum's default.
                                    if (j > 2)
                                    {
                                        r.setType(p[2]);
                                        if (j > 3)
                                        {
                                            r.decPt = p.getInt(3);
                                            r.units = p[4];
                                            r.description = p[5];
                                        }

                                    }
                                    variables.Add(r);
                                }                               
                            }
                        }
                    }
                }
                result = true;
            }
            catch
            {
            }
            finally
            {
                // Rows and variables added before an exception stay in the map; the file is closed
                // either way.
                fi.Close();
            }
            
            // Sorting and resetting the key also run after a failed load.
            headerSort();            
            dtHeader.PrimaryKey = new System.Data.DataColumn[1] { dtHeader.Columns["Description"] };

            // result is true only when the whole file was read without an exception.
            return result;
        }

        /// <summary>
        /// Adds a nameless placeholder at reg + 1 after each long or float, so both registers such
        /// a value spans appear in the list; the inner loop runs once, for i = 1. Placeholders have
        /// empty names, so writeMapToFile does not write them.
        /// </summary>
        public void expandMBMap()
        {
            List<MBVar> expanded = new List<MBVar>();
            foreach (MBVar var in variables)
            {
                expanded.Add(new MBVar(var));
                if ((var.type == MBVar.MBVarType.MB_Long) || (var.type == MBVar.MBVarType.MB_Float))
                {
                    for (int i = 1, lo_max_i = 2; i < lo_max_i; i++)
                    {
                        MBVar var_new;
                        
                        var_new = new MBVar();
                        var_new.reg = var.reg + i;
                        expanded.Add(var_new);
                    }
                }
            }
            // The list is cleared and refilled rather than replaced, so the same BindingList
            // instance is kept.
            variables.Clear();
            foreach (MBVar var2 in expanded)
            {
                variables.Add(var2);
            }
        }

        /** Add header entry.
         * 
         * name: name of entry.
         * value: value of entry.
         */
        public void addHeader(string name, string value, MBMap map = null)
        {
            // The row is created in the target map's table but translated with this map's
            // termLookUp; when map is null, the target is this map.
            DataRow row_temp;
            if (map != null)
            {
                 row_temp = map.dtHeader.NewRow();
            }else{

                row_temp = dtHeader.NewRow();
            }
            
            string translation;
            // A name missing from termLookUp leaves translation null, and the row is discarded
            // without error.
            termLookUp.TryGetValue(name, out translation);
            if (!String.IsNullOrEmpty(translation))
            {
                row_temp["Description"] = translation;
                // Word Order is stored in slash form: "High" becomes "High/Low", and any other
                // value, including "Low", becomes "Low/High". writeMapToFile cuts it back at the
                // slash.
                if (translation.Equals("Word Order"))
                {
                    if (value.Equals("High"))
                    {
                        value = "High/Low";
                    }
                    else
                    {
                        value = "Low/High";
                    }
                }
                row_temp["Data"] = value;
                // ReadOnly is left unset for rows added here.
                row_temp["IsVisible"] = true;
                if (map != null)
                {
                    map.dtHeader.Rows.Add(row_temp);
                }
                else
                {
                    dtHeader.Rows.Add(row_temp);
                }
            }
        }


        /** Save current map to file
        * 
        */
        public void saveFile(string fileName)
        {
            // IsFull is forced to false before saving, either by updating its row or by adding
            // one.
            DataRow[] dataRows = dtHeader.Select("Description='IsFull'");
            if (dataRows.Length == 1)
            {
                dataRows[0]["Data"] = false;
            }
            else
            {
                DataRow rw = dtHeader.NewRow();
                rw["Description"] = "IsFull";
                rw["Data"] = false;
                dtHeader.Rows.Add(rw);
            }
            // The key "Test" is never written; the overload only uses each entry's map.
            var listToWrite = new Dictionary<string, MBMap>();
            listToWrite.Add("Test", this);
            // The bool the overload returns is discarded.
            saveFile(fileName, listToWrite);
        }

        /** Save current map to file
         * 
         */
       public bool saveFile(string fn, Dictionary<string, MBMap> maps)
       {
           // Returns true whenever it completes. The StreamWriter replaces any existing file, and
           // all maps are written into it one after another.
           bool result = true;
           var streamout = new StreamWriter(fn);

           // Write each file
           foreach (var map in maps)
           {
               var mapToWrite = map.Value;

               // Update header with ranges   
               var coilRange = mapToWrite.calculateRange(mapToWrite.coilRegRange);
               // Each range comes from the written map's own variables; an empty range yields
               // (int.MaxValue, int.MinValue).
               var inputRange = mapToWrite.calculateRange(mapToWrite.intputRegRange);
               var holdingRange = mapToWrite.calculateRange(mapToWrite.holdingRegRange);

               bool s1 = false, s2 = false, s3 = false, s4 = false, s5 = false, s6 = false;
               foreach (DataRow dr in mapToWrite.dtHeader.Rows)
               {
                   // Each header Description is matched case-insensitively against termLookUp's
                   // values to recover its file key, so every Description is expected to be one of
                   // those values. Each s flag records that its From or To row existed and has
                   // been updated.
                   switch (termLookUp.FirstOrDefault(x => x.Value.ToUpper() == dr["Description"].ToString().ToUpper()).Key.ToUpper())
                   {
                       case "COILREGFROM":
                           dr["Data"] = coilRange.Item1;
                           s1 = true;
                           break;
                       case "COILREGTO":
                           dr["Data"] = coilRange.Item2;
                           s2 = true;
                           break;
                       case "INPUTREGFROM":
                           dr["Data"] = inputRange.Item1;
                           s3 = true;
                           break;
                       case "INPUTREGTO":
                           dr["Data"] = inputRange.Item2;
                           s4 = true;
                           break;
                       case "HOLDINGREGFROM":
                           dr["Data"] = holdingRange.Item1;
                           s5 = true;
                           break;
                       case "HOLDINGREGTO":
                           dr["Data"] = holdingRange.Item2;
                           s6 = true;
                           break;
                   }
               }
               // Check if registers were found
               if (!s1)
                   addHeader("CoilRegFrom", coilRange.Item1.ToString(), mapToWrite);

               // Missing From and To rows are added with the computed values, so the removal below
               // can find and drop them when a range is empty.
               if (!s2)
                   addHeader("CoilRegTo", coilRange.Item2.ToString(), mapToWrite);

               if (!s3)
                   addHeader("InputRegFrom", inputRange.Item1.ToString(), mapToWrite);

               if (!s4)
                   addHeader("InputRegTo", inputRange.Item2.ToString(), mapToWrite);

               if (!s5)
                   addHeader("HoldingRegFrom", holdingRange.Item1.ToString(), mapToWrite);

               if (!s6)
                   addHeader("HoldingRegTo", holdingRange.Item2.ToString(), mapToWrite);


               // Remove bad ranges, either (int.MaxValue or int.MinValue)
               var removeList = new List<DataRow>();
               // An empty range leaves min at int.MaxValue and max at int.MinValue, and the From
               // and To rows of that range are collected for removal. For example, a map with no
               // register between 30000 and 39999 is saved without Input Reg From and Input Reg
               // To.
               if (coilRange.Item1 == int.MaxValue || coilRange.Item2 == int.MinValue)
               {
                   string tmpFrom, tmpTo;
                   termLookUp.TryGetValue("CoilRegFrom", out tmpFrom);
                   termLookUp.TryGetValue("CoilRegTo", out tmpTo);
                   for (int i = 0; i < mapToWrite.dtHeader.Rows.Count; i++)
                   {
                       var r = mapToWrite.dtHeader.Rows[i];
                       if (r["Description"].ToString().Equals(tmpFrom) || r["Description"].ToString().Equals(tmpTo))
                       {
                           removeList.Add(r);
                       }
                   }
               }
               if (inputRange.Item1 == int.MaxValue || inputRange.Item2 == int.MinValue)
               {
                   string tmpFrom, tmpTo;
                   termLookUp.TryGetValue("InputRegFrom", out tmpFrom);
                   termLookUp.TryGetValue("InputRegTo", out tmpTo);
                   for (int i = 0; i < mapToWrite.dtHeader.Rows.Count; i++)
                   {
                       var r = mapToWrite.dtHeader.Rows[i];
                       if (r["Description"].ToString().Equals(tmpFrom) || r["Description"].ToString().Equals(tmpTo))
                       {
                           removeList.Add(r);
                       }
                   }
               }
               if (holdingRange.Item1 == int.MaxValue || holdingRange.Item2 == int.MinValue)
               {
                   string tmpFrom, tmpTo;
                   termLookUp.TryGetValue("HoldingRegFrom", out tmpFrom);
                   termLookUp.TryGetValue("HoldingRegTo", out tmpTo);
                   for (int i = 0; i < mapToWrite.dtHeader.Rows.Count; i++)
                   {
                       var r = mapToWrite.dtHeader.Rows[i];
                       if (r["Description"].ToString().Equals(tmpFrom) || r["Description"].ToString().Equals(tmpTo))
                       {
                           removeList.Add(r);
                       }
                   }
               }
               // Remove the items
               foreach (var r in removeList)
               {
                   // Deletion waits until all three scans are done, so it cannot shift the rows
                   // they index by position.
                   r.Delete();
               }
               
               // Sorting the default view and calling ToTable gives a new table in alphabetical
               // Description order, which replaces the map's table, and the key is set on it
               // again. The saved header is therefore alphabetical; loadMap's headerSort restores
               // display order.
               DataView dv = mapToWrite.dtHeader.DefaultView;
               dv.Sort = "[Description] ASC";
               mapToWrite.dtHeader = dv.ToTable();
               mapToWrite.dtHeader.PrimaryKey = new System.Data.DataColumn[1] { mapToWrite.dtHeader.Columns["Description"] };



               // writeMapToFile uses this map's termLookUp for the reverse lookup, whichever map
               // is being written.
               this.writeMapToFile(map.Value, streamout);
           }
           streamout.Close();

           return result;
       }

       private void writeMapToFile(MBMap map, StreamWriter writer)
       {
           writer.WriteLine("#Map Header Defines");
           // loadMap's header parsing ignores the comment and the [Map] line; only the [Registers]
           // line written below switches sections.
           writer.WriteLine("[Map]");
           writer.WriteLine();

           foreach (DataRow value in map.dtHeader.Rows)
           {
               // The file key is recovered by an exact, case-sensitive match of Description
               // against termLookUp's values.
               var lookUpCode = termLookUp.FirstOrDefault(x => x.Value == value["Description"].ToString()).Key;
               var DataCode = value["Data"].ToString();


               // Set WordOrder to expected elements
               if (lookUpCode.Equals("WordOrder") && DataCode.Contains("/"))
               {
                   DataCode = DataCode.Substring(0, DataCode.IndexOf('/'));
               }


               writer.WriteLine(String.Format("{0}={1}", lookUpCode, DataCode));
           }
           writer.WriteLine();
           writer.WriteLine("[Registers]");
           // This heading contains '#', so loadMap skips it.
           writer.WriteLine("#Reg,ParamName, Type, DecPlaces,Units, Description");
           writer.WriteLine();

           // Variables are written in ascending register order, and map.variables is replaced by
           // the sorted copy.
           map.variables = new BindingList<MBVar>(map.variables.OrderBy(x => x.reg).ToList());
           foreach (MBVar var in map.variables)
           {
               // Nameless entries, such as expandMBMap's placeholders, are not written.
               if (!String.IsNullOrEmpty(var.name))
               {
                   // The type is written as the enum name without MB_, in lower case (MB_Float as
                   // "float"), which is the word setType reads back. Variables produced by REPEAT
                   // lines are written one by one.
                   writer.WriteLine(String.Format("{0},{1},{2},{3},{4},{5}", var.reg, var.name, Enum.GetName(typeof(MBVar.MBVarType), var.type).ToString().Replace("MB_", string.Empty).Trim().ToLower(), var.decPt, var.units, var.description));
               }
           }
           // Blank lines end each map's section when several maps share one file.
           writer.WriteLine();
           writer.WriteLine();



       }

       private Tuple<int, int> calculateRange(Tuple<int, int> range)
       {
           // Starting at the opposite extremes lets the first variable in range set both bounds.
           // With no variable in range the bounds stay at int.MaxValue and int.MinValue, which
           // saveFile treats as empty. Example: variables at 5, 40001 and 40010 with range 40000
           // to 49999 give (40001, 40010).
           int min = int.MaxValue;
           int max = int.MinValue;
           // Both bounds are inclusive.
           BindingList<MBVar> search = new BindingList<MBVar>(variables.Where(x => x.reg >= range.Item1 && x.reg <= range.Item2).ToList());

           if (search.Count() > 0)
           {
               foreach (var item in search)
               {
                   if (item.reg < min)
                   {
                       min = item.reg;
                   }
                   if (item.reg > max)
                   {
                       max = item.reg;
                   }
               }
           }

           return Tuple.Create(min, max);
       }

       /**
        * Sort header items
        */
       public void headerSort()
       {
           // Rows are rebuilt in this fixed order. A row whose Description is not listed is
           // dropped, and only the first match per Description is kept.
           String[] headerOrder = { "IsFull", "Owner", "Version", "Unit Id", "Type", "Modbus Address", "IP", "Port", "Baud", "Name", "Model", "Description", "Word Order", "Sample Rate", "Coil Reg Start", "Input Reg Start", "Holding Reg Start" , "Coil Reg From", "Coil Reg To", "Input Reg From", "Input Reg To", "Holding Reg From", "Holding Reg To" };
           // Clone copies only the schema. The ordered rows are copied back into the same dtHeader
           // instance, so references to it stay valid, whereas saveFile replaces the table.
           var result = dtHeader.Clone();
           result.Clear();
           foreach (var r in headerOrder)
           {
               var sortList = dtHeader.Select(String.Format("Description='{0}'", r));
               if (sortList.Count() > 0)
               {
                   result.Rows.Add(sortList[0].ItemArray);
               }
           }

           dtHeader.Clear();
           foreach (DataRow r in result.Rows)
           {
               dtHeader.Rows.Add(r.ItemArray);
           }
       }
    }
}
