/*
 * Contract for a disposable client that edits models: it opens a model by id, creates and deletes
 * elements, creates instances, reads and writes element properties, and saves or closes without
 * saving. Model ids can be found by name.
 */
using System;

namespace SELVANO.SELVANOSuite.AcceleratorTools
{
    public interface IModellingClient : IDisposable
    {
        void openModel( int modelId );
        void saveModel();
        void closeModelWithoutSaving();
        int createElement( int modelId, string typename, string elementName, string parameters );
        string createInstance( int modelId, int elementId, string parameters );
        void setProperty( int modelId, int elementId, string propertyName, Object value );
        Object getProperty( int modelId, int elementId, string propertyName );
        int deleteElement(int modelId, int elementId, string parameters);
        int getModelIdByName(string modelName);


    }
}
