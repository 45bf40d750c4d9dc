// Stand-in for the metrics server's COM API (SCClient), as MetricsClient calls it: an in-process
// server whose models, with their object and period ids, come from models.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SCClient
{
    internal class MetricsModelData
    {
        public int Id;
        public string Name;
        public HashSet<int> ObjectIds;
        public HashSet<int> PeriodIds;
    }

    public class SCApplication : Interop.StandInApplication
    {
        private static readonly List<MetricsModelData> models = Interop.SeedData.Load("metrics").Elements("model")
            .Select(m => new MetricsModelData
            {
                Id = (int)m.Attribute("id"),
                Name = (string)m.Attribute("name"),
                ObjectIds = new HashSet<int>(m.Elements("object").Select(o => (int)o.Attribute("id"))),
                PeriodIds = new HashSet<int>(m.Elements("period").Select(p => (int)p.Attribute("id")))
            }).ToList();

        public int SetUIMode(int mode)
        {
            return 0;
        }

        public int OpenModel(int modelId, out object model)
        {
            model = null;
            if (!signedIn) return 3;
            MetricsModelData data = models.FirstOrDefault(m => m.Id == modelId);
            if (data == null) return 4;
            model = new SCModel(data);
            return 0;
        }

        /// <summary>
        /// One row a model: the id and the name.
        /// </summary>
        public int GetModels(out object table)
        {
            table = null;
            if (!signedIn) return 3;
            var rows = new object[models.Count, 2];
            for (int i = 0; i < models.Count; i++)
            {
                rows[i, 0] = models[i].Id;
                rows[i, 1] = models[i].Name;
            }
            table = rows;
            return 0;
        }

        public int Quit()
        {
            return Disconnect();
        }
    }

    public class SCModel
    {
        private MetricsModelData data;

        internal SCModel(MetricsModelData data)
        {
            this.data = data;
        }

        public int CloseModel()
        {
            data = null;
            return 0;
        }

        public int RefreshDrillDown(int targetObjectId)
        {
            return data.ObjectIds.Contains(targetObjectId) ? 0 : 5;
        }

        public int ApplyInheritanceProperties(int scorecardId, string applyParameter, int applyWholeChain)
        {
            return data.ObjectIds.Contains(scorecardId) ? 0 : 5;
        }

        public int Recalculate(int periodId, object date)
        {
            if (!data.PeriodIds.Contains(periodId)) return 6;
            return date is DateTime ? 0 : 7;
        }
    }
}
