/*
 * Defines expression functions, one class each, which take their values through CustomFunctionBase
 * and its parameters array and compute the result in evaluate. Some fetch data through the
 * context's web service client, such as graphs and object queries, and return a MIME type, bytes
 * or string arrays. Others reshape object arrays: difference, uniqueness, sum, count, splitting
 * and mapping each element. The filter in subattributesasarray and the mapping in transform
 * evaluate a nested expression through the context's expression engine, passing element data in as
 * named variables.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;
using System.Linq;
using System.Globalization;

namespace SELVANO.SELVANOSuite.NCalc
{
	/// <summary>
	/// Returns the MIME type of an object's graph, or an empty string when the service returns no
	/// data.
	/// </summary>
	public class qprgraphmediatype : CustomFunctionBase
	{
		private String objectId;
		private String options;
	
		public qprgraphmediatype(global::NCalc.FunctionArgs args, AcceleratorTools.IContextManager context)
			: base (args, context, 2, new String[] {"string", "string"})
		{
			objectId = Convert.ToString(args.Parameters[0].Evaluate(), CultureInfo.InvariantCulture);
			options = Convert.ToString(args.Parameters[1].Evaluate(), CultureInfo.InvariantCulture);
		}
		
		public override Object evaluate()
		{
			// The "type=" check ignores case. When it is absent the default format is appended, so
			// "width=200" with a default of X becomes "width=200,type=X". The field is changed in
			// place, so a second evaluate finds "type=" and appends nothing.
			if (options.ToLower().Contains("type=") == false)
				options += (options != "" ? "," : "") + "type="+context.getMandatoryNotEmptyApplicationSetting("defaultimageformat");
			
			// Only the part before the first comma is used as the id, so "12,34" is sent as "12".
			if (objectId.Contains(","))
				objectId = objectId.Substring(0, objectId.IndexOf(","));

			BinaryData data = context.getWebServiceClient().getGraph(objectId, options);
			if (data == null)
				return "";
			else
				return data.MimeType;
		}
	}

	/// <summary>
	/// Returns the raw graph bytes, requested the same way as in qprgraphmediatype, or an empty
	/// byte array when there is no data or no content.
	/// </summary>
	public class qprgraphdata : CustomFunctionBase
	{
		private String objectId;
		private String options;
	
		public qprgraphdata(global::NCalc.FunctionArgs args, AcceleratorTools.IContextManager context)
			: base (args, context, 2, new String[] {"string", "string"})
		{
			objectId = Convert.ToString(args.Parameters[0].Evaluate(), CultureInfo.InvariantCulture);
			options = Convert.ToString(args.Parameters[1].Evaluate(), CultureInfo.InvariantCulture);
		}

		public override Object evaluate()
		{
			if (options.ToLower().Contains("type=") == false)
				options += (options != "" ? "," : "") + "type=" + context.getMandatoryNotEmptyApplicationSetting("defaultimageformat");

			if (objectId.Contains(","))
				objectId = objectId.Substring(0, objectId.IndexOf(","));

			BinaryData data = context.getWebServiceClient().getGraph(objectId, options);
			if (data == null || data.Content == null)
				return new Byte[]{};
			else
				return data.Content;
		}
	}

	/// <summary>
	/// Runs an object query from the first four string parameters and returns a string array. A
	/// fifth parameter, when present, is passed as the additional option; otherwise an empty option
	/// is passed.
	/// </summary>
	public class queryobjects : CustomFunctionBase
	{
		public queryobjects(global::NCalc.FunctionArgs args, AcceleratorTools.IContextManager context)
			: base (args, context, 4, new String[] {"string", "string", "string", "string", "string"})
		{
			
		}

		public override Object evaluate()
		{
			String additionalOption = "";
			if (parameters.Length >= 5)
				additionalOption = (String)parameters[4];

			ResultSet rs = context.getWebServiceClient().queryObjects((String)parameters[0], (String)parameters[1], (String)parameters[2], (String)parameters[3], additionalOption);
			List<String> result = new List<String>();

			// A null result set or a null child list yields an empty array rather than an error.
			for (Int32 i=0; rs != null && rs.ChildElements != null && i < rs.ChildElements.Length; i++)
			{
				// When the fourth parameter is "id" in any case, each result object's id is
				// collected. Otherwise the value of its first child element is collected, and
				// objects with no child elements are skipped.
				if (((String)parameters[3]).ToLower() == "id")
				{
					result.Add(((ResultObject)rs.ChildElements[i]).Id);
				}
				else
				{
					//Probably a value element
					if (rs.ChildElements[i].ChildElements != null && rs.ChildElements[i].ChildElements.Length > 0)
						result.Add(((ValueElement)((ResultObject)rs.ChildElements[i]).ChildElements[0]).Value);
				}
			}

			return result.ToArray();
		}
	}
	
	/// <summary>
	/// Lists one sub-attribute value for each item under the first child of the first result object
	/// returned for one attribute of one object, keeping only the items that pass a filter
	/// expression.
	/// </summary>
	public class subattributesasarray : CustomFunctionBase
	{
		private String objectId;
		private String attribute;
		private String subAttribute;
		private String filter;
		
		public subattributesasarray(global::NCalc.FunctionArgs args, AcceleratorTools.IContextManager context)
			: base (args, context, 4, new String[] {"string", "string", "string", "string"})
		{
			objectId = Convert.ToString(args.Parameters[0].Evaluate(), CultureInfo.InvariantCulture);
			attribute = Convert.ToString(args.Parameters[1].Evaluate(), CultureInfo.InvariantCulture);
			subAttribute = Convert.ToString(args.Parameters[2].Evaluate(), CultureInfo.InvariantCulture);
			filter = Convert.ToString(args.Parameters[3].Evaluate(), CultureInfo.InvariantCulture);
		}

		public override Object evaluate()
		{
			ResultSet rs = context.getWebServiceClient().queryObjects("[" + objectId + "]", "", "", attribute, "");
			List<String> result = new List<String>();
			
			if (rs != null && rs.ChildElements != null && rs.ChildElements.Length > 0 && rs.ChildElements[0].ChildElements != null && rs.ChildElements[0].ChildElements.Length > 0 && rs.ChildElements[0].ChildElements[0].ChildElements != null)
			{
				// An empty filter becomes "true", which keeps every item that has a non-empty
				// value.
				if (String.IsNullOrEmpty(filter))
					filter = "true";

				for (Int32 i=0; i < rs.ChildElements[0].ChildElements[0].ChildElements.Length; i++)
				{
					Dictionary<String, Object> values = new Dictionary<String, Object>();
					String valueResult = null;
					
					for (Int32 j=0; rs.ChildElements[0].ChildElements[0].ChildElements[i].Attributes != null && j < rs.ChildElements[0].ChildElements[0].ChildElements[i].Attributes.Length; j++)
					{
						// Names and values are lowercased, so subAttribute matches only when it is
						// given in lower case. If several names match, the last one seen wins.
						String name = rs.ChildElements[0].ChildElements[0].ChildElements[i].Attributes[j].Name.ToLower();
						String val = rs.ChildElements[0].ChildElements[0].ChildElements[i].Attributes[j].Value.ToLower();

						if (name == subAttribute)
						{
							valueResult = val;
						}

						values[name] = val;
					}
					
					//Handle possible sub attributes...
					if (rs.ChildElements[0].ChildElements[0].ChildElements[i].ChildElements != null)
					{
						for (Int32 j=0; j < rs.ChildElements[0].ChildElements[0].ChildElements[i].ChildElements.Length; j++)
						{
							for (Int32 k=0; rs.ChildElements[0].ChildElements[0].ChildElements[i].ChildElements[j].Attributes != null && k < rs.ChildElements[0].ChildElements[0].ChildElements[i].ChildElements[j].Attributes.Length; k++)
							{
								// Attributes of child elements are keyed as child name,
								// underscore, attribute name, so attribute "name" on child "owner"
								// becomes "owner_name".
								String name = rs.ChildElements[0].ChildElements[0].ChildElements[i].ChildElements[j].Name.ToLower() + "_" + rs.ChildElements[0].ChildElements[0].ChildElements[i].ChildElements[j].Attributes[k].Name.ToLower();
								String val = rs.ChildElements[0].ChildElements[0].ChildElements[i].ChildElements[j].Attributes[k].Value.ToLower();

								if (name == subAttribute)
								{
									valueResult = val;
								}

								values[name] = val;
							}
						}	
					}

					// The filter also sees the item's position and any extra arguments:
					// parameters[4] becomes argument1, parameters[5] becomes argument2, and so on.
					values["ordernumber"] = i;
					
					for (Int32 j=4; j < parameters.Length; j++)
					{
						values["argument" + (j-3)] = parameters[j];	
					}
					
					// Convert.ToBoolean throws if the filter yields a value that cannot be
					// converted to a boolean.
					if (Convert.ToBoolean(context.getExpressionEngine().evaluateExpressionAsObject(filter, values), CultureInfo.InvariantCulture) == true
						&& valueResult != null && valueResult != "")
					{
						result.Add(valueResult);
					}
				}
			}

			return result.ToArray();
		}
	}
	
	/// <summary>
	/// Returns the elements of the first array that are not found in the second, keeping their
	/// order and repeats, so [1,1,2] except [2] gives [1,1].
	/// </summary>
	public class arrayexcept : CustomFunctionBase
	{
		Object[] inputArray1;
		Object[] inputArray2;
		
		public arrayexcept(global::NCalc.FunctionArgs args, AcceleratorTools.IContextManager context)
			: base (args, context, 2, new String[] {"object[]", "object[]"})
		{
			inputArray1 = (Object[])parameters[0];
			inputArray2 = (Object[])parameters[1];
		}

		public override Object evaluate()
		{
			if (inputArray1 == null)
				return inputArray2;
			else if (inputArray2 == null)
				return inputArray1;
			else
			{
				List<Object> tempList = new List<Object>();
				for (Int32 i=0; i < inputArray1.Length; i++)
				{
					// Contains uses Equals, so a boxed 2 and the string "2" count as different
					// values.
					if (!inputArray2.Contains(inputArray1[i]))
						tempList.Add(inputArray1[i]);
				}
				return tempList.ToArray();
			}
		}
	}
	
	/// <summary>
	/// Adds every non-null element after converting it to double with the invariant culture, so
	/// ["1.5", 2, null] gives 3.5; a null array gives 0.
	/// </summary>
	public class sum : CustomFunctionBase
	{
		public sum(global::NCalc.FunctionArgs args, AcceleratorTools.IContextManager context)
			: base (args, context, 1, new String[] {"object[]"})
		{
		}

		public override Object evaluate()
		{
			Object[] values = (Object[])parameters[0];

			if (values == null)
				return 0d;
			else
			{
				Double result = 0d;
				for (Int32 i=0; i < values.Length; i++)
				{
					if (values[i] != null)
					{
						Double dbl = 0;
						try
						{
							dbl = Convert.ToDouble(values[i], CultureInfo.InvariantCulture);
						}
						catch (Exception)
						{
							throw new Exception("Value \"" + values[i] + "\" cannot be converted to numeric");
						}
						result += dbl;
					}
				}

				return result;
			}
		}
	}

	/// <summary>
	/// Returns an Int32, while sum returns a double.
	/// </summary>
	public class count : CustomFunctionBase
	{
		public count(global::NCalc.FunctionArgs args, AcceleratorTools.IContextManager context)
			: base (args, context, 1, new String[] {"object[]"})
		{
		}

		public override Object evaluate()
		{
			Object[] values = (Object[])parameters[0];

			// A null list counts as zero; null entries are not counted, as sum skips them.
			if (values == null)
				return 0;
			Int32 result = 0;
			for (Int32 i=0; i < values.Length; i++)
			{
				if (values[i] != null)
					result++;
			}
			return result;
		}
	}

	/// <summary>
	/// Splits the first parameter on the second, which is used whole as one delimiter string. The
	/// optional boolean third parameter drops empty pieces, so "a,,b" split on "," gives [a, "",
	/// b], or [a, b] when it is true. A null input returns null.
	/// </summary>
	public class toarray : CustomFunctionBase
	{
		public toarray(global::NCalc.FunctionArgs args, AcceleratorTools.IContextManager context)
			: base (args, context, 2, new String[] {"string", "string", "boolean"})
		{
		}

		public override Object evaluate()
		{
			String val = (String)parameters[0];
			if (val == null)
				return null;

			String delimiter = (String)parameters[1];
			Boolean removeEmptyEntries = false;
			if (parameters.Length > 2 && parameters[2] != null)
			{
				removeEmptyEntries = (Boolean)parameters[2];
			}

			return val.Split(new String[]{delimiter}, removeEmptyEntries ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
		}
	}
	
	/// <summary>
	/// Maps each element through an expression that is evaluated with the variables value, index
	/// and argumentN, and returns the results in input order.
	/// </summary>
	public class transform : CustomFunctionBase
	{
		public transform(global::NCalc.FunctionArgs args, AcceleratorTools.IContextManager context)
			: base (args, context, 2, new String[] {"object[]", "string"})
		{
		}

		public override Object evaluate()
		{
			Object[] inputArray = (Object[])parameters[0];
			String transformationExpression = (String)parameters[1];

			if (inputArray == null)
				return null;
			if (transformationExpression == null)
				return new Object[inputArray.Length];

			List<Object> resultArray = new List<Object>();
			for (Int32 i=0; i < inputArray.Length; i++)
			{
				Dictionary<String, Object> argument = new Dictionary<String, Object>();
				argument.Add("value", inputArray[i]);

				for (Int32 j=2; j < parameters.Length; j++)
				{
					// Extra parameters start at argument1 with parameters[2], whereas in
					// subattributesasarray argument1 is parameters[4].
					argument.Add("argument" + (j-1), parameters[j]);
				}

				argument.Add("index", i);

				Object obj = context.getExpressionEngine().evaluateExpressionAsObject(transformationExpression, argument);
				resultArray.Add(obj);
			}

			return resultArray.ToArray();
		}
	}
	
	/// <summary>
	/// Removes repeats, keeping the first occurrence and the original order. Equality is Equals, so
	/// an Int32 1 and a Double 1.0 both stay.
	/// </summary>
	public class arrayunique : CustomFunctionBase
	{
		public arrayunique(global::NCalc.FunctionArgs args, AcceleratorTools.IContextManager context)
			: base (args, context, 1, new String[] {"object[]"})
		{
		}

		public override Object evaluate()
		{
			Object[] inputArray = (Object[])parameters[0];

			if (inputArray == null)
				return null;

			List<Object> resultArray = new List<Object>();
			for (Int32 i=0; i < inputArray.Length; i++)
			{
				if (!resultArray.Contains(inputArray[i]))
					resultArray.Add(inputArray[i]);
			}
			
			return resultArray.ToArray();
		}
	}
}
