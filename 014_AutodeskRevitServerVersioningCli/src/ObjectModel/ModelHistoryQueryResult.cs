/*
 * One returned page of model history: the first and latest version numbers, the criteria the query
 * ran with, and the matching history items.
 */
using System.Collections.Generic;

namespace Autodesk.RevitServer.Versioning.Client.ObjectModel {
    public class ModelHistoryQueryResult {
        public int FirstModelVersion {
            get; set;
        }

        public int LatestModelVersion {
            get; set;
        }

        public ModelHistoryQueryCriteria Criteria {
            get; set;
        }

        public IEnumerable<ModelHistoryItem> Result {
            get; set;
        }
    }
}
