/*
 * Adds one column per period name to an input DataSet and fills it with measured values looked up
 * through the web service. It first queries all element ids from the element id column at once for
 * their values, value setting id and period level id. It then queries series symbols once per
 * distinct value setting, and periods once per distinct period level. Each input row is then
 * matched: its element gives the period level and value setting, its series symbol picks the
 * series, and the value stored under element, series and period goes into that period's column.
 * Rows with no match keep null in the new columns.
 */
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Custom user-defined function implementation.
    /// Usage: MetricsMeasureValues(dataset, element id column, series symbol column, attribute name column[, date column[, datetime column]])
    /// </summary>
    public class metricsmeasurevalues : CustomFunctionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="metricsmeasurevalues" /> class.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="context">The context.</param>
        public metricsmeasurevalues(global::NCalc.FunctionArgs args, IContextManager context)
            : base(args, context, 4, new string[] {
                "dataset",
                "string",
                "string",
                "string",
                "string",
                "string"
            })
        {
        } // Constructor

        /// <summary>
        /// Evaluates this instance.
        /// </summary>
        /// <returns>object</returns>
        public override object evaluate()
        {
            // A null dataset gives null, and a dataset with no rows is returned as it is, with no
            // period columns added and no queries made.
            DataSet dsInput = (DataSet) parameters[0];
            if (dsInput == null)
                return null;

            if (dsInput.rowsCount() == 0)
                return dsInput;

            string sElementIdColumn = (string) parameters[1];
            if (string.IsNullOrEmpty(sElementIdColumn))
                throw new Exception("Element id column is empty in MetricsMeasureData function");
            string sSeriesSymbolColumn = (string) parameters[2];
            if (string.IsNullOrEmpty(sSeriesSymbolColumn))
                throw new Exception("Series symbol column is empty in MetricsMeasureData function");
            // The fourth argument is used as the name of an attribute on each value's child
            // elements, not as a column of the dataset.
            string sAttributeNameColumn = (string) parameters[3];
            if (string.IsNullOrEmpty(sAttributeNameColumn))
                throw new Exception("Attribute name column is empty in MetricsMeasureData function");
            string sDateColumn = null;
            if (parameters.Length > 4)
                sDateColumn = (string) parameters[4];
            string sDatetimeColumn = null;
            if (parameters.Length > 5)
                sDatetimeColumn = (string) parameters[5];

            // A column number of -1 means the name is not in the dataset; both of these columns
            // are required.
            int iElementIdColumnNumber = dsInput.getColumnNumber(sElementIdColumn);
            if (iElementIdColumnNumber == -1)
                throw new Exception("Element id column \"" + sElementIdColumn +
                    "\" was not found in dataset in MetricsMeasureData function");
            int iSeriesSymbolColumnNumber = dsInput.getColumnNumber(sSeriesSymbolColumn);
            if (iSeriesSymbolColumnNumber == -1)
                throw new Exception("Series symbol column \"" + sSeriesSymbolColumn +
                    "\" was not found in dataset in MetricsMeasureData function");

            // These lookup tables are built from the query results: svalues maps
            // "element|series|period" to a value, svs maps element id to value setting id, and
            // speriods maps element id to period level id.
            Dictionary<string, string> svalues = new Dictionary<string, string>();//<objectid_seriesid_periodid,value>
            Dictionary<string, string> svs = new Dictionary<string, string>();//<objectid,id>
            Dictionary<string, string> speriods = new Dictionary<string, string>();//<objectid,id>
            List<string> elementIds = new List<string>();

            // One element id per input row, in row order; rows that share an element repeat it in
            // the list.
            for (int i = 0; i < dsInput.rowsCount(); i++)
            {
                // Element ids are concatenated unquoted into one bracketed query.
                elementIds.Add(Convert.ToString(dsInput.getCell(iElementIdColumnNumber, i)));
            }
            //Single datasource query for all elements' values, value setting ids and period level ids.
            ResultSet elements = this.context.getWebServiceClient().queryObjects(
                "[" + string.Join(",", elementIds.ToArray()) + "]",
                "",
                "",
                "values,valuesettingid,periodlevelid",
                ""
                );
            //Parse value settings.
            if (elements != null && elements.ChildElements != null && elements.ChildElements.Length > 0)
            {
                // Each returned object is expected to carry valuesettingid and periodlevelid as
                // child value elements, with the values list at child index 0.
                for (int i = 0; i < elements.ChildElements.Length; i++)
                {
                    // Results are cast to ResultObject and their children to ValueElement. An
                    // element id returned twice makes svs.Add or speriods.Add throw, since
                    // Dictionary.Add rejects a repeated key.
                    ResultObject elem = (ResultObject) elements.ChildElements[i];
                    if (elem.ChildElements != null && elem.ChildElements.Length > 0)
                    {
                        // Found by name, case-insensitively, among the object's child value
                        // elements.
                        string valueSettingid = getValueElementAttribute(elem, "valuesettingid");
                        if (!string.IsNullOrEmpty(valueSettingid))
                            svs.Add(elem.Id, valueSettingid);

                        string periodid = getValueElementAttribute(elem, "periodlevelid");
                        if (!string.IsNullOrEmpty(periodid))
                            speriods.Add(elem.Id, periodid);

                        // The values attribute is read by position, not by name: it was asked for
                        // first in the query above, so it stands at index 0.
                        if (elem.ChildElements.Length > 2 && elem.ChildElements[0].ChildElements != null)
                        {
                            // Each entry of the values list has an id attribute, which is later
                            // matched against series ids. Each of its children has a periodid
                            // attribute and the wanted attribute, and together these form the
                            // svalues key.
                            for (int a = 0; a < ((ValueElement) elem.ChildElements[0]).ChildElements.Length; a++)
                            {
                                Element value = ((ValueElement) elem.ChildElements[0]).ChildElements[a];
                                string valueId = getElementAttribute(value, "id");

                                for (int v = 0; value.ChildElements != null && v < value.ChildElements.Length; v++)
                                {
                                    Element valueElement = value.ChildElements[v];
                                    string valuePeriodId = getElementAttribute(valueElement, "periodid");
                                    string val = getElementAttribute(valueElement, sAttributeNameColumn);
                                    // Example: element E1, value id S9 and period P3 give the key
                                    // "E1|S9|P3"; a repeated key makes Add throw.
                                    svalues.Add(elem.Id + "|" + valueId + "|" + valuePeriodId, val);
                                }
                            }
                        }
                    }
                }
            }

            //resolve series by one symbol at a time.
            Dictionary<string, string> serieids = new Dictionary<string, string>(); //svsid_symbol, id
            List<string> seriessvsids = new List<string>();
            // Series symbols are fetched once per distinct value setting. serieids maps
            // "valueSetting|symbol" to the series object id, for example "VS|ACT" to S9; a symbol
            // repeated within one value setting makes Add throw.
            foreach (string key in svs.Keys)
            { //key = element objectid
                if (!seriessvsids.Contains(svs[key])) //get symbols only once / svs id
                {
                    ResultSet syms = this.context.getWebServiceClient().queryObjects("[" + svs[key] + "].series", "", "", "symbol", "");
                    if (syms != null && syms.ChildElements != null && syms.ChildElements.Length > 0)
                    {
                        for (int a = 0; a < syms.ChildElements.Length; a++)
                        {
                            if (syms.ChildElements[a].ChildElements != null &&
                                syms.ChildElements[a].ChildElements.Length > 0)
                            {
                                // The symbol is the first value element of each series object,
                                // which is the only attribute requested.
                                string symbol = ((ValueElement) ((ResultObject) syms.ChildElements[a]).ChildElements[0])
                                    .Value;
                                serieids.Add(svs[key] + "|" + symbol, ((ResultObject) syms.ChildElements[a]).Id);
                            }
                        }
                    }
                }
                // Recorded after the check, so later elements with the same value setting skip the
                // query.
                seriessvsids.Add(svs[key]);
            }

            //resolve periods by elementid *one level no support for caltendar
            Dictionary<string, List<string>> periodids = new Dictionary<string, List<string>>();//svsid, 
            Dictionary<string, List<string>> periodname = new Dictionary<string, List<string>>();//svsid
            Dictionary<string, List<string>> startdate = new Dictionary<string, List<string>>();//svsid
            Dictionary<string, List<string>> enddate = new Dictionary<string, List<string>>();
            List<string> getperiodsids = new List<string>();
            // Periods are fetched once per distinct period level, sorted by start date, into four
            // parallel lists keyed by period level id; the same index in each list describes one
            // period.
            foreach (string key in speriods.Keys)
            { //key = element objectid
                string catperlvlid = speriods[key];
                if (!getperiodsids.Contains(catperlvlid))
                {
                    List<string> perdlist = new List<string>();
                    List<string> namelist = new List<string>();
                    List<string> sdlist = new List<string>();
                    List<string> edlist = new List<string>();
                    ResultSet perds = this.context.getWebServiceClient().queryObjects(
            "[" + speriods[key] + "].periods",
            "",
            "startdate",
            "name,startdate,enddate",
            "");
                    if (perds != null && perds.ChildElements != null && perds.ChildElements.Length > 0)
                    {
                        for (int a = 0; a < perds.ChildElements.Length; a++)//per
                        {
                            // A period needs at least three value elements, read by position in
                            // the requested order: name, start date, end date. Periods with fewer
                            // are left out of all four lists, which keeps the lists aligned.
                            if (perds.ChildElements[a].ChildElements != null &&
                                perds.ChildElements[a].ChildElements.Length > 2)
                            {
                                perdlist.Add(((ResultObject) perds.ChildElements[a]).Id);
                                namelist.Add(((ValueElement) ((ResultObject) perds.ChildElements[a]).ChildElements[0])
                                    .Value);
                                sdlist.Add(((ValueElement) ((ResultObject) perds.ChildElements[a]).ChildElements[1])
                                    .Value);
                                edlist.Add(((ValueElement) ((ResultObject) perds.ChildElements[a]).ChildElements[2])
                                    .Value);
                            }
                        }
                    }
                    // Lists are stored even when they are empty, so the lookups by period level
                    // later on always find an entry.
                    periodids.Add(speriods[key], perdlist);
                    periodname.Add(speriods[key], namelist);
                    startdate.Add(speriods[key], sdlist);
                    enddate.Add(speriods[key], edlist);
                }
                getperiodsids.Add(speriods[key]);
            }

            //Loop dataset, save symbols
            Dictionary<int, Dictionary<string, string>> valuelist = new Dictionary<int, Dictionary<string, string>>();
            // Period names become the new column names in the order they are first seen across
            // rows; a name shared by several period levels yields only one column.
            List<string> exportsymbols = new List<string>();
            for (int i = 0; i < dsInput.rowsCount(); i++)
            {
                // Every row gets an entry, even when it is skipped below, so the output loop can
                // index valuelist by row number.
                valuelist.Add(i, new Dictionary<string, string>());
                string objectId = Convert.ToString(dsInput.getCell(iElementIdColumnNumber, i));
                string svsSymbol = Convert.ToString(dsInput.getCell(iSeriesSymbolColumnNumber, i));

                // A row whose element has no period level gets no values, and so gets nulls in
                // every new column.
                if (!speriods.ContainsKey(objectId))
                    continue; //no period for symbol
                string periodLevelId = speriods[objectId];
                List<string> periodidss = new List<string>();
                List<string> periodnames = new List<string>();
                for (int a = 0; a < periodids[periodLevelId].Count; a++)
                {
                    periodidss.Add(periodids[periodLevelId][a]);
                    periodnames.Add(periodname[periodLevelId][a]);
                    if (!exportsymbols.Contains(periodname[periodLevelId][a]))
                        exportsymbols.Add(periodname[periodLevelId][a]);
                }
                // For each period of the row's level, the series is found from the element's value
                // setting and the row's symbol; a missing value setting, series or value leaves
                // that period's cell null.
                for (int a = 0; a < periodidss.Count; a++)
                {
                    if (!svs.ContainsKey(objectId))
                    {
                        continue; //no valueset for symbol
                    }
                    if (!serieids.ContainsKey(svs[objectId] + "|" + svsSymbol))
                    {
                        continue; //no serie for symbol
                    }
                    string serieid = serieids[svs[objectId] + "|" + svsSymbol];
                    string valuekey = objectId + "|" + serieid + "|" + periodidss[a];
                    if (!svalues.ContainsKey(valuekey))
                    {
                        continue; //no valuex for symbol
                    }
                    // Values are keyed by period name, so two periods with the same name in one
                    // level make Add throw. Example: key E1|S9|P3, with P3 named Jan, fills the
                    // Jan column of this row.
                    valuelist[i].Add(periodnames[a], svalues[valuekey]);
                }
            }
            // The output columns are the input columns in their order, then the period names;
            // input [id, symbol] with periods Jan, Feb gives [id, symbol, Jan, Feb].
            String[] columnsOut = new String[dsInput.getColumns().Length + exportsymbols.Count];
            for (int i = 0; i < dsInput.getColumns().Length; i++)
            {
                columnsOut[i] = dsInput.getColumns()[i];
            }
            for (int i = 0; i < exportsymbols.Count; i++)
            {
                columnsOut[i + dsInput.getColumns().Length] = exportsymbols[i];
            }
            //create dataset, add inputted columns first, then new ones
                          
            DataSet dsOutput = new DataSet(columnsOut);
            for (int i = 0; i < dsInput.rowsCount(); i++)
            {
                Object[] rowOut = new Object[columnsOut.Length];

                for (int a = 0; a < dsInput.getColumns().Length; a++)
                {
                    rowOut[a] = dsInput.getCell(a, i);
                }
                for (int a = 0; a < exportsymbols.Count; a++)
                {
                    if (valuelist[i].ContainsKey(exportsymbols[a]))
                    {
                        rowOut[a + dsInput.getColumns().Length] = valuelist[i][exportsymbols[a]];
                    }
                    else
                    {
                        rowOut[a + dsInput.getColumns().Length] = null;
                    }
                }
                dsOutput.addRow(rowOut);
            }
            return dsOutput;
        } // evaluate()

        /// <summary>
        /// Searches the element's Attributes collection for a case-insensitive name match and
        /// returns its value, or null when the element is null or has no such attribute.
        /// </summary>
        private string getElementAttribute(Element element, string attributeName)
        {
            if (element == null)
                return null;
            foreach (ValueElement attr in element.Attributes)
            {
                if (attr.Name.ToLower() == attributeName.ToLower())
                    return attr.Value;
            }
            return null;
        }

        /// <summary>
        /// Performs the same case-insensitive search over the object's child value elements instead
        /// of its attributes; each child must be a ValueElement for the cast in the loop.
        /// </summary>
        private string getValueElementAttribute(ResultObject element, string attributeName)
        {
            if (element == null)
                return null;
            foreach (ValueElement attr in element.ChildElements)
            {
                if (attr.Name.ToLower() == attributeName.ToLower())
                    return attr.Value;
            }
            return null;
        }
    } // class metricsmeasurevalues
} // namespace SELVANO.SELVANOSuite.NCalc
