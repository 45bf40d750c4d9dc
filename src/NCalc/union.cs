using System;
using System.Data;
using SELVANO.SELVANOSuite.AcceleratorTools;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

/// <summary>
/// Function runs a union between two datasets. Note that datasets must have the same amount of columns and column names
/// </summary>
namespace SELVANO.SELVANOSuite.NCalc
{
    /// <summary>
    /// If either input is null, the other is returned as it is, not as a copy.
    /// </summary>
    public class union : CustomFunctionBase
    {
        public union(global::NCalc.FunctionArgs args, IContextManager context) :
                  base(args, context, 2, new string[] { "DataSet", "DataSet" })
        {
 
        }

        public override object evaluate()
        {
            DataSet data1 = (DataSet)parameters[0];
            DataSet data2 = (DataSet)parameters[1];

            if (data1 == null)
                return data2;
            else if(data2 == null)
                return data1;

            if(!data1.containsSameColumns(data2))
                throw new Exception("Datasets don't contain same columns; union is not possible");
            // The second dataset's rows are put in the first one's column order before copying.
            data2 = data2.reorderRows(data1);
            DataSet unionData = new DataSet(data1.getColumns());

            for (int i = 0; i < data1.rowsCount(); i++)
                data1.getRow(i).copyRow(unionData);

            for (int i = 0; i < data2.rowsCount(); i++)
                data2.getRow(i).copyRow(unionData);

            return unionData;
        }
    }
}
