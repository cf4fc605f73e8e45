/*
 * Base for timings-analysis controllers, which share a model whose measure formats are loaded from
 * XML resources when the controller is built.
 */
namespace SymeRex.Business.TimingsAnalyse
{
    using System.Data;
    using System.IO;

    /// <summary>
    /// timings analyse
    /// </summary>
    public abstract class CTimingsAnalysisControllerBase
    {
        /// <summary>
        /// Model associate with the controller
        /// </summary>
        protected CTimingsAnalyseModel Model;
        
        /// <summary>
        /// Launch the analisys 
        /// </summary>
        public abstract void LaunchTimingsAnalyse();
        
        //Constructor
        protected CTimingsAnalysisControllerBase(CTimingsAnalyseModel model)
        {
            // Each construction replaces the model's MeasuresFormat with a new DataSet parsed from
            // the embedded XML.
            this.Model                  = model;
            this.Model.MeasuresFormat   = new DataSet();
            this.Model.MeasuresFormat.ReadXml(new StringReader(Resource.TimingMeasuresFormat));
        }

        protected void LoadProtocolValues(DataSet dataSet, string resourcePath)
        {
            // For example, resourcePath "X" reads resource "TimingsConfig_X". An unknown name
            // gives null, which StringReader rejects.
            dataSet.ReadXml(new StringReader(Resource.ResourceManager.GetString("TimingsConfig_" + resourcePath)));
        }
    }
}
