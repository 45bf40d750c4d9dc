/*
 * Contract for a disposable client that opens, refreshes, applies inheritance properties to and
 * recalculates models identified by integer id, and finds model ids by name.
 */
using System;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    public interface IMetricsClient : IDisposable
    {
        void openModel( int modelId );
        void refreshDrillDown( int modelId, int targetObjectId );
        void applyInheritanceProperties(int modelId, int scorecardId, string applyParameter, int applyWholeChain);
        void recalculate(int modelId, int periodId, Object date);
        int getModelIdByName(string modelName);


    }
}
