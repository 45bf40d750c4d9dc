/*
 * Runs an XML search configuration against the object query service and returns the ids of the
 * objects it finds. evaluate walks the scopepart elements in document order. For each one it
 * builds a criteria string for a From query run through the expression engine, filters the
 * returned dataset again with an equivalent criteria string for Where, and merges the resulting
 * ids into the running result with ArrayUnion or ArrayIntersect. The two criteria builders recurse
 * in the same way over nested criteria elements of type text, and, or and not, but emit different
 * syntax. Every XPath call relies on the namespace manager built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// Executes the search configuration and returns the found objects in a string array
    /// </summary>
    public class executesearch : CustomFunctionBase
    {

        #region Private fields

        /// <summary>
        /// The namespace of the Search Editor configuration file
        /// </summary>
        public static string SEARCH_CONFIGURATION_NAMESPACE = "http://www.suitevendor.example/Suite/ExecuteSearch";

        /// <summary>
        /// Namespace manager created by file version and namespace
        /// </summary>
        private XmlNamespaceManager namespaceManager = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">the FunctionArgs argument from NCalc library</param>
        /// <param name="context">Context manager</param>
        public executesearch(FunctionArgs args, IContextManager context)
            : base(args, context, 1, "xdocument")
        {
            //Create namespace manager
            namespaceManager = new XmlNamespaceManager(new NameTable());
            // Binds the "search" prefix used in every XPath expression of this class to the
            // configuration namespace; without this mapping the selections would match no
            // elements.
            namespaceManager.AddNamespace("search", SEARCH_CONFIGURATION_NAMESPACE);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Evaluates the expression of this function
        /// </summary>
        /// <returns>the return data</returns>
        public override object evaluate()
        {
            // The whole search is driven by this one document; its root must be an executesearch
            // element in the configuration namespace for the scopepart and criteria selections
            // below to find anything.
            XDocument searchConfiguration = (XDocument)parameters[0];

            // A missing configuration returns an empty array without running any query.
            if (searchConfiguration == null) return new string[0];

            // An absent scopecombining attribute comes back as "" from getAttributeValue and is
            // then handled the same as "or".
            string scopeCombining = getAttributeValue(searchConfiguration.Root.Attribute("scopecombining"));
            //Start by searching scope parts
            XElement[] scopeParts = searchConfiguration.XPathSelectElements("/search:executesearch/search:scopepart", namespaceManager).ToArray();
            //Get search everything criteria
            XElement searchEverythingCriteria = searchConfiguration.XPathSelectElement("/search:executesearch/search:criteria", namespaceManager);
            //Initially there is no results
            object[] previouslyFoundObjects = new string[0];
            // Parts are combined in order. The first part is always united into the empty starting
            // array, and later parts are intersected with the running result unless scopecombining
            // is empty or "or". For example, parts finding ids {1,2,3} and {2,3,4} give {2,3} with
            // scopecombining "and" and {1,2,3,4} with "or".
            for (int i = 0; i < scopeParts.Length; i++)
            {
                //Get search attributes of this query
                XElement[] searchAttributes = scopeParts[i].XPathSelectElements("search:attribute", namespaceManager).ToArray();
                // Filters are the attributes that a text criterion without its own attribute is
                // searched in.
                List<string> filters = new List<string>();
                // Attributes are the columns requested from the query; besides the filters, they
                // later gain id and every attribute named inside the criteria.
                List<string> attributes = new List<string>();
                //Go through scope search attributes and filters
                for (int j = 0; j < searchAttributes.Length; j++)
                {
                    // Names are lowercased, so filter and column names here are always lowercase
                    // whatever case the configuration uses.
                    filters.Add(searchAttributes[j].Attribute("name").Value.ToLower());
                    attributes.Add(searchAttributes[j].Attribute("name").Value.ToLower());
                }
                //Add id as returned attribute
                if (!attributes.Contains("id")) attributes.Add("id");
                // The same filter array is passed to both criteria builders, so both expand
                // attribute-less text criteria over the same attributes.
                string[] filtersArray = filters.ToArray();

                //Get search criteria of this scopepart
                XElement searchCriteria = scopeParts[i].XPathSelectElement("search:criteria", namespaceManager);
                // A scope part without its own criteria element falls back to the criteria element
                // directly under the root.
                if (searchCriteria == null) searchCriteria = searchEverythingCriteria;
                // With neither criteria element present, the whole search fails instead of
                // querying without criteria.
                if (searchCriteria == null) throw new Exception("Search criteria was not found in ExecuteSearch function");
                // Builds the criteria string in the query service syntax (upper-case AND, OR and
                // NOT, find and lower).
                string wsSearchCriteria = getWebServiceSearchCriteria(searchCriteria, filtersArray);
                // Attributes named explicitly in the criteria are requested too, so the later
                // Where filter can read them from the dataset; these names are not lowercased.
                foreach (string attr in getWsAttributesUsedInCriteria(searchCriteria))
                    attributes.Add(attr);
                //Create query expression
                Dictionary<string, object> queryParameters = new Dictionary<string, object>();
                // Each scope part needs a query attribute; reading Value of a missing attribute
                // throws a NullReferenceException.
                queryParameters.Add("query", scopeParts[i].Attribute("query").Value);
                queryParameters.Add("criteria", wsSearchCriteria);
                // Distinct drops repeated names, so a filter "name" together with a criterion on
                // "name" requests the column once.
                queryParameters.Add("attributes", String.Join(",", attributes.Distinct().ToArray()));
                //Execute queryObjects
                DataSet dataset = (DataSet)context.getExpressionEngine().evaluateExpressionAsObject("From([query], [criteria], '', [attributes], '')", queryParameters);

                //Create expression engine search criteria
                string expressionEngineSearchCriteria = getExpressionEngineSearchCriteria(searchCriteria, filtersArray);
                // A fresh parameter dictionary is created because the From parameters are not
                // needed by the Where call.
                queryParameters = new Dictionary<string, object>();
                queryParameters.Add("dataset", dataset);
                queryParameters.Add("expression", expressionEngineSearchCriteria);
                // Applies the same criteria again in expression-engine syntax to the returned
                // dataset; this is where "begin" is narrowed to a prefix match, since the service
                // criteria treat it as "contain".
                dataset = (DataSet)context.getExpressionEngine().evaluateExpressionAsObject("Where([dataset], [expression])", queryParameters);

                //Transformation applied to found objects
                // The transformation value is spliced into an expression after the concatenated
                // ids, so it is treated as expression text.
                string transformation = scopeParts[i].Attribute("transformation") == null ? "" : scopeParts[i].Attribute("transformation").Value;

                // Values are passed as named parameters, so the arrays and dataset never have to
                // be written into the expression text.
                queryParameters = new Dictionary<string, object>();
                queryParameters.Add("combinedObjects", previouslyFoundObjects);
                queryParameters.Add("dataset", dataset);
                string combineObjectsFunctionName = "";
                // The first part always uses ArrayUnion so it seeds the result; intersecting with
                // the initially empty array would always leave nothing.
                if (i == 0 || String.IsNullOrEmpty(scopeCombining) || scopeCombining == "or")
                {
                    combineObjectsFunctionName = "ArrayUnion";
                }
                else
                {
                    combineObjectsFunctionName = "ArrayIntersect";
                }
                // An absent or empty transformation attribute means the found ids themselves are
                // combined.
                if (String.IsNullOrEmpty(transformation))
                {
                    // Takes the id column of the filtered dataset and merges it with the ids found
                    // by earlier parts.
                    previouslyFoundObjects = (object[])context.getExpressionEngine().evaluateExpressionAsObject(combineObjectsFunctionName + "([combinedObjects], DatasetColumnToArray([dataset], 'id'))", queryParameters);
                }
                else
                {
                    // The found ids are joined into a bracketed list followed by the
                    // transformation, and QueryObjects returns the id column of the objects
                    // reached. For example, ids 7 and 9 with transformation "parent" produce the
                    // query text "[7,9].parent".
                    previouslyFoundObjects = (object[])context.getExpressionEngine().evaluateExpressionAsObject(combineObjectsFunctionName + "([combinedObjects], QueryObjects('[' + Concatenate(DatasetColumnToArray([dataset], 'id'), ',') + ']." + transformation + "', '', '', 'id', ''))", queryParameters);
                }
            }
            // Runs after all parts have been merged, so the final result is built from every scope
            // part.
            Dictionary<string, object> arrayUniqueParams = new Dictionary<string, object>();
            arrayUniqueParams.Add("combinedObjects", previouslyFoundObjects);
            // ArrayUnique removes repeated ids before the array is returned.
            return (object[])context.getExpressionEngine().evaluateExpressionAsObject("ArrayUnique([combinedObjects])", arrayUniqueParams);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Gets the search criteria to be used with webEngine.queryObjects function
        /// </summary>
        /// <param name="criteria">the criteria in XML</param>
        /// <param name="searchAttributes">the searchable attributes</param>
        /// <returns>search criteria for queryObjects function</returns>
        private string getWebServiceSearchCriteria(XElement criteria, string[] searchAttributes)
        {
            //Get subcriterias
            XElement[] subcriterias = criteria.XPathSelectElements("search:criteria", namespaceManager).ToArray();
            // Nested criteria are serialized first, depth first, so their strings are ready before
            // this node decides how to join them.
            List<string> subcriteriaParts = new List<string>();
            //Serialize subcriterias
            for (int j = 0; j < subcriterias.Length; j++)
            {
                // Each child receives the same filter attributes, so attribute-less text criteria
                // expand the same way at any depth.
                subcriteriaParts.Add(getWebServiceSearchCriteria(subcriterias[j], searchAttributes));
            }
            // Every criteria element needs a type attribute; reading Value of a missing one throws
            // a NullReferenceException.
            string criteriaType = criteria.Attribute("type").Value;
            if (criteriaType == "text")
            {
                // Text criteria must be leaves, and any nested criteria make the search fail.
                if (subcriteriaParts.Count != 0) throw new Exception("\"text\" type of criteria contains subcriterias in ExecuteSearch function");
                string searchTextParam = getAttributeValue(criteria.Attribute("searchtext"));
                string attributeParam = getAttributeValue(criteria.Attribute("attribute"));
                // The comparison type is read from the attribute named "compariontype"; a missing
                // attribute gives "", which the part builder rejects as an unknown comparison
                // type.
                string comparisonTypeParam = getAttributeValue(criteria.Attribute("compariontype"));
                string matchCaseParam = getAttributeValue(criteria.Attribute("matchcase"));
                // Without an attribute, the text is searched in every filter attribute, joined
                // with OR. For example, "ab" with contain, no matchcase and filters name and title
                // gives (find(lower("ab"), lower(name)) OR find(lower("ab"), lower(title))); with
                // no filters the result is "()".
                if (String.IsNullOrEmpty(attributeParam))
                {
                    string[] attributeQueries = new string[searchAttributes.Length];
                    for (int j = 0; j < searchAttributes.Length; j++)
                    {
                        attributeQueries[j] = getWebServiceSearchCriteriaPart(matchCaseParam, comparisonTypeParam, searchTextParam, searchAttributes[j]);
                    }
                    return "(" + String.Join(" OR ", attributeQueries) + ")";
                }
                else
                {
                    // With an explicit attribute, only that attribute is searched, and the filter
                    // attributes are ignored.
                    return getWebServiceSearchCriteriaPart(matchCaseParam, comparisonTypeParam, searchTextParam, attributeParam);
                }
            }
            else if (new string[] { "and", "or" }.Contains(criteriaType))
            {
                // Joins the children with the upper-cased type, so children A and B under "or"
                // become "(A OR B)".
                return "(" + String.Join(" " + criteriaType.ToUpper() + " ", subcriteriaParts) + ")";
            }
            else if (criteriaType == "not")
            {
                // A not criterion must wrap exactly one child, and zero or several children are
                // rejected.
                if (subcriteriaParts.Count != 1) throw new Exception("\"not\" type of criteria contains " + subcriteriaParts.Count + " subcriterias (only one is allowed) in ExecuteSearch function");
                // The child string is already parenthesized when it is an and or or group, so NOT
                // applies to the whole group.
                return "NOT " + subcriteriaParts[0];
            }
            else
            {
                // Any type other than text, and, or and not stops the search with an error.
                throw new Exception("Unknown criteria type \"" + criteriaType + "\" in ExecuteSearch function");
            }
        }

        /// <summary>
        /// Returns a part of a search criteria to be used with webservice queryObject's criteria parameter
        /// </summary>
        /// <param name="matchcase">true/false</param>
        /// <param name="comparisontype">is, contain, begin</param>
        /// <param name="searchtext">search text</param>
        /// <param name="attribute">the search attribute</param>
        /// <returns>search criteria part for webservice queryObject's criteria</returns>
        private string getWebServiceSearchCriteriaPart(string matchcase, string comparisontype, string searchtext, string attribute)
        {
            // Backslashes are escaped before double quotes for the service syntax, so a trailing
            // backslash cannot escape the closing quote.
            searchtext = searchtext.Replace("\\", "\\\\").Replace("\"", "\\\"");
            // Only the exact string "true" selects case-sensitive matching; any other value,
            // including an absent attribute, is case-insensitive.
            if (matchcase == "true")
            {
                if (comparisontype == "contain" || comparisontype == "begin")
                {
                    // Contain and begin produce the same find call in the service syntax; the
                    // later Where filter enforces the prefix rule for begin.
                    return "find(\"" + searchtext + "\", " + attribute + ")";
                }
                else if (comparisontype == "is")
                {
                    // Exact equality, for example name="Report" for attribute name and text
                    // Report.
                    return attribute + "=\"" + searchtext + "\"";
                }
                else
                {
                    // Unknown comparison types, including an empty one, are errors in the
                    // case-sensitive branch too.
                    throw new Exception("Comparison type \"" + comparisontype + "\" is unknown in ExecuteSearch function");
                }
            }
            else
            {
                if (comparisontype == "contain" || comparisontype == "begin")
                {
                    // Both the search text and the attribute value are lowercased by the service,
                    // so "AB" finds "xaby".
                    return "find(lower(\"" + searchtext + "\"), lower(" + attribute + "))";
                }
                else if (comparisontype == "is")
                {
                    // Case-insensitive equality lowers both sides inside the service expression.
                    return "lower(" + attribute + ")=lower(\"" + searchtext + "\")";
                }
                else
                {
                    throw new Exception("Comparison type \"" + comparisontype + "\" is unknown in ExecuteSearch function");
                }
            }
        }

        /// <summary>
        /// Gets the search criteria to be used with ExpressionEngine's Where function
        /// </summary>
        /// <param name="criteria">the criteria in XML</param>
        /// <param name="searchAttributes">the searchable attributes</param>
        /// <returns>search criteria for ExpressionEngine</returns>
        private string getExpressionEngineSearchCriteria(XElement criteria, string[] searchAttributes)
        {
            //Get subcriterias
            XElement[] subcriterias = criteria.XPathSelectElements("search:criteria", namespaceManager).ToArray();
            // Mirrors getWebServiceSearchCriteria: the same recursion, checks and errors, but in
            // expression-engine syntax.
            List<string> subcriteriaParts = new List<string>();
            //Serialize subcriterias
            for (int j = 0; j < subcriterias.Length; j++)
            {
                // Children are serialized before this node joins them, so the result nests the
                // same way as the XML.
                subcriteriaParts.Add(getExpressionEngineSearchCriteria(subcriterias[j], searchAttributes));
            }
            string criteriaType = criteria.Attribute("type").Value;
            if (criteriaType == "text")
            {
                if (subcriteriaParts.Count != 0) throw new Exception("\"text\" type of criteria contains subcriterias in ExecuteSearch function");
                string searchTextParam = getAttributeValue(criteria.Attribute("searchtext"));
                string attributeParam = getAttributeValue(criteria.Attribute("attribute"));
                string comparisonTypeParam = getAttributeValue(criteria.Attribute("compariontype"));
                string matchCaseParam = getAttributeValue(criteria.Attribute("matchcase"));
                if (String.IsNullOrEmpty(attributeParam))
                {
                    string[] attributeQueries = new string[searchAttributes.Length];
                    for (int j = 0; j < searchAttributes.Length; j++)
                    {
                        attributeQueries[j] = getExpressionEngineSearchCriteriaPart(matchCaseParam, comparisonTypeParam, searchTextParam, searchAttributes[j]);
                    }
                    // Uses lower-case "or", matching the and/or keywords this engine is given
                    // below.
                    return "(" + String.Join(" or ", attributeQueries) + ")";
                }
                else
                {
                    return getExpressionEngineSearchCriteriaPart(matchCaseParam, comparisonTypeParam, searchTextParam, attributeParam);
                }
            }
            else if (new string[] { "and", "or" }.Contains(criteriaType))
            {
                // The type is used as written, so and/or children join as "(A and B)" or "(A or
                // B)".
                return "(" + String.Join(" " + criteriaType + " ", subcriteriaParts) + ")";
            }
            else if (criteriaType == "not")
            {
                if (subcriteriaParts.Count != 1) throw new Exception("\"not\" type of criteria contains " + subcriteriaParts.Count + " subcriterias (only one is allowed) in ExecuteSearch function");
                // The child is already wrapped in parentheses when it is a group, so not negates
                // the whole group.
                return "not " + subcriteriaParts[0];
            }
            else
            {
                // Any other type stops the search, just like the service-criteria builder.
                throw new Exception("Unknown criteria type \"" + criteriaType + "\" in ExecuteSearch function");
            }
        }

        /// <summary>
        /// Returns a part of a search criteria to be used with ExpressionEngine's functions
        /// </summary>
        /// <param name="matchcase">true/false</param>
        /// <param name="comparisontype">is, contain, begin</param>
        /// <param name="searchtext">search text</param>
        /// <param name="attribute">name of the attribute</param>
        /// <returns>search criteria part for Where function</returns>
        private string getExpressionEngineSearchCriteriaPart(string matchcase, string comparisontype, string searchtext, string attribute)
        {
            // Backslashes are escaped before single quotes, so a text like it's becomes it\'s
            // inside the quoted literal, and an added backslash is never doubled again.
            searchtext = searchtext.Replace("\\", "\\\\").Replace("'", "\\'");
            if (matchcase == "true")
            {
                if (comparisontype == "contain")
                {
                    // Case-sensitive containment on the attribute column of the dataset row.
                    return "Contains([" + attribute + "],'" + searchtext + "')";
                }
                else if (comparisontype == "is")
                {
                    // Case-sensitive exact match on the column value.
                    return "[" + attribute + "]='" + searchtext + "'";
                }
                else if (comparisontype == "begin")
                {
                    // A prefix match means the text is found at position 0; for example "Rep" in
                    // "Report 1" gives IndexOf 0, which is true.
                    return "IndexOf([" + attribute + "],'" + searchtext + "')=0";
                }
                else
                {
                    throw new Exception("Comparison type \"" + comparisontype + "\" is unknown in ExecuteSearch function");
                }
            }
            else
            {
                if (comparisontype == "contain")
                {
                    // The search text is lowercased here in C#, after escaping, while the column
                    // value is lowercased by ToLower inside the expression.
                    return "Contains(ToLower([" + attribute + "]), '" + searchtext.ToLower() + "')";
                }
                else if (comparisontype == "is")
                {
                    // Case-insensitive equality: "REPORT" matches a column value "Report".
                    return "ToLower([" + attribute + "])='" + searchtext.ToLower() + "'";
                }
                else if (comparisontype == "begin")
                {
                    // Case-insensitive prefix match: "rep" matches "Report 1" because the lowered
                    // value starts with it.
                    return "IndexOf(ToLower([" + attribute + "]),'" + searchtext.ToLower() + "')=0";
                }
                else
                {
                    // An empty or unknown comparison type is an error here as well.
                    throw new Exception("Comparison type \"" + comparisontype + "\" is unknown in ExecuteSearch function");
                }
            }
        }

        /// <summary>
        /// Reads all the attributes used in given criteria node
        /// </summary>
        /// <param name="criteria">the criteria node</param>
        /// <returns>List of used attribute names</returns>
        private List<string> getWsAttributesUsedInCriteria(XElement criteria)
        {
            // Collects attribute names depth first from the given node and all nested criteria;
            // duplicates are kept and removed later by Distinct.
            List<string> listOfAttributes = new List<string>();
            string attribute = getAttributeValue(criteria.Attribute("attribute"));
            // The node itself is checked whatever its type, so an attribute on an and, or or not
            // element is also requested.
            if (!String.IsNullOrEmpty(attribute)) listOfAttributes.Add(attribute);
            //Get subcriterias
            XElement[] subcriterias = criteria.XPathSelectElements("search:criteria", namespaceManager).ToArray();
            for (int j = 0; j < subcriterias.Length; j++)
            {
                // Recursion goes through the same search:criteria children as the criteria
                // builders, so every attribute they can reference is collected.
                List<string> subcriteriaAttributes = getWsAttributesUsedInCriteria(subcriterias[j]);
                foreach (string attr in subcriteriaAttributes) listOfAttributes.Add(attr);
            }
            return listOfAttributes;
        }

        /// <summary>
        /// Gets the value of the given attribute
        /// </summary>
        /// <param name="attribute">the attribute where value will be read</param>
        /// <returns>value of the attribute</returns>
        private string getAttributeValue(XAttribute attribute)
        {
            // A missing attribute becomes "", so callers can compare and test with IsNullOrEmpty
            // without null checks.
            if (attribute == null) return "";
            return attribute.Value;
        }
        #endregion

    }
}
