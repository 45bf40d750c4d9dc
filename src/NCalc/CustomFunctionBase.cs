/*
 * Defines the base for custom expression functions and a set of functions built on it. Each
 * function's constructor evaluates every argument expression at once, checks the minimum count and
 * the declared types, and pads missing optional arguments with null. The evaluate method then
 * works on that parameters array. Most functions read or build DataSet objects, convert values, or
 * handle object arrays. buildhierarchy arranges rows into a tree, and diagrampath follows parent
 * relations through the web service client. addcolumn and buildhierarchy evaluate sub-expressions
 * through the context's expression engine, passing one dictionary of named values per row.
 */
using NCalc;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;
using SELVANOWebService = SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// A subclass passes its minimum argument count and its declared type names to the constructor
    /// and implements evaluate. When type names are given, the parameters array ends up at least as
    /// long as that list, so evaluate can index optional positions without checking the length.
    /// </summary>
    public abstract class CustomFunctionBase
    {
        protected IContextManager context;
        protected int requiredNumberOfParameters;
        protected object[] parameters;
        public abstract object evaluate();
        /// <summary>
        /// Keys are lowercased .NET type names and values are the names used in declarations.
        /// Because both Int32 and Int64 map to "int", a parameter declared "int" accepts either.
        /// </summary>
        public static Dictionary<string, string> TYPE_CONVERSIONS;
        static CustomFunctionBase()
        {
            TYPE_CONVERSIONS = new Dictionary<string, string>();
            TYPE_CONVERSIONS.Add("int32", "int");
            TYPE_CONVERSIONS.Add("int64", "int");
        }

        /// <summary>
        /// Initializer used with all the custom functions.
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="context"></param>
        /// <param name="requiredNumberOfParameters"></param>
        /// <param name="parameterTypes">Optional parameters types, used for validating parameter types when needed. For .Net's int32 -type should be "int".</param>
        public CustomFunctionBase(FunctionArgs arguments, IContextManager context, int requiredNumberOfParameters, params string[] parameterTypes)
        {
            this.context = context;
            this.requiredNumberOfParameters = requiredNumberOfParameters;
            // Every argument expression is evaluated here, once and in order, before any check. An
            // argument that fails to evaluate therefore throws out of the constructor.
            parameters = new object[arguments.Parameters.Length];
            for (int i = 0; i < arguments.Parameters.Length; i++)
            {
                parameters[i] = arguments.Parameters[i].Evaluate();
            }
            // Only a lower bound is enforced. Extra arguments are kept, which lets addcolumn and
            // adddatasetrow accept arguments beyond their declared types.
            if (parameters.Length < requiredNumberOfParameters)
            {
                throw new Exception("Function \"" + this.GetType().Name + "\" doesn't have enough parameters.");
            }
            if (parameterTypes != null)
            {
                // Validate types of given parameters
                for (int i = 0; i < parameterTypes.Length; i++)
                {
                    // A null value, or a position with no argument, skips the check, so null is
                    // accepted for any declared type.
                    if (i < parameters.Length && parameters[i] != null)
                    {
                        // The short type name is lowercased. For example, a boxed Int32 gives
                        // "int32", which convertToBasicTypes turns into "int".
                        string paramType = parameters[i].GetType().Name.ToLower();
                        bool isArray = parameters[i].GetType().IsArray;
                        // For a non-array value, "object" accepts anything. For an array, the
                        // element names are compared with "[]" removed, and "object[]" accepts any
                        // array. A String[] declared "string[]" compares "string" with "string"
                        // and passes. An Int32 declared "double" compares "int" with "double" and
                        // throws. A declared "object" does not accept an array: a String[] reaches
                        // the array clause, where "string" differs from "object".
                        if (!isArray && convertToBasicTypes(paramType) != parameterTypes[i].ToLower() && parameterTypes[i].ToLower() != "object" ||
                            isArray && convertToBasicTypes(paramType.Replace("[]", "")) != parameterTypes[i].ToLower().Replace("[]", "") && parameterTypes[i].ToLower() != "object[]")
                        {
                            throw new Exception("In function \"" + this.GetType().Name + "\" " + (i+1) + ". parameter type must be \"" + parameterTypes[i] + "\". Type \"" + paramType + "\" was encountered." );
                        }
                    }
                }
                // Missing parameters will overwrite with null
                if (parameters.Length < parameterTypes.Length)
                {
                    // This copy runs only when fewer arguments were given than types declared. For
                    // example, converttodouble called with one argument ends up with [value,
                    // null].
                    object[] newParameters = new object[parameterTypes.Length];
                    for (int i = 0; i < parameterTypes.Length; i++)
                    {
                        if (parameters.Length > i)
                        {
                            newParameters[i] = parameters[i];
                        }
                        else
                        {
                            newParameters[i] = null;
                        }
                    }
                    parameters = newParameters;
                }
            }
        }

        /// <summary>
        /// Convert input string to some other string that is supported by this base.
        /// Uses TYPE_CONVERSIONS Dictionary.
        /// </summary>
        /// <param name="inputType"></param>
        public static string convertToBasicTypes(string inputType)
        {
            // The lookup uses the exact key, so callers must pass an already lowercased name.
            if (TYPE_CONVERSIONS.ContainsKey(inputType)) return TYPE_CONVERSIONS[inputType];
            return inputType;
        }
    }

    /// <summary>
    /// Used when adding new calculated column to dataset with expression language.
    /// </summary>
    public class addcolumn : CustomFunctionBase
    {
        /// <summary>
        /// The fourth argument is optional. Any arguments after it are not type-checked and become
        /// argument1, argument2 and so on in each row's expression.
        /// </summary>
        public addcolumn(FunctionArgs args, IContextManager context) : base(args, context, 3, new string[] { "dataset", "string", "string", "boolean" }) { }
        public override object evaluate()
        {
            // A null dataset gives null instead of an exception.
            DataSet inputDataSet = (DataSet)parameters[0];
            if (inputDataSet == null) return null;
            List<string> columns = new List<string>(inputDataSet.getColumns());
            string columnName = (string)parameters[1];
            string expression = (string)parameters[2];
            bool includeNextAndPrevious = false;
            if (parameters.Length > 3 && parameters[3] != null)
            {
                includeNextAndPrevious = (bool)parameters[3];
            }
            if (string.IsNullOrEmpty(columnName))
            {
                throw new Exception("Column name is not allowed to be empty in AddColumn");
            }
            // The new name must not already be a column, because the row dictionaries below would
            // then get duplicate keys.
            if (inputDataSet.getColumnNumber(columnName) > -1)
            {
                throw new Exception("Dataset already contains column \"" + columnName + "\"");
            }
            columns.Add(columnName);
            DataSet returnDataSet = new DataSet(columns.ToArray());
            for (int r = 0; r < inputDataSet.rowsCount(); r++)
            {
                object[] values = inputDataSet.getRow(r).getData();
                // Each input row is copied into an array one slot wider. The expression's result
                // fills the extra slot.
                object[] newValues = new object[columns.Count];
                values.CopyTo(newValues, 0);
                // This local shadows the field of the same name, so the function's own arguments
                // are reached through this.parameters below.
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // With the flag set, every column appears up to three times, with suffixes. For a
                // column "amount", these are amount_previous, amount_current and amount_next.
                if (includeNextAndPrevious)
                {
                    if (r == 0)
                    {
                        // On the first row, each output column is given a null _previous value,
                        // including the new column.
                        for (int i = 0; i < returnDataSet.getColumns().Length; i++)
                        {
                            parameters.Add(returnDataSet.getColumnName(i) + "_previous", null);
                        }
                    }
                    else
                    {
                        // The previous row is read from the output, so it already holds the value
                        // computed for the new column. An expression can therefore use that
                        // column's _previous value to build on the prior row's result.
                        object[] previousValues = returnDataSet.getRow(r - 1).getData();
                        for (int i = 0; i < previousValues.Length; i++)
                        {
                            parameters.Add(returnDataSet.getColumnName(i) + "_previous", previousValues[i]);
                        }
                    }
                    for (int i = 0; i < values.Length; i++)
                    {
                        parameters.Add(inputDataSet.getColumnName(i) + "_current", values[i]);
                    }
                    // The next row is read from the input, so it has no value for the new column.
                    // On the last row, the loop is bounded by the input column count, and only
                    // input columns get a null _next value.
                    if (r == inputDataSet.rowsCount() - 1)
                    {
                        for (int i = 0; i < inputDataSet.getColumns().Length; i++)
                        {
                            parameters.Add(returnDataSet.getColumnName(i) + "_next", null);
                        }
                    }
                    else
                    {
                        object[] nextValues = inputDataSet.getRow(r + 1).getData();
                        for (int i = 0; i < nextValues.Length; i++)
                        {
                            parameters.Add(inputDataSet.getColumnName(i) + "_next", nextValues[i]);
                        }
                    }
                }
                else
                {
                    // Without the flag, columns are passed under their plain names with no suffix.
                    for (int i = 0; i < values.Length; i++)
                    {
                        parameters.Add(inputDataSet.getColumnName(i), values[i]);
                    }
                }
                // Arguments from the fifth onward are numbered from 1. For AddColumn(ds, "c", "e",
                // false, 10, 20), argument1 is 10 and argument2 is 20. A column already using such
                // a name takes precedence.
                for (int i = 4; i < this.parameters.Length; i++)
                {
                    if (!parameters.ContainsKey("argument" + (i - 3)))
                        parameters.Add("argument" + (i - 3), this.parameters[i]);
                }
                // The row number is zero-based. A column named rowordernumber takes precedence
                // over it.
                if (!parameters.ContainsKey("rowordernumber")) parameters.Add("rowordernumber", r);
                try
                {
                    // values.Length is the index of the extra slot, so the result always lands in
                    // the new last column.
                    newValues[values.Length] = context.getExpressionEngine().evaluateExpressionAsObject(expression, parameters);
                }
                catch (Exception e)
                {
                    // The original exception is kept as the inner exception, and the message adds
                    // the zero-based row number.
                    throw new Exception("Evaluating expression \"" + expression + "\" failed. Row number is " + r + ". This error occured in AddColumn function.", e);
                }
                returnDataSet.addRow(newValues);
            }
            return returnDataSet;
        }
    }

    /// <summary>
    /// Used when adding new values row to existing dataset.
    /// </summary>
    public class adddatasetrow : CustomFunctionBase
    {
        public adddatasetrow(FunctionArgs args, IContextManager context) : base(args, context, 2, new string[] { "dataset", "object" }) { }
        public override object evaluate()
        {
            // Every argument after the dataset becomes one cell, in order. The row is appended to
            // the given dataset itself, and that same object is returned. For example,
            // AddDatasetRow(ds, 1, "a") appends [1, "a"] to ds.
            DataSet inputDataSet = (DataSet)parameters[0];
            object[] values = new object[parameters.Length - 1];
            for (int i = 1; i < parameters.Length; i++)
            {
                values[i - 1] = parameters[i];
            }
            inputDataSet.addRow(values);
            return inputDataSet;
        }
    }

    /// <summary>
    /// Returns the value of given application setting or null if the setting is not defined.
    /// Empty setting name returns an empty string.
    /// </summary>
    public class applicationsetting : CustomFunctionBase
    {
        public applicationsetting(FunctionArgs args, IContextManager context) : base(args, context, 1, new string[] { "String" }) { }
        public override object evaluate()
        {
            // A null or empty name gives "", while an unknown name gives null from the context.
            string settingName = (string)parameters[0];
            if (string.IsNullOrEmpty(settingName)) return "";
            return context.getOptionalApplicationSetting(settingName);
        }
    }

    /// <summary>
    /// Reverses the order of given object array.
    /// </summary>
    public class arrayreverse : CustomFunctionBase
    {
        public arrayreverse(FunctionArgs args, IContextManager context) : base(args, context, 1, new string[] { "Object[]" }) { }
        public override object evaluate()
        {
            // The reversed result is a new array and the input array is left unchanged. A null
            // input is returned as null.
            object[] array = (object[])parameters[0];
            if (array == null) return array;
            List<object> list = new List<object>(array);
            list.Reverse();
            return list.ToArray();
        }
    }

    /// <summary>
    /// Sorts the given object array with .Net object list functionalities.
    /// </summary>
    public class arraysort : CustomFunctionBase
    {
        public arraysort(FunctionArgs args, IContextManager context) : base(args, context, 1, new string[] { "Object[]" }) { }
        public override object evaluate()
        {
            object[] array = (object[])parameters[0];
            // List.Sort uses the default comparer, so all elements must be comparable with each
            // other. For example, mixing Int32 and String values makes the sort throw
            // InvalidOperationException.
            List<object> list = new List<object>(array);
            list.Sort();
            return list.ToArray();
        }
    }

    /// <summary>
    /// Converts given object array to one column dataset.
    /// </summary>
    public class arraytodataset : CustomFunctionBase
    {
        public arraytodataset(FunctionArgs args, IContextManager context) : base(args, context, 2, new string[] { "Object[]", "String" }) { }
        public override object evaluate()
        {
            object[] array = (object[])parameters[0];
            if (array == null) return null;
            string columnName = (string)parameters[1];
            if (string.IsNullOrEmpty(columnName))
            {
                throw new Exception("Column name is not allowed to be empty in ArrayToDataset");
            }
            // Each element becomes one row of the single column, nulls included, in array order.
            DataSet ds = new DataSet(new string[] { columnName });
            for (int i = 0; i < array.Length; i++)
            {
                ds.addRow(new object[] { array[i] });
            }
            return ds;
        }
    }

    /// <summary>
    /// Build hierarchy structure to given dataset. Uses ID/PARENT relation.
    /// 
    /// PARAMETERS
    /// input dataset
    /// instance id column name
    /// object id column name
    /// parent object id column name
    /// new hierarchical instance id column name
    /// new hierarchy structure parent instance id column name
    /// new level column name
    /// optional filtering expression (if expression value is false, node and all its child nodes are not added to hierarchy)
    /// optional sorting expression (currently not applied)
    /// </summary>
    public class buildhierarchy : CustomFunctionBase
    {
        private DataSet inputDataSet;
        private DataSet outputDataSet;
        /// <summary>
        /// Keys are every object id plus ROOT_ID. Each value lists the instance ids whose parent
        /// object id equals the key.
        /// </summary>
        private Dictionary<string, List<string>> childObjects = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps each instance id to its input row. For a repeated instance id, the later row
        /// replaces the earlier one.
        /// </summary>
        private Dictionary<string, int> rowNumbers = new Dictionary<string, int>();
        /// <summary>
        /// Counts how often each instance has been placed, so that repeated placements get distinct
        /// hierarchy ids.
        /// </summary>
        private Dictionary<string, int> numberOfInstancesAdded = new Dictionary<string, int>();
        /// <summary>
        /// Maps an instance id to its object id, which is the key used to find the instance's
        /// children.
        /// </summary>
        private Dictionary<string, string> correspondingObjectIds = new Dictionary<string, string>();
        /// <summary>
        /// The object ids whose children are being placed, from the root down to the current node.
        /// </summary>
        private HashSet<string> objectIdsOnPath = new HashSet<string>();
        /// <summary>
        /// Used both as the key for top-level instances and as the parent hierarchy id written for
        /// them in the output.
        /// </summary>
        private static string ROOT_ID = "root";
        private string filteringFormula = null;
        private string sortingFormula = null;
        /// <summary>
        /// Seven arguments are required and nine are declared. Padding therefore always makes
        /// parameters nine long, and the optional filter and sort formulas are null when not given.
        /// </summary>
        public buildhierarchy(FunctionArgs args, IContextManager context) : 
            base(args, context, 7, new string[] { "DataSet", "String", "String", "String", "String", "String", "String", "String", "String" }) 
        {}
        public override object evaluate()
        {
            inputDataSet = (DataSet)parameters[0];
            if (inputDataSet == null) return null;
            int instanceIdColumnNumber = inputDataSet.getColumnNumber((string)parameters[1]);
            if (instanceIdColumnNumber == -1)
            {
                throw new Exception("Instance id column not found in BuildHierarchy function");
            }
            int objectIdColumnNumber = inputDataSet.getColumnNumber((string)parameters[2]);
            if (objectIdColumnNumber == -1)
            {
                throw new Exception("Object id column not found in BuildHierarchy function");
            }
            int parentObjectIdColumnNumber = inputDataSet.getColumnNumber((string)parameters[3]);
            if (parentObjectIdColumnNumber == -1)
            {
                throw new Exception("Parent object id column not found in BuildHierarchy function");
            }
            string hierarchyIdColumnName = (string)parameters[4];
            if (string.IsNullOrEmpty(hierarchyIdColumnName))
            {
                throw new Exception("Hierarchy id column name is empty in BuildHierarchy function");
            }
            if (inputDataSet.getColumnNumber(hierarchyIdColumnName) > -1)
            {
                throw new Exception("Hierarchy id column name was already in the dataset in BuildHierarchy function");
            }
            string hierarchyParentIdColumnName = (string)parameters[5];
            if (string.IsNullOrEmpty(hierarchyParentIdColumnName))
            {
                throw new Exception("Hierarchy parent id column name is empty in BuildHierarchy function");
            }
            if (inputDataSet.getColumnNumber(hierarchyParentIdColumnName) > -1)
            {
                throw new Exception("Hierarchy parent id column name was already in the dataset in BuildHierarchy function");
            }
            string levelColumnName = (string)parameters[6];
            if (string.IsNullOrEmpty(levelColumnName))
            {
                throw new Exception("Level column name is empty in BuildHierarchy function");
            }
            if (inputDataSet.getColumnNumber(levelColumnName) > -1)
            {
                throw new Exception("Level column name was already in the dataset in BuildHierarchy function");
            }
            // After padding, both length checks always pass. A missing formula simply stays null,
            // and that leaves filtering off.
            if (this.parameters.Length > 7)
                this.filteringFormula = (string)this.parameters[7];
            if (this.parameters.Length > 8)
                this.sortingFormula = (string)this.parameters[8];
            // The first pass registers every object id, so the second pass can tell whether a
            // row's parent exists in the dataset.
            childObjects.Add(ROOT_ID, new List<string>());
            for (int i = 0; i < inputDataSet.rowsCount(); i++)
            {
                string objectId = (string)inputDataSet.getCell(objectIdColumnNumber, i);
                if (!childObjects.ContainsKey(objectId))
                    childObjects.Add(objectId, new List<string>());
            }
            for (int i = 0; i < inputDataSet.rowsCount(); i++)
            {
                string instanceId = (string)inputDataSet.getCell(instanceIdColumnNumber, i);
                string objectId = (string)inputDataSet.getCell(objectIdColumnNumber, i);
                string parentObjectId = (string)inputDataSet.getCell(parentObjectIdColumnNumber, i);
                // A parent object id that is no row's object id places the instance at the top.
                // For example, rows (i1, A, X) and (i2, B, A) put i1 under root and i2 under A.
                if (!childObjects.ContainsKey(parentObjectId))
                    parentObjectId = ROOT_ID;
                childObjects[parentObjectId].Add(instanceId);
                rowNumbers[instanceId] = i;
                numberOfInstancesAdded[instanceId] = 0;
                correspondingObjectIds[instanceId] = objectId;
            }
            List<string> columnNames = new List<string>(inputDataSet.getColumns());
            columnNames.Add(hierarchyIdColumnName);
            columnNames.Add(hierarchyParentIdColumnName);
            columnNames.Add(levelColumnName);
            // The output keeps all input columns and adds the hierarchy id, parent hierarchy id
            // and level, in that order.
            outputDataSet = new DataSet(columnNames.ToArray());
            List<string> rootInstanceIds = childObjects[ROOT_ID];
            // Top-level instances are visited in input row order. Each subtree is written
            // depth-first, so every row directly follows its parent or an earlier sibling's
            // subtree.
            for (int i = 0; i < rootInstanceIds.Count; i++)
            {
                buildhierarchyNode(rootInstanceIds[i], ROOT_ID, 0);
            }
            return outputDataSet;
        }
        private void buildhierarchyNode(string instanceId, string hierarchyParentId, int level)
        {
            // The row values are copied into a list so that three columns can be appended without
            // changing the input.
            List<object> newRowValues = new List<object>(inputDataSet.getRow(rowNumbers[instanceId]).getData());
            if (!string.IsNullOrEmpty(this.filteringFormula))
            {
                // The filter sees the row under its plain column names. When the result is false,
                // neither the node nor any of its descendants is written, and its placement count
                // is not increased.
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                for (int i = 0; i < newRowValues.Count; i++)
                {
                    parameters[inputDataSet.getColumnName(i)] = newRowValues[i];
                }
                bool include = context.getExpressionEngine().evaluateExpressionAsBoolean(this.filteringFormula, parameters);
                if (!include) return;
            }
            string hierarchyId = null; 
            // The first placement uses the instance id itself, and later placements add ".1", ".2"
            // and so on. If an object A has instances i1 and i2 and c1's parent is A, c1 is
            // written as "c1" under i1 and as "c1.1" under i2.
            if (numberOfInstancesAdded[instanceId] == 0)
            {
                hierarchyId = instanceId;
            }
            else
            {
                hierarchyId = instanceId + "." + numberOfInstancesAdded[instanceId];
            }
            numberOfInstancesAdded[instanceId]++;
            newRowValues.Add(hierarchyId);
            newRowValues.Add(hierarchyParentId);
            // Top-level rows have level 0 and parent id "root". Each step down adds 1.
            newRowValues.Add(level);
            outputDataSet.addRow(newRowValues.ToArray());
            string correspondingObjectId = correspondingObjectIds[instanceId];
            // An instance with no object id, or one that is no other instance's parent, is written
            // as a leaf.
            if (string.IsNullOrEmpty(correspondingObjectId)) return;
            if (!childObjects.ContainsKey(correspondingObjectId)) return;
            // An object id already on the path leads back to an ancestor, so its children are not
            // placed again; this ends cycles such as an object that is its own parent.
            if (!objectIdsOnPath.Add(correspondingObjectId)) return;
            // The children are the instances whose parent object id equals this instance's object
            // id. Every instance of the same object therefore gets the full set of children again.
            List<string> childInstances = childObjects[correspondingObjectIds[instanceId]];
            for (int i = 0; i < childInstances.Count; i++)
            {
                buildhierarchyNode(childInstances[i], hierarchyId, level + 1);
            }
            // The object id is removed after its subtree, so a sibling branch can place the same
            // object again. Only ancestors on the current path block a revisit.
            objectIdsOnPath.Remove(correspondingObjectId);
        }
    }

    /// <summary>
    /// Returns the first parameter that is neither null nor an empty string.
    /// If there is no such parameter, the first parameter is returned.
    /// </summary>
    public class coalesce : CustomFunctionBase
    {
        public coalesce(FunctionArgs args, IContextManager context) : base(args, context, 2, new string[] { "object", "object" }) { }
        public override object evaluate()
        {
            int i = 0;
            while (i < parameters.Length)
            {
                // A non-string value counts when it is not null, and a string counts when it is
                // not empty. coalesce("", null, 0) returns 0, while coalesce("", null) returns the
                // first argument, "".
                if (!(parameters[i] is string) && parameters[i] != null || parameters[i] is string && !string.IsNullOrEmpty((string)parameters[i]))
                {
                    return parameters[i];
                }
                i++;
            }   
            return parameters[0];
        }
    }


    /// <summary>
    /// Convert given value to type that .Net language indicates.
    /// If exception is throws, given default value is returned. If default value 
    /// is not given an exception is thrown.
    /// </summary>
    public class converttodouble : CustomFunctionBase
    {
        public converttodouble(FunctionArgs args, IContextManager context) : base(args, context, 1, new string[] { "object", "double" }) { }
        public override object evaluate()
        {
            object value = parameters[0];
            double defaultValue = 0.0;
            if (parameters.Length > 1 && parameters[1] != null)
            {
                // The base type check already required this argument to be a double. An int such
                // as 0 fails that check, so a default must be written as, for example, 0.0.
                defaultValue = (double)parameters[1];
            }
            try
            {
                // InvariantCulture makes "1.5" parse as 1.5 on any machine culture, and null
                // converts to 0.0. With a default of 2.0, the input "abc" returns 2.0. Without a
                // default, it throws.
                return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                if (parameters.Length > 1 && parameters[1] != null)
                {
                    return defaultValue;
                }
                throw new Exception("Error in converting \"" + value + "\" to double");
            }
        }
    }

    /// <summary>
    /// Convert given value to type that .Net language indicates. If default value 
    /// is given and value is not valid, default value is used.
    /// </summary>
    public class converttoint : CustomFunctionBase
    {
        public converttoint(FunctionArgs args, IContextManager context) : base(args, context, 1, new string[] { "object", "int" }) { }
        public override object evaluate()
        {
            object value = parameters[0];
            int defaultValue = 0;
            if (parameters.Length > 1 && parameters[1] != null)
            {
                // Convert.ToInt32 accepts a default given as either Int32 or Int64, since both
                // pass the "int" type check.
                defaultValue = Convert.ToInt32(parameters[1]);
            }
            try
            {
                // Convert.ToInt64 rounds a double to the nearest even integer, so 2.5 gives 2 and
                // 3.5 gives 4. Integer text such as "42" converts, but "2.5" as a string throws
                // and falls back to the default.
                return Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                if (parameters.Length > 1 && parameters[1] != null)
                {
                    return defaultValue;
                }
                throw new Exception("Error in converting \"" + value + "\" to integer");
            }
        }
    }

    /// <summary>
    /// Convert given value to type that .Net language indicates.
    /// If exception is throws, given default value is returned. If default value 
    /// is not given an exception is thrown.
    /// </summary>
    public class converttostring : CustomFunctionBase
    {
        public converttostring(FunctionArgs args, IContextManager context) : base(args, context, 1, new string[] { "object", "string" }) { }
        public override object evaluate()
        {
            object value = parameters[0];
            string defaultValue = "";
            if (parameters.Length > 1 && parameters[1] != null)
            {
                defaultValue = (string)parameters[1];
            }
            try
            {
                // A null value becomes "" rather than an exception. Numbers are formatted with
                // InvariantCulture, so 1.5 gives "1.5".
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                if (parameters.Length > 1 && parameters[1] != null)
                {
                    return defaultValue;
                }
                throw new Exception("Error in converting \"" + value + "\" to string");
            }
        }
    }

    /// <summary>
    /// Creates a dataset with given column names.
    /// </summary>
    public class createdataset : CustomFunctionBase
    {
        public createdataset(FunctionArgs args, IContextManager context) : base(args, context, 1, new string[] { "string[]" }) { }
        public override object evaluate()
        {
            string[] columns = (string[])parameters[0];
            // A null or empty column list gives null instead of an empty dataset.
            if (columns == null || columns.Length == 0) return null;
            return new DataSet(columns);
        }
    }

    /// <summary>
    /// Returns the cell from given dataset by given column name and row number (starting from 1).
    /// If dataset is null, null is returned.
    /// </summary>
    public class datasetcell : CustomFunctionBase
    {
        /// <summary>
        /// The row argument is declared "Int", which accepts both Int32 and Int64 through
        /// TYPE_CONVERSIONS.
        /// </summary>
        public datasetcell(FunctionArgs args, IContextManager context) : base(args, context, 2, new string[] { "DataSet", "String", "Int" }) { }
        public override object evaluate()
        {
            DataSet dataset = (DataSet)parameters[0];
            string columnName = (string)parameters[1];
            if (dataset == null) return null;
            if (string.IsNullOrEmpty(columnName))
            {
                throw new Exception("Column name must not be empty in DataSetCell");
            }
            int colNum = dataset.getColumnNumber(columnName);
            if (colNum == -1)
            {
                throw new Exception("Column \"" + columnName + "\" not found.");
            }
            // The row number is one-based. A missing third argument is null after padding and
            // converts to 0, which is rejected below.
            int row = Convert.ToInt32(parameters[2]);
            if (row < 1)
            {
                throw new Exception("Row number is not valid in DataSetCell");
            }
            // Row n maps to zero-based index n − 1. With three rows, row 3 reads index 2 and row 4
            // throws.
            if (row > dataset.rowsCount()) throw new Exception("Row index \"" + row + "\" doesn't exist. " + "(number of rows " + dataset.rowsCount() + ")");
            return dataset.getCell(colNum, row - 1);
        }
    }

    /// <summary>
    /// Returns the cells from given dataset given row.
    /// </summary>
    public class datasetrowtoarray : CustomFunctionBase
    {
        public datasetrowtoarray(FunctionArgs args, IContextManager context) : base(args, context, 2, new string[] { "DataSet", "Int" }) { }
        public override object evaluate()
        {
            DataSet dataset = (DataSet)parameters[0];
            if (dataset == null) return null;
            int row = Convert.ToInt32(parameters[1]);
            if (row < 1)
            {
                throw new Exception("Row number must be a positive number in DataSetRowToArray");
            }
            List<object> values = new List<object>();
            // Converts the one-based row number to a zero-based index. The cells are then
            // collected in column order.
            row--;
            for (int i = 0; i < dataset.columnsCount(); i++)
            {
                values.Add(dataset.getCell(i, row));
            }
            return values.ToArray();
        }
    }
    
    /// <summary>
    /// Returns the rows count from the given dataset.
    /// </summary>
    public class datasetsize : CustomFunctionBase
    {
        public datasetsize(FunctionArgs args, IContextManager context) : base(args, context, 1, new string[] { "DataSet" }) { }
        public override object evaluate()
        {
            DataSet dataset = (DataSet)parameters[0];
            // A null dataset gives -1, which keeps it apart from an empty dataset's 0.
            if (dataset == null) return -1;
            return dataset.rowsCount();
        }
    }

    /// <summary>
    /// Returns the cells from given dataset given column.
    /// </summary>
    public class datasetcolumntoarray : CustomFunctionBase
    {
        public datasetcolumntoarray(FunctionArgs args, IContextManager context) : base(args, context, 2, new string[] { "DataSet", "String" }) { }
        public override object evaluate()
        {
            DataSet dataset = (DataSet)parameters[0];
            if (dataset == null) return null;
            string column = (string)parameters[1];
            if (string.IsNullOrEmpty(column))
            {
                throw new Exception("Column name must not be empty in DataSetColumnToArray");
            }
            int col = dataset.getColumnNumber(column);
            if (col == -1)
            {
                throw new Exception("Column \"" + column + "\" not found.");
            }
            List<object> values = new List<object>();
            // Values are collected from the top row downward, so array index i holds row i + 1.
            for (int i = 0; i < dataset.rowsCount(); i++)
            {
                values.Add(dataset.getCell(col, i));
            }
            return values.ToArray();
        }
    }

    /// <summary>
    /// Returns the name of the .NET type of given object.
    /// </summary>
    public class datatype : CustomFunctionBase
    {
        public datatype(FunctionArgs args, IContextManager context) : base(args, context, 1, new string[] { "Object" }) { }
        public override object evaluate()
        {
            object obj = parameters[0];
            if (obj == null) return "";
            // Returns the short type name, such as "Int32", "String" or "Object[]". Null gives "".
            return obj.GetType().Name;
        }
    }
    
    /// <summary>
    /// Returns the sorted paths formed from the given attribute values of the objects
    /// found recursively through the given parent relation. Path parts are joined with
    /// the given separator. Options are passed to the web service query.
    /// </summary>
    public class diagrampath : CustomFunctionBase
    {
        //                    0         1            2             3          4    
        //selvano.diagrampath(objectid, attribute, parentrelation, separator, options)
        public diagrampath(FunctionArgs args, IContextManager context) : base(args, context, 4, new string[] { "string", "string", "string", "string", "string" }) { }
        public override object evaluate()
        {
            string objectId = (string)this.parameters[0];
            // A missing object id gives an empty array instead of an exception.
            if (string.IsNullOrEmpty(objectId)) return new List<string>().ToArray();
            string attribute = (string)this.parameters[1];
            if (string.IsNullOrEmpty(attribute))
            {
                throw new Exception("Attribute cannot be empty in DiagramPath");
            }
            string parentRelation = (string)this.parameters[2];
            if (string.IsNullOrEmpty(parentRelation))
            {
                throw new Exception("Parent relation cannot be empty in DiagramPath");
            }
            string separator = (string)this.parameters[3];
            // A null separator or null options become empty strings, so the concatenation and the
            // query below never see null.
            if (separator == null) separator = "";
            string options = (string)this.parameters[4];
            if (options == null) options = "";
            List <string> paths = processDiagramPathStep (objectId, parentRelation, attribute, separator, options);
            // Paths are sorted with the default string comparer before being returned as an array.
            paths.Sort();
            return paths.ToArray();
        }

        /// <summary>
        /// Each call returns every path from the topmost ancestors down to the parents of objectId.
        /// The object's own attribute value is not included. With separator "/", X whose parent is
        /// P, whose parent is G, gives "g/p". Several parents multiply the number of paths.
        /// </summary>
        private List<string> processDiagramPathStep(string objectId, string parentRelation, string attribute, string separator, string options)
        {
            List<string> paths = new List<string>();
            // The query follows the parent relation from the bracketed id, excludes objects of
            // type Model, and asks for the id and the given attribute.
            ResultSet parents = context.getWebServiceClient().queryObjects("[" + objectId + "]." + parentRelation, "typename<>\"Model\"", "id", attribute, options);
            if (parents == null || parents.ChildElements == null || parents.ChildElements.Length == 0) return paths;
            for (int i = 0; i < parents.ChildElements.Length; i++)
            {
                string id = ((SELVANOWebService.ResultObject)parents.ChildElements[i]).Id;
                List<string> ancestorPaths = processDiagramPathStep(id, parentRelation, attribute, separator, options);
                string attributeValue = "";
                // The attribute value is taken from the first child element of each result object.
                // A result without child elements contributes "".
                if (((SELVANOWebService.ResultObject)parents.ChildElements[i]).ChildElements != null && ((SELVANOWebService.ResultObject)parents.ChildElements[i]).ChildElements.Length > 0)
                {
                    attributeValue = ((SELVANOWebService.ValueElement)((SELVANOWebService.ResultObject)parents.ChildElements[i]).ChildElements[0]).Value;
                }
                // A parent with no further ancestors starts a path of its own, holding only its
                // value.
                if (ancestorPaths.Count == 0)
                {
                    paths.Add(attributeValue); 
                }
                else
                {
                    for (int j = 0; j < ancestorPaths.Count; j++)
                    {
                        // Ancestor parts come first and the separator joins them with this
                        // parent's value.
                        paths.Add(ancestorPaths[j] + separator + attributeValue);
                    }
                }
            }
            return paths;
        }
    }

    /// <summary>
    /// Checks the given string value ends with the given parameter value.
    /// </summary>
    public class endswith : CustomFunctionBase
    {
        public endswith(FunctionArgs args, IContextManager context) : base(args, context, 2, new string[] { "string", "string" }) { }
        public override object evaluate()
        {
            string text = (string)parameters[0];
            if (text == null) return false;
            string end = (string)parameters[1];
            if (end == null) return false;
            // Either argument being null gives false. String.EndsWith(string) compares with the
            // current culture's rules.
            return text.EndsWith(end);
        }
    }
}
